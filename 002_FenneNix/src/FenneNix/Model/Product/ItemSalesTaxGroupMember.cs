/*
 * Links a group sales tax to one of its member taxes through a row in the ItemSalesTaxGroup table.
 * Both references join ItemSalesTax by NCItemSalesTaxID.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class ItemSalesTaxGroupMember : IAORecord
    {
        #region Properties

        public int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemSalesTax", ForeignKey = "GroupItemSalesTaxID", PrimaryKey = "NCItemSalesTaxID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ItemSalesTax)]
        public EntityRef GroupItemSalesTaxRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemSalesTax", ForeignKey = "MemberItemSalesTaxID", PrimaryKey = "NCItemSalesTaxID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ItemSalesTax)]
        public EntityRef MemberItemSalesTaxRef { get; set; }

        /// <summary>
        /// TaxRate is read from the member tax through the join and is not written back.
        /// ItemSalesTaxService adds these values up to get the group rate.
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "MemberItemSalesTaxRef", FieldName = "TaxRate")]
        [NCExcludeFromSave]
        public decimal TaxRate{ get; set; }
        #endregion
    }
}
