using System.Collections.Generic;
using ELVODEX;
using Xunit;

namespace Tests.ELVODEX
{
    // The notification page (notificationController.Index) shows a Notification through NotificationModel.
    public class NotificationTests
    {
        [Fact]
        public void NewNotification_IsAnErrorTitledFromTheGlobalResources()
        {
            var note = new Notification();
            Assert.Equal(NotificationTypeEnum.Error, note.Type);
            Assert.Equal(LayoutEnum.App, note.Layout);
            Assert.Equal("Error", note.Title);
            Assert.Equal(LayoutEnum.Public, new NotificationModel().Layout);
        }

        [Fact]
        public void ParseLinks_TurnsKnownPlaceholdersIntoAnchorsAndLeavesOthers()
        {
            var note = new Notification
            {
                Message = "Open {SO 12} or {unknown}, then {SO 12} again",
                Links = new Dictionary<string, string> { { "{SO 12}", "/salesorder/Details/12" } }
            };
            var model = new NotificationModel { Notice = note };
            model.ParseLinks();
            Assert.Equal("Open <a href=\"/salesorder/Details/12\">SO 12</a> or {unknown}, then <a href=\"/salesorder/Details/12\">SO 12</a> again", note.Message);
        }
    }
}
