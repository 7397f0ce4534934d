
/*
 * Models a unit-of-measure set and its detail rows. UomSet starts active with an empty Details
 * list. Details is excluded from the set's own load and save, so UomSetService fills it on load
 * and writes each row on save. Each UomSetDetail links a unit through UomRef, holds a Conversion
 * factor that starts at 1, and carries boolean flags such as IsPrimary and IsSoldAs.
 */
using FenneNix.Resources;

using Newtonsoft.Json;

using System;

using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;






namespace FenneNix

{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]

    public class UomSet : AOEntity

    {

        public UomSet()

        {

            Details = new List<UomSetDetail>();

            // New sets start active, and the empty Details list lets callers add rows without null
            // checks.
            IsActive = true;

        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]

        public string Name { get; set; }



        /// <summary>
        /// The override exists only to attach the created and modified column names. Get and set
        /// pass straight to the base.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]

        public override RecordInfoDetail RecordInfo

        {

            get

            {

                return base.RecordInfo;

            }

            set

            {

                base.RecordInfo = value;

            }

        }



        [NCExcludeFromLoad, NCExcludeFromSave]

        public List<UomSetDetail> Details { get; set; }







    }



    public class UomSetDetail : IAORecord

    {

        public UomSetDetail()

        {

            // Conversion starts at 1, inside the 0.00000001 to 10000000 range required below.
            // UomSetDetailService.Save also resets a non-positive value to 1.
            Conversion = 1;

        }

        public int Id { get; set; }



        public int UomSetId { get; set; }



        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "UomId", PrimaryKey = "UOMID", PrimaryName = "UOMMeasure", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.UOM)]

        public EntityRef UomRef { get; set; }



        [Range(0.00000001, 10000000, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]

        public decimal Conversion { get; set; }

        public bool IsPrimary { get; set; }

        public bool IsPurchaseAs { get; set; }

        public bool IsSoldAs { get; set; }

        public bool IsUsedAs { get; set; }

        public bool IsProducedAs { get; set; }

        public bool IsShippedAs { get; set; }

    }

}
