using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>A TagBuilder that also carries the unformatted value it displays (written out as data-raw).</summary>
    public class TagBuilderELVODEX : TagBuilder
    {
        public TagBuilderELVODEX(string tagName) : base(tagName)
        {
        }

        public string RawValue { get; set; }
    }
}
