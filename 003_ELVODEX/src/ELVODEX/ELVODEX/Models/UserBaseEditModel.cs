/*
 * Prepares and saves the user edit form. LoadAll first loads the user record and its login lock
 * state, then builds the drop-down lookup lists. SaveData checks the posted user group against
 * that group's member list, rebuilds the User from the posted form and saves it. It then keeps the
 * matching Login record in step: the login is deleted when the user is made inactive, and
 * otherwise created or updated with the lock state, email and name. LoadData and SaveData both
 * replace Data, so the model holds whichever record was last loaded or saved.
 */
#region Using directives

using FenneNix;
using TimeZone = FenneNix.TimeZone;
using FenneNix.Services;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;

#endregion

namespace ELVODEX
{
    public class UserBaseEditModel : GenericEditorModel<User>, IEditModelExtention
    {
        #region Constructors

        public UserBaseEditModel() : base(RecordTypeEnum.User)
        {
            MenuId = (int)MenuIdEnum.Users;
        }

        #endregion

        #region Overridden methods

        /// <summary>
        ///     Loads any lookup lists most commonly used for generating drop down lists.
        /// </summary>
        public override void LoadLookupLists()
        {
            PageTitle = ClassNames.User;

            List<FilterField> filterFields = new List<FilterField>();

            // This single IsActive = 1 filter is reused for roles, locations and sales reps so
            // only active entries appear; time zones, countries and user groups are listed
            // unfiltered.
            filterFields.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });

            List<Role> roles = new RoleService(AppSession).List(filterFields);
            List<TimeZone> timezones = new TimeZoneService(AppSession).List();
            List<cCountry> countries = new CountryService(AppSession).List();
            List<UserGroup> userGroups = new UserGroupService(AppSession).List();
            List<Location> locations = new LocationService(AppSession).List(filterFields);
            List<SalesRep> salesRepList = new SalesRepService(AppSession).List(filterFields);

            IEnumerable<SelectListItem> timezonesLookup = timezones.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            IEnumerable<SelectListItem> rolesLookup = roles.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            // Countries use the country name as both value and text, so the selected value is the
            // name rather than an Id.
            IEnumerable<SelectListItem> countrywLookup = countries.Select(a => new SelectListItem { Value = a.Country, Text = a.Country});
            IEnumerable<SelectListItem> userGroupsLookup = userGroups.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            IEnumerable<SelectListItem> locationsLookup = locations.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            IEnumerable<SelectListItem> salesRepLookup = salesRepList.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("TimeZone", timezonesLookup);
            LookupLists.Add("Role", rolesLookup);
            LookupLists.Add("Country", countrywLookup);
            LookupLists.Add("UserGroup", userGroupsLookup);
            LookupLists.Add("Location", locationsLookup);
            LookupLists.Add("SalesRep", salesRepLookup);
        }

        public int ParentId { get { return 0; } set { } }
        #endregion
        #region Accessors

        public List<DisplayContainer> DisplayContainers { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string ConfirmPassword { get; set; }

        public bool HasMultipleLogins { get; set; }

        public string LoginCode { get; set; }
        public bool IsMasterAdmin { get; set; }
        #endregion

        #region Methods

        public void LoadAll(int id)
        {

            this.LoadData(id);
            this.LoadLookupLists();

        }
        public override void LoadData(int id)
        {
            UserService user = new UserService(this.AppSession);
            this.Data = user.Load(id);
            // An Id of 0 from Load means a new user, which defaults to active with Addr1 prefilled
            // from the session's company name.
            if (Data.Id == 0)
            {
                Data.IsActive = true;
                Data.Addr1 = AppSession.CompanyName;
            }

            // The lock state lives on the Login record and is copied onto the user so the form can
            // show it.
            Login login = new LoginService(AppSession).Load(RecordTypeEnum.User, id);

            IsMasterAdmin = Data.Id == SystemConsts.AdminUserId; //Set flag if this is the administrator account for this company.

            Data.IsLocked = login.IsLocked;
        }

        public int DetermineExistingLogins(string email, int userId = 0)
        {
            int retVal = -1;

            if (userId == 0)
            {
                return retVal;
            }

            
            if (userId > 0)
            {
                List<FilterField> filterFields = new List<FilterField>();

                filterFields.Add(new FilterField { IsHidden = true, FieldName = "UniqueId", FilterValueArray = userId.ToString() });
            }
            else
            {
                List<FilterField> filterFields = new List<FilterField>();
            }

            return retVal;
        }



        public override int SaveData(FormCollection formCollection)
        {
            // Convert.ToInt32 returns 0 for a null string, so a missing Id field is treated as a
            // new user.
            int dataUserId = Convert.ToInt32(formCollection["Id"]);
            int userGroupRef = 0;

            if (formCollection["UserGroupRef"] != null && formCollection["UserGroupRef"].Length > 0)
                userGroupRef =  Convert.ToInt32(formCollection["UserGroupRef"]);

            // The group check runs only for an existing user with a chosen group; for example,
            // user 12 posting group 5 throws unless 12 is in group 5's user list.
            if (userGroupRef != 0 && dataUserId != 0)
            {
                if(ValidateUserGroup(dataUserId, userGroupRef) == false)
                {
                   throw new Exception(ValidationErrors.UserGroupInvalid);
                }
            }

            // A fresh User is filled from the form, so no values from an earlier load carry over
            // into the save.
            this.Data = new User();
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, new[] { "IsActive", "IsLocked" });

            UserService service = new UserService(AppSession);

            // When the master admin edits their own record, the account is also forced to stay
            // active along with the admin role.
            if (AppSession.IsMasterAdmin && Data.Id == AppSession.AOId) //dont let admin switch to another role
            {
                Data.IsActive = true;
                Data.RoleRef = new EntityRef { Id = SystemConsts.AdminRoleId };
            }

            // The user is saved first because the login below is loaded and keyed by Data.Id.
            service.Save(Data);

            LoginService loginService = new LoginService(AppSession);
            Login login = loginService.Load(RecordTypeEnum.User, Data.Id);

            
            // When a deactivated user has a login, the login is removed and nothing else is
            // updated; an inactive user with no login falls through and still gets one created.
            if (Data.IsActive == false && login.Id > 0)
            {
                loginService.Delete(login.Id);
                   
                return Data.Id;
            }

            // When no login exists yet, Load returns one with Id 0, which is tagged here as
            // belonging to this user record.
            if (login.Id == 0)
            {
                login.UserTypeId = RecordTypeEnum.User;
                login.UnqiueId = (short)Data.Id;
            }

            // Unlocking a locked login also resets its failed-attempt counter to 0.
            if (login.IsLocked == true && Data.IsLocked == false)
            {
                login.LoginAttemptsFailed = 0;
            }

            login.IsLocked = Data.IsLocked;
            login.Email = Data.Email;
            login.FullName = Data.Name;

            loginService.Save(login);

            return Data.Id;
        }

        public void LoadDisplayContainers()
        {
        }

        public bool ValidateUserGroup(int userId, int userGroupId)
        {
            // The group is loaded with the session from SessionHelper rather than AppSession.
            // UserList is read only when UserListJson has content; otherwise the list stays empty
            // and the check returns false.
            UserGroup ug = new UserGroupService(SessionHelper.GetSessionInfo()).Load(userGroupId);

            List<int> userList = new List<int>();

            if (string.IsNullOrEmpty(ug.UserListJson) == false)
                userList = ug.UserList;

            return userList.Contains(userId);
        }
        #endregion
    }
}
