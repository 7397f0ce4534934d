using FenneNix;
using Xunit;

namespace Tests.FenneUI
{
    /// <summary>Page links of the web application: LinkInfo fills the #Property# tokens of its Uri from the record.</summary>
    public class LinkInfoTests
    {
        [Fact]
        public void TokensTakeNestedValuesAndEnumNumbers()
        {
            var step = new WorkOrderStep { WOID = 7, LocationRef = new EntityRef { Id = 3, Name = "Main" }, StatusType = StatusTypeEnum.Ready };
            Assert.Equal("/wo/7/step/3?status=5&loc=Main", new LinkInfo { Uri = "/wo/#WOID#/step/#LocationRef.Id#?status=#StatusType#&loc=#LocationRef.Name#" }.ReplaceTokens(step));
            Assert.Equal("#", new LinkInfo { Uri = "/wo/#WOID#", IsHashUrl = true }.ReplaceTokens(step));
        }
    }
}
