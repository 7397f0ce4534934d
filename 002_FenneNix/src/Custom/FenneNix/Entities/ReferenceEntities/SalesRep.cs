/*
 * Maps sales representatives to stored columns and saves them through a service. SalesRep keeps
 * its key, record dates, initials and name in columns, and points to another record through
 * listTypeID and uniqueId. Before each save, SalesRepService loads that linked record, copies its
 * name over whatever name the caller set, and then passes the entity to the base save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    /// <summary>
    /// Sales representative
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class SalesRep : AOSimpleSyncedEntity
    {
        #region "---HELPER PROPERTIES---"

        /// <summary>
        /// Maps the inherited key to the NCSalesRepID column, the same key column passed to the
        /// service's base constructor.
        /// </summary>
        [NCColumn(Name = "NCSalesRepID")]
        public override int Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }
        /// <summary>
        /// Required and limited to six characters, with validation messages taken from resources.
        /// </summary>
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(6, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCColumn(Name = "Initial")]
        public string Initials { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCColumn(Name = "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Name shown in the side list
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        public string NameToSideList
        {
            // Alias of Name that is kept out of load, layout and save, so the value is stored only
            // once, in the Name column.
            get { return Name; }
            set { Name = value; }
        }
        /// <summary>
        /// Record type of the linked record
        /// </summary>
        public short listTypeID { get; set; }

        /// <summary>
        /// Id of the linked record
        /// </summary>
        public int uniqueId { get; set; }

        /// <summary>
        /// Sales rep custom fields
        /// </summary>
        public List<CustomFieldData> CustomFields { get; set; }

        #endregion
    }

    public class SalesRepService : DataServiceAttributes<SalesRep>
    {
        public SalesRepService(SessionInfo session)
            : base(session, "SalesRep", "NCSalesRepID", RecordTypeEnum.SalesRep, true)
        {
        }


        public override SalesRep Save(SalesRep data)
        {
            // listTypeID is read as a RecordTypeEnum value so the service for the linked record's
            // type can be found.
            var recTypeID = Enum.ToObject(typeof(RecordTypeEnum), data.listTypeID);
            var service = DataServiceHelper.GetService(((RecordTypeEnum)recTypeID), this.AppSession);
            dynamic name = service.Load(data.uniqueId);
            // Replaces any Name the caller supplied. The loaded object must have a Name member,
            // because it is bound at runtime.
            data.Name = name.Name;
            return base.Save(data);
        }

    }
}
