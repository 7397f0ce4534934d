/*
 * Models a job item that can be bought or sold: both constructors apply the same defaults, the
 * expense account is required and resolved by a left join on Account for its name, and the
 * preferred vendor is kept out of save, load, layout and role handling.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class JobItem : ItemBuyOrSell
    {
        public JobItem() : base()
        {
            SetDefaults();
        }

        public JobItem(SessionInfo session) : base(session)
        {
            SetDefaults();
        }

        public void SetDefaults()
        {
            this.Type = ItemTypeEnum.Job;
            // Gives the group a new reference object so it is not null after construction.
            this.ItemGroupRef = new EntityRef();
            this.IsActive = true;
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "Account", ForeignKey = "ExpenseAccountRef", PrimaryKey = "NCAccountID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef ExpenseAccountRef { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromRole]
        public override EntityRef PrefVendorRef { get; set; }

    }
}
