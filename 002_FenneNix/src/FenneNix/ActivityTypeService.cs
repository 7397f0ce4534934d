using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix.Resources;

namespace FenneNix
{
    public class ActivityTypeService : DataServiceAttributes<ActivityType>
    {
        public ActivityTypeService(SessionInfo session) :
            base(session, "ActivityType", "Id", RecordTypeEnum.ActivityType, true)
        {

        }
        public override bool Delete(int id)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            try
            {
                var isSystemDefined = DB.ExecScalar(string.Format("select top 1 IsSystemDefined from {0} where {1} = {2}", TableName, IdCol, id));
               

                if (isSystemDefined != null && Convert.ToInt32(isSystemDefined) != 0)
                {
                    throw new Exception(ValidationErrors.CannotDeleteSystemRecord);
                }
                return base.Delete(id);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public ActivityType GetActivityType(int activityId)
        {
            var listFilters = new List<FilterField>();
            listFilters.Add(new FilterField() { IsHidden = true, PropertyName = "Id", FilterValueArray = activityId.ToString(), FieldType = DataTypeEnum.ncInt });
            return Load(listFilters);
        }
    }
}
