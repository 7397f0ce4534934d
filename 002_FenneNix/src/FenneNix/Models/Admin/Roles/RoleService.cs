using System;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix.Services
{
    public class RoleService : DataServiceAttributes<Role>
    {
        public RoleService(SessionInfo session) : base(session, "refRole", "Id", RecordTypeEnum.Role) { }

        /// <summary>
        /// RecordTypeExceptions is excluded from save and load, so it is kept as JSON in
        /// JsonExceptions. With an empty list JsonExceptions is left as it is, and whatever it
        /// holds is what gets saved.
        /// </summary>
        public override Role Save(Role data)
        {
            // override to save the role exceptions
            if (data.RecordTypeExceptions.Count != 0)
            {
                data.JsonExceptions = JsonHelper.ToJSON(data.RecordTypeExceptions);
            }

            return base.Save(data);
        }

        public override Role Load(int id)
        {
            // overrrde to load the role with expections / privileege settings.
            var role = base.Load(id);
            // Only non-empty JSON replaces the list; otherwise RecordTypeExceptions stays as
            // base.Load left it.
            if (role.JsonExceptions != null && role.JsonExceptions.Length > 0)
            {
                role.RecordTypeExceptions = JsonHelper.ToObject<System.Collections.Generic.List<RecordTypeException>>(role.JsonExceptions);
                // Save rebuilds the JSON from the list, so the text is not kept once parsed.
                role.JsonExceptions = string.Empty;
            }

            return role;
        }

        /// <summary>
        /// Update user role based on another role.
        /// </summary>
        /// <param name="source">Input screen role model.</param>
        /// <param name="target">Object to update. Load a role to make sure we copy all fields.</param>
        public void UpdateRole(Role source, Role target)
        {
            target.Description = source.Description;
            target.Name = source.Name;
            // Name and Description are always copied; all other fields only when source is custom.
            // So IsCustom can be set to true here but never back to false.
            if (source.IsCustom)
            {
                target.IsActive = source.IsActive;
                // The target shares the source's list rather than getting a copy.
                target.RecordTypeExceptions = source.RecordTypeExceptions;
                target.IsCustom = source.IsCustom;
                target.Type = source.Type;
                target.CanManageProfileLists = source.CanManageProfileLists;
                target.CanEditActivityHistory = source.CanEditActivityHistory;
            }
        }

        /// <summary>
        /// Make sure the roel is valid.
        /// </summary>
        /// <param name="role"></param>
        public void ValidateRole(Role role)
        {
            // If role does not show then there shouldn't be any exceptions.
            foreach (var exception in role.RecordTypeExceptions)
            {
                // Without View, GetHasRight returns false for View before it reads property
                // exceptions, so they are dropped.
                if (!RoleHelper.HasRight(exception.Factor, RoleRightsEnum.View))
                {
                    exception.PropertyExceptions = new System.Collections.Generic.List<PropertyException>();
                }
            }
        }

        /// <summary>
        /// Delete role. Only custom roles can be deleted.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <returns></returns>
        public override bool Delete(int id)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            try
            {
                // Only rows whose IsCustom is true may be deleted. A null result converts to false
                // and is rejected too.
                if (!Convert.ToBoolean(DB.ExecScalar($"SELECT IsCustom FROM [{TableName}] WHERE {IdCol} = {id}")))
                {
                    throw new Exception(ValidationErrors.CannotDeleteSystemRecord);
                }

                // The result of base.Delete is not checked; reaching the return means true.
                base.Delete(id);

            }
            catch
            {
                throw;
            }
            finally
            {
                DB.HandleCloseConnection();
            }

            return true;
        }
    }
}
