using System.Web.Mvc;
using ELVODEX;
using FenneNix;
using Xunit;

namespace Tests.ELVODEX
{
    // MVCStringHelper writes the input of a generic editor field with the client validation its attributes ask for.
    public class MVCStringHelperTests
    {
        [Fact]
        public void PercentFieldIsWrittenTimesHundredWithItsRangeCheck()
        {
            var detail = new PriceLevelDetailItemGroup { Rate = 0.15m };
            var html = new HtmlHelper<PriceLevelDetailItemGroup>(new ViewContext { ViewData = new ViewDataDictionary<PriceLevelDetailItemGroup>(detail) },
                new ViewPage { ViewData = new ViewDataDictionary<PriceLevelDetailItemGroup>(detail) });
            string input = html.GenericEditorTextBoxFor(d => d.Rate, null, true).ToString();
            Assert.StartsWith("<input ", input);
            Assert.Contains("name=\"Rate\"", input);
            Assert.Contains("type=\"text\"", input);
            Assert.Contains("uihint=\"percent\"", input);
            Assert.Contains("value=\"15.00\"", input);
            Assert.Contains("data-val-range=", input);
            Assert.Contains("data-val-range-min=\"-100\"", input);
        }
    }
}
