using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    /// <summary>A web-store cart (table Cart): one customer's order in the making, until SOID names the
    /// sales order it was finalized to.</summary>
    public class Cart
    {
        public int CartId { get; set; }
        public int CustomerId { get; set; }
        public int? UserId { get; set; }
        public int? CurrencyId { get; set; }
        public int? PriceLevelId { get; set; }
        public int? DiscountId { get; set; }
        public decimal? DiscountRate { get; set; }
        /// <summary>Items' price times quantity, less discount, plus shipping and estimated tax.</summary>
        public decimal Amount { get; set; }
        public int ItemsCount { get; set; }
        public int? SOID { get; set; }
        public short? SOTranTypeId { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public DateTime DataTimeModified { get; set; }

        /// <summary>The rate of the cart's currency (from table Currency, not stored on the cart).</summary>
        [NCExcludeFromSave]
        public decimal ExchangeRate { get; set; }
    }

    /// <summary>A cart as the store shows and finalizes it: the stored cart plus customer, addresses,
    /// shipping and the totals worked out for display.</summary>
    public class CartDisplay : Cart
    {
        public CartDisplay()
        {
            ExchangeRate = decimal.One;
        }

        public string CustomerName { get; set; }
        public string CurrencyCode { get; set; }
        public Address BillAddress { get; set; }
        public CustomerAddress ShipAddress { get; set; }
        public int? ShipMethodId { get; set; }
        public string ShipMethodName { get; set; }
        public decimal ShipAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal EstimatedSalesTax { get; set; }
    }

    /// <summary>A line of a cart (table CartItem); a kit's chosen selections are in KitSelections
    /// (table CartItemKit).</summary>
    public class CartItem
    {
        public int CartItemId { get; set; }
        public int CartId { get; set; }
        public int ItemId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public int UomId { get; set; }
        public decimal ConversionRate { get; set; }
        public List<CartItemKit> KitSelections { get; set; }
    }

    /// <summary>A cart line as listed for display (sp_LoadCartItemsDisplay).</summary>
    public class CartItemDisplay : CartItem
    {
        public decimal PriceExt
        {
            get { return Price * Quantity; }
        }

        /// <summary>The line is a kit or configured assembly with selections made.</summary>
        public bool HasSelections()
        {
            return KitSelections != null && KitSelections.Any();
        }
    }

    /// <summary>A selection chosen for a kit line of a cart (table CartItemKit).</summary>
    public class CartItemKit
    {
        public int CartitemKitId { get; set; }
        public int CartItemId { get; set; }
        public int KitSelectionId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>A kit selection of a cart line as listed for display, with the selected item.</summary>
    public class CartItemKitDisplay : CartItemKit
    {
        public EntityRef KitSelectionRef { get; set; }
    }

    /// <summary>The cart and the line a quantity change touched, handed back together.</summary>
    public class CartAndCartItemFacade
    {
        public CartDisplay Cart { get; set; }
        public CartItem CartItem { get; set; }
    }
}
