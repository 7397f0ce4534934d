/*
 * Defines a package type with optional dimensions and weight, and a service that stores package
 * types in the PackageType table with at most one marked as default. GetDefaultPackage loads the
 * row whose IsDefault flag is 1. Save wraps the base save in a transaction. When the incoming
 * record is the default, it first clears the flag on every row, so the new default replaces the
 * old one. If anything fails, the transaction is rolled back and the exception is rethrown; the
 * connection is closed in every case.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class PackageType : AOEntity
    {
        #region Attributes
        [NCColumn(Name = "Name")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Name { get; set; }

        [NCRecordInfoColumns]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        [NCColumn(Name = "IsDefault")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Null passes the Range check, so a dimension may be left empty but, when set, must be
        /// between 0 and 1000.
        /// </summary>
        [NCColumn(Name = "Length")]
        [System.ComponentModel.DataAnnotations.Range(0, 1000)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal? Length { get; set; }

        [NCColumn(Name = "Width")]
        [System.ComponentModel.DataAnnotations.Range(0, 1000)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal? Width { get; set; }

        [NCColumn(Name = "Height")]
        [System.ComponentModel.DataAnnotations.Range(0, 1000)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal? Height { get; set; }

        /// <summary>
        /// Validated like the dimensions, but it carries no column attribute, unlike Length, Width
        /// and Height.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0, 1000)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal? Weight { get; set; }

        #endregion
    }

    public class PackageTypeService : DataServiceAttributes<PackageType>
    {
        #region Constructors
        public PackageTypeService(SessionInfo session) : base(session, "PackageType", "ID", RecordTypeEnum.PackageType, true)
        {
        }


        #endregion

        #region Public Functions

        public PackageType GetDefaultPackage()
        {
            var filter = new System.Collections.Generic.List<FilterField>();
            // The hidden filter matches IsDefault = 1; the result is whatever Load returns for
            // that filter, including the case where no row is flagged.
            filter.Add(new FilterField() { IsHidden = true, FieldName = "IsDefault", PropertyName = "IsDefault", Operator = FilterOpEnum.ncEqualTo, FilterValueArray = "1" });

            return Load(filter);
        }

        public override PackageType Save(PackageType data)
        {
            // Reuses an existing context if one is set, so a caller's DB can take part in this
            // save.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            try
            {
                using (DB.Connection)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();

                    // Clearing every row and then saving this one leaves exactly this record as
                    // default. Because both steps run in one transaction, a failure in base.Save
                    // rolls the reset back and the old default survives.
                    if (data.IsDefault)
                    {
                        string consql = $"UPDATE [{TableName}] SET IsDefault = 0"; //with no filter
                        DB.ExecNonQuery(consql);
                    }              
                    base.Save(data);

                    // Commits only if a transaction is still open after base.Save.
                    if (DB.HasTransaction)
                    {
                        DB.CommitTransaction();
                    }
                }
            }
            catch
            {
                // Rolls back only an open transaction, then rethrows so the caller still sees the
                // original exception.
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }

                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }



            return data;
        }
        #endregion
    }

}
