/*
 * Defines a Log activity record and the data service that stores it in the Activity table, keyed
 * by Id and tagged with RecordTypeEnum.Log. LogService hands preparation to ActivityBaseHelper at
 * each stage: before saving, before import, when saving on import, and when converting loaded data
 * for display.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Subject", RequiresIdForUpdate = true)]
    public class Log : ActivityBase
    {
        public Log() : base() {
            // Marks every new instance as a Log activity before any property is set.
            this.BaseType = ActivityTypeEnum.Log; 
        }


        /// <summary>
        /// Overridden only to attach the left join to ActivityStatus (StatusId to Id, showing
        /// Name); the value is still held by the base.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        [JsonIgnore]
        [NCJoinField(TableName = "ActivityStatus", Type = JoinTypeEnum.Left,
          PrimaryKey = "Id", ForeignKey = "StatusId", PrimaryName = "Name")]
        public override EntityRef StatusRef
        {
            get
            {
                return base.StatusRef;
            }
            set
            {
                base.StatusRef = value;
            }
        }  

    }

    public class LogService : DataServiceAttributes<Log>
    {
        

        public LogService(SessionInfo session) 
            : base(session, "Activity", "Id", RecordTypeEnum.Log)
        {
        }
        
        public override Log Save(Log data)
        {
            // Prepares the record before the base save writes it, so the stored row carries the
            // prepared values.
            ActivityBaseHelper.PreparForSave(data, this);
            return base.Save (data);
        }

        internal override void ApplyDataConversion(object data)
        {
            // When IgnoreDataConversion is set, dates are left as stored.
            if (IgnoreDataConversion) return;
            // The dynamic cast lets the helper overload be chosen from the runtime type, since
            // data arrives as object.
            ActivityBaseHelper.ConvertDatesToDisplay((dynamic)data, AppSession);
        }

        /// <summary>
        /// For calling from UpdateFromX multiselects 
        /// </summary>
        /// <param name="data"></param>
        public override void PrepareDataBeforeSaveOnImport(Log data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            ActivityBaseHelper.PrepareDataBeforeSaveOnImport(data, AppSession);
        }

        public override void PrepareDataBeforeImport(Log data)
        {
            ActivityBaseHelper.ApplyRules(data, AppSession);
        }
    }
}
