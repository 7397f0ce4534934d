using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// ProgramInfo.AssemblyGuid reads this GUID; SingleInstance names its lock after it.
[assembly: Guid("5c3b8e2a-7d41-4f0e-9a36-2b8f1d6e4c70")]
[assembly: InternalsVisibleTo("Tests")]
