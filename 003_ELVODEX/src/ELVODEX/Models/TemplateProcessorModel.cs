using System;

namespace ELVODEX
{
    /// <summary>
    /// Hold and process single Document as input for Smart Docs or EDI
    /// </summary>
    public partial class TemplateProcessorModel : AppPageModel
    {
        /// <summary>
        /// One generator shared by all instances, so no two instances draw identical sequences.
        /// </summary>
        static Random random = new Random();
    }
}
