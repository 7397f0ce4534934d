/*
 * Defines units of measure stored in tblUnitOfMeasure, mapping entity properties onto UOM-prefixed
 * columns. Its service blocks deletion of fixed rows, finds the unit assigned to an inventory
 * item, and refuses to save an abbreviation that another unit already uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Linq;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Uom : AOEntity
    {

        /// <summary>
        /// The base Id is overridden only to attach the UOMID column name.
        /// </summary>
        [NCColumn(Name = "UOMID")]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        [NCColumn(Name = "UOMMeasure")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [StringLength(50, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }


        /// <summary>
        /// Only the modified date has a column here; no created date is mapped.
        /// </summary>
        [NCRecordInfoColumns(ModifiedDate = "UOMDateModified")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        /// <summary>
        /// Abbreviations are limited to 5 characters and, through Save, must be unique across
        /// units.
        /// </summary>
        [NCColumn(Name = "UOMShort")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [StringLength(5, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Abbreviation { get; set; }

        [NCColumn(Name = "UOMActive")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override bool IsActive { get; set; }

        /// <summary>The properties callers name in code (PropertyMetaData.X.PropertyName).</summary>
        public static class PropertyMetaData
        {
            /// <summary>
            /// Built from nameof, so renaming the IsActive property keeps this entry in step.
            /// </summary>
            public static readonly EntityPropertyMetaData IsActive = new EntityPropertyMetaData(nameof(Uom.IsActive));
        }
    }

    public class UomService : DataServiceAttributes<Uom>
    {
        public UomService(SessionInfo session) : base(session, "tblUnitOfMeasure", "UOMID", RecordTypeEnum.UOM)
        {
        }

        /// <summary>
        /// Reads UOMFixed for the id before deleting: a nonzero value throws, and a null result
        /// goes on to the base delete. The finally block closes the connection whether the check
        /// throws or the delete completes.
        /// </summary>
        public override bool Delete(int id)
        {
            if (this.DB == null)
            {
                this.DB = AppSession.GetDBContext();
            }
            try
            {
                object rec = DB.ExecScalar("select top 1 UOMFixed from " + TableName + " where " + IdCol + " = " + id);
                if (rec != null && Convert.ToInt32(rec) != 0)
                {
                    throw new Exception(Resources.ValidationErrors.CannotDeleteSystemRecord);
                }
                return base.Delete(id);
            }
            finally
            {
                FenneNix.DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// An id of 0 from the lookup is treated as an unknown item and throws; for example, item
        /// 42 with unit 3 loads unit 3.
        /// </summary>
        public Uom LoadByItem(int itemId)
        {
            int Id = 0;
            DBConn DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                Id = Convert.ToInt32(DB.ExecScalar("select top 1 NCUnitOfMeasureID from ItemInventory where NCItemInventoryID = " + itemId));
            }

            if (Id != 0)
            {
                return Load(Id);
            }
            else
            {
                throw new Exception("Invalid Item Id");
            }
        }

        /// <summary>
        /// Uniqueness is checked by listing units whose Id differs from data.Id and whose
        /// Abbreviation equals data's. For example, saving unit 4 as "kg" fails if unit 9 holds
        /// "kg", while resaving unit 9 as "kg" passes because its own row is excluded.
        /// </summary>
        public override Uom Save(Uom data)
        {
            bool isValid = true;
            if (data != null && string.IsNullOrEmpty(data.Abbreviation))   // required (Uom.Abbreviation): its uniqueness query has no value to ask for
                throw new Exception(string.Format(Resources.ValidationErrors.Required, Resources.PropertyNames.Abbreviation));
            // A null data skips both checks and goes straight to the base Save.
            if (data != null)
            {
                List<FilterField> fltrs = new List<FilterField>();
                fltrs.Add(new FilterField() { PropertyName = "Id", IsHidden = true, Operator = FenneNix.FilterOpEnum.ncNotEqualTo, FieldType = FenneNix.DataTypeEnum.ncInt, FilterValueArray = data.Id.ToString() });
                fltrs.Add(new FilterField() { PropertyName = "Abbreviation", IsHidden = true, Operator = FenneNix.FilterOpEnum.ncEqualTo, FieldType = FenneNix.DataTypeEnum.ncString, FilterValueArray = data.Abbreviation });
                var entities = this.List(fltrs);
                if (entities.Count() > 0)
                {
                    isValid = false;
                }
            }
            if (!isValid)
            {
                throw new UniqueEntityException(string.Format(Resources.ValidationErrors.Unique, Resources.PropertyNames.Abbreviation));
            }

            return base.Save(data);
        }

    }
}
