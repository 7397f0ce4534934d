using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.FenneUI
{
    /// <summary>The application menu (refAppMenu) as the web application's menu editor uses it: a filtered list through
    /// DataServiceNonFields and switching entries off and on with AppMenuService.ToggleMenu.</summary>
    public class MenuServiceTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public MenuServiceTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void MenusSwitchedOffLeaveTheListOfActiveEntriesOfTheirParent()
        {
            int parent = 900000 + new Random().Next(90000);
            using (var db = fx.Connect())
            {
                for (int i = 1; i <= 3; i++)
                    db.ExecNonQuery("INSERT INTO refAppMenu (Id, Uri, Caption, ParentId, DisplayOrder, InActive) VALUES (" + (parent + i) + ", '/m/" + i + "', "
                                    + DBFunc.FixString("Menu 'O' " + i) + ", " + parent + ", " + i + ", 0)");
            }
            var filters = new List<FilterField>
            {
                new FilterField { FieldName = "ParentId", FilterValueArray = parent.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt },
                new FilterField { FieldName = "InActive", FilterValueArray = "0", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt }
            };

            Assert.True(new AppMenuService(fx.Session()).ToggleMenu(new[] { parent + 1, parent + 3 }, false));
            var active = new AppMenuService(fx.Session()).List(filters);
            Assert.Equal(new[] { parent + 2 }, active.Select(m => m.Id).ToArray());
            Assert.Equal("Menu 'O' 2", active[0].Caption);

            new AppMenuService(fx.Session()).ToggleMenu(new[] { parent + 1 }, true);
            Assert.Equal(new[] { parent + 1, parent + 2 }, new AppMenuService(fx.Session()).List(filters).Select(m => m.Id).ToArray());
        }
    }
}
