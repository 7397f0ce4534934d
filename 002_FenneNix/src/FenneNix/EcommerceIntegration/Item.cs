/*
 * Holds a product: photos, attributes, serial numbers, names and descriptions, quantity, price,
 * weight, categories, per-system identifiers and a DoNotExport flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace FenneNix.EcommerceIntegration
{
    public class Item
    {
        public Collection<ItemPhoto> ItemPhotos { get; set; }
        public Collection<ItemAttribute> ItemAttributes { get; set; }
        public IEnumerable<ItemLotSer> ItemLotSerials { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PurchaseDescription { get; set; }
        /// <summary>
        /// Quantity is a double while Price is a decimal, so multiplying them needs an explicit
        /// conversion.
        /// </summary>
        public double Quantity { get; set; }
        public Decimal Price { get; set; }
        public string SalesforceId { get; set; }
       
        public int NCID { get; set; }

        public string Comments { get; set; }

        public string PriceLevelName { get; set; }
        public int MagentoCustomerGroupId { get; set; }


        public string BcOrderAddresID { get; set; }
        public string BcItemID { get; set; }
        public string BcId { get; set; }
        public string BcSku { get; set; }
        public string BcQty { get; set; }


        public string ParentCategory { get; set; }
        public string ChildCategory { get; set; }

        public string spyParentItem { get; set; }

        public Double Weight { get; set; }

        public string ProductType { get; set; }
        public bool DoNotExport { get; set; }
        public string CartId { get; set; }

        /// <summary>
        /// Only the photo and attribute collections start empty; ItemLotSerials and every string
        /// stay null until set.
        /// </summary>
        public Item()
        {
            ItemPhotos = new Collection<ItemPhoto>();
            ItemAttributes = new Collection<ItemAttribute>();           
        }
    }
}
