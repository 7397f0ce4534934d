/*
 * Data service for the UserGroup table. It converts the member id list to and from UserListJson
 * around the inherited save and load.
 */
using static FenneNix.Loggers;
using System;
using System.Linq;

namespace FenneNix
{
    public class UserGroupService : DataServiceAttributes<UserGroup>
    {
        public UserGroupService(SessionInfo session) : base(session, "UserGroup", "Id", RecordTypeEnum.UserGroup, true) { }

        public override UserGroup Save(UserGroup data)
        {
            // Only a non-empty list is serialized; with an empty list, UserListJson keeps whatever
            // value the object already holds.
            if (data.UserList.Count != 0)
            {
                data.UserListJson = JsonHelper.ToJSON(data.UserList);
            }
            return base.Save(data);
        }

        public override UserGroup Load(int id)
        {
            UserGroup ug = base.Load(id);
            if (ug.UserListJson != null && ug.UserListJson.Length > 0)
            {
                // Parses the JSON array by stripping the brackets and splitting on commas; for
                // example, "[3,7]" gives 3 and 7. Empty entries are dropped, and int.Parse throws
                // on any entry that is not an integer.
                ug.UserList = ug.UserListJson.Trim().Trim('[', ']').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            }
            
            return ug;
        }
    }
}
