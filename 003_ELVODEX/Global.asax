<%@ Application Codebehind="src/Global.asax.cs" Inherits="ELVODEX.MvcApplication" Language="C#" %>
