using System.ComponentModel.DataAnnotations;
using System.Linq;
using ELVODEX;
using Xunit;

namespace Tests.ELVODEX
{
    // EnumHelper<T> gives every drop-down and caption of the web app its enum texts and turns posted numbers back into enums.
    public class EnumHelperTests
    {
        public enum Shade
        {
            [Display(Name = "Light grey")] Light = 1,
            [Display(ResourceType = typeof(ShadeTexts))] Dark = 2,
            Plain = 5
        }

        public class ShadeTexts
        {
            public static string Shade_Dark { get { return "Very dark"; } }
            public static string Plain { get { return "No shade"; } }
        }

        [Fact]
        public void DisplayValue_ComesFromDisplayNameThenResourceThenMemberName()
        {
            Assert.Equal("Light grey", EnumHelper<Shade>.GetDisplayValue(Shade.Light));
            Assert.Equal("Very dark", EnumHelper<Shade>.GetDisplayValue(Shade.Dark));
            // no [Display] and no EnumStrings outside the web host: the member name
            Assert.Equal("Plain", EnumHelper<Shade>.GetDisplayValue(Shade.Plain));
        }

        [Fact]
        public void SelectList_HasNumbersAsValuesAndLooksTextsUpInTheGivenResources()
        {
            var list = EnumHelper<Shade>.GetSelectList(typeof(ShadeTexts));
            Assert.Equal(new[] { "1", "2", "5" }, list.Select(i => i.Value).ToArray());
            Assert.Equal(new[] { "Light grey", "Very dark", "No shade" }, list.Select(i => i.Text).ToArray());
        }

        [Fact]
        public void Parsing_AcceptsPostedNumbersAndNames()
        {
            Assert.Equal(Shade.Plain, EnumHelper<Shade>.ParseInt("5"));
            Assert.Equal(Shade.Dark, EnumHelper<Shade>.ParseInt(2));
            Assert.Equal(Shade.Light, EnumHelper<Shade>.Parse("light"));
            Assert.Equal(new[] { Shade.Light, Shade.Dark, Shade.Plain }, EnumHelper<Shade>.GetValues().ToArray());
        }
    }
}
