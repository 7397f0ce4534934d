/*
 * Describes a customer type mapped to NCCustomerTypeID, FullName and the TimeCreated and
 * TimeModified columns, with a price level left-joined from tblPriceLevel through the PriceLevel
 * column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
   /// <summary>
   /// Lists customer types by Id, with FullName shown as their text.
   /// </summary>
   [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class CustomerType : AOComplexSyncedEntity
    {

        [NCColumn(Name="NCCustomerTypeID")]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        /// <summary>
        /// The inherited SubLevel is neither loaded from nor saved to the table for customer types.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public override int SubLevel
        {
            get { return base.SubLevel; }
            set { base.SubLevel = value; }
        }

        [NCColumn(Name="FullName")]
        public override string FullName
        {
            get { return base.FullName; }
            set { base.FullName = value; }
        }

        /// <summary>
        /// Gets or sets the price level reference for this customer type.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblPriceLevel", ForeignKey = "PriceLevel", PrimaryKey = "PriceLevelID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
       public EntityRef PriceLevelRef { get; set; }

    }
}
