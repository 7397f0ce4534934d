/*
 * Manages cart line items. It adds priced regular items, adds or replaces a configured kit line,
 * lists items with their kit lines for display, deletes a line and changes a quantity. Each method
 * that changes data first adjusts ItemsCount and Amount on the CartDisplay in memory. It then
 * opens one transaction in which it saves CartItem rows, then CartItemKit rows through a
 * CartItemKitService that shares the same connection, and finally the cart header built from the
 * updated CartDisplay by CartService. It commits, or rolls back and rethrows. The Load override
 * also fills KitSelections, which ChangeQuantity, DeleteCartItem and AddGroupItem rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class CartItemService : DataServiceNonFields<CartItem>
    {
        /// <summary>
        /// KitSelections is excluded from the CartItem columns because kit lines are saved as
        /// separate CartItemKit rows.
        /// </summary>
        public CartItemService(SessionInfo session)
            : base(session, "CartItem", "CartItemId", false)
        {
            ExcludeColumns = new string[] { "KitSelections" };
        }

        /// <summary>
        /// Works in two phases. The first resolves unit of measure, price and kit lines for every
        /// item without a transaction. The second writes everything in one transaction. The passed
        /// items are changed in place.
        /// </summary>
        public CartDisplay AddRegularItemsToCart(CartDisplay cart, List<CartItem> items)
        {
            DBConn conn = AppSession.GetDBContext();
            decimal exchangeRate = cart.ExchangeRate;
            // A cart with no currency is priced with currencyId 0.
            int currencyId = 0;
            if (cart.CurrencyId != null)
                currencyId = cart.CurrencyId.Value;

            int customerId = cart.CustomerId;

            try
            {
                foreach (var item in items)
                {
                    item.CartId = cart.CartId;

                    var itemObj = new RegularItemForSale(this.AppSession, customerId, exchangeRate, 0, 0, false);
                    itemObj.Load(item.ItemId);
                    item.ConversionRate = itemObj.SaleUomConversionRate.Value;
                    item.UomId = itemObj.SaleUomRef.Id;
                    // lookup pricing
                    PriceLevelHelper plHelper = new PriceLevelHelper(this.AppSession);
                    // The unit price depends on quantity, conversion rate, currency and exchange
                    // rate, so it is looked up per item.
                    item.Price = plHelper.GetPrice(item.ItemId, item.Quantity, customerId, item.ConversionRate, currencyId, exchangeRate);

                    // Only kit items get CartItemKit rows, and only from selections marked
                    // IsIncluded.
                    if (itemObj.Type == ItemTypeEnum.Kit)
                    {
                        var kitItem = new KitItem(this.AppSession);
                        kitItem.Load(item.ItemId);
                        item.KitSelections = new List<CartItemKit>();
                        var kitSelectionQuery = from c in kitItem.Components
                                                from s in c.Selections
                                                where s.IsIncluded
                                                select new CartItemKit
                                                {
                                                    KitSelectionId = s.Id,
                                                    Price = s.PricePer,
                                                    Quantity = s.QuantityPer * (s.IsOneTime ? Decimal.One : item.Quantity)
                                                };
                        item.KitSelections.AddRange(kitSelectionQuery);
                    }
                }
            }catch
            {
                throw;
            }

            CartItemKitService kitService = new CartItemKitService(this.AppSession);
            // Sharing conn puts kit saves on the same connection as the transaction opened below.
            kitService.DB = conn;

            try
            {
                conn.OpenConnection();
                conn.StartTransaction();

                foreach (var item in items)
                {
                    cart.ItemsCount ++;
                    // Each line adds one to ItemsCount and Price × Quantity to Amount. For
                    // example, 4.50 × 2 adds 9.00.
                    cart.Amount += item.Price * item.Quantity;

                    // The parent row is saved first so that its new id can be stamped on each kit
                    // row before that row is saved.
                    item.CartItemId = this.Save(item).CartItemId;
                    if (item.KitSelections != null)
                    {
                        foreach (var kitSelection in item.KitSelections)
                        {
                            kitSelection.CartItemId = item.CartItemId;
                            kitService.Save(kitSelection);
                        }
                    }
                }
                CartService cartService = new CartService(this.AppSession);
                cartService.DB = conn;
                // The cart header is saved last, after all lines have updated the totals.
                var cartRecord = cartService.CreateFromCartDisplay(cart);
                cartService.Save(cartRecord);

                if (conn.HasTransaction) conn.CommitTransaction();
            }
            catch (Exception ex)
            {
                if (conn.HasTransaction) conn.RollBackTransaction();
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed either way.
                DBFunc.HandleCloseConnection(conn);
            }

            return cart;
        }

        /// <summary>
        /// Adds a kit as a new cart line. When kit.LineRef is non-zero, it instead rewrites that
        /// existing line, replacing its price, quantity and kit selections.
        /// </summary>
        public CartDisplay AddGroupItem(CartDisplay cart, KitItemForSale kit)
        {
            if (kit is ConfigBOMForSale)
            {
                kit = (ConfigBOMForSale)kit;
            }

            // A zero or negative quantity is treated as 1.
            if (kit.Quantity <= 0)
                kit.Quantity = 1;        

            CartItem cartItem;
            if (kit.LineRef != 0)
            {
                cartItem = this.Load(kit.LineRef);
                // The old line's totals are removed here and added back at the new values below,
                // so ItemsCount is unchanged overall. For example, old 10 × 2 and new AdjPrice 12
                // × 3 gives Amount −20 +36 = +16.
                cart.ItemsCount--;
                cart.Amount -= cartItem.Price * cartItem.Quantity;
                cartItem.Quantity = kit.Quantity;
            }
            else
            {
                cartItem = new CartItem
                {
                    CartId = cart.CartId,
                    CartItemId = 0,
                    ItemId = kit.Id,
                    ConversionRate = 1,
                    Quantity = kit.Quantity,
                    UomId = kit.UomRef.Id
                };
            }
            cartItem.Price = kit.AdjPrice;
            cartItem.KitSelections = new List<CartItemKit>();
            // Each selection is cast to KitSelectionForSale. Any other selection type throws
            // InvalidCastException.
            var kitSelectionQuery = from c in kit.Components
                                    from s in c.Selections
                                    where ((KitSelectionForSale)s).IsSelected
                                    select new CartItemKit
                                    {
                                        KitSelectionId = s.Id,
                                        Quantity = s.QuantityPer * (s.IsOneTime ? Decimal.One : kit.Quantity),
                                        Price = s.PricePer
                                    };
            cartItem.KitSelections.AddRange(kitSelectionQuery);

            // save items
            DBConn conn = AppSession.GetDBContext();
            // This service and the kit service both use conn, so every write below is in the one
            // transaction.
            this.DB = conn;

            CartItemKitService kitService = new CartItemKitService(this.AppSession);
            kitService.DB = conn;

            try
            {
                conn.OpenConnection();
                conn.StartTransaction();
                if (kit.LineRef != 0)
                    conn.ExecNonQuery("delete from CartItemKit where CartItemId=" + kit.LineRef);

                cart.ItemsCount++;
                cart.Amount += cartItem.Price * cartItem.Quantity;
                cartItem.CartItemId = this.Save(cartItem).CartItemId;
                foreach (var kitSel in cartItem.KitSelections)
                {
                    kitSel.CartItemId = cartItem.CartItemId;
                    kitService.Save(kitSel);

                }

                CartService cartService = new CartService(this.AppSession);
                cartService.DB = conn;
                var cartRecord = cartService.CreateFromCartDisplay(cart);
                cartService.Save(cartRecord);

                if (conn.HasTransaction) conn.CommitTransaction();
            }
            catch (Exception ex)
            {
                if (conn.HasTransaction) conn.RollBackTransaction();
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(conn);
            }

            return cart;
        }

        /// <summary>
        /// Runs one stored procedure call for the lines. greaterThanCartItemId is passed as its
        /// third argument and NULL as its second. It then runs one more call per line for that
        /// line's kit rows, filling in the given fallback values for missing columns.
        /// </summary>
        public List<CartItemDisplay> GetItemsForDisplay(int cartId, int greaterThanCartItemId = 0)
        {
            var conn = AppSession.GetDBContext();
            var items = DBFunc.ListBySql<CartItemDisplay>(conn, "EXEC sp_LoadCartItemsDisplay " + cartId + ",NULL," + greaterThanCartItemId);

            System.Data.SqlClient.SqlDataReader reader = null;
            try
            {
                foreach (var item in items)
                {
                    item.KitSelections = new List<CartItemKit>();
                    reader = conn.ExecReader("exec sp_LoadCartKitItemsDisplay " + item.CartItemId);
                    while (reader.Read())
                    {
                        var cartItemKit = new CartItemKitDisplay()
                        {
                            CartItemId = item.CartItemId,
                            CartitemKitId = DBFunc.DBInt32Value(reader, "CartitemKitId", 0),
                            KitSelectionId = DBFunc.DBInt32Value(reader, "KitSelectionId", 0),
                            Quantity =  DBFunc.DBDecimalValue(reader, "Quantity", Decimal.Zero),
                            Price = DBFunc.DBDecimalValue(reader, "Price", Decimal.Zero),
                            KitSelectionRef = new EntityRef
                            {
                                Id =  DBFunc.DBInt32Value(reader, "NCItemInventoryID", 0),
                                Name = DBFunc.DBStringValue(reader, "ItemName", ""),
                                Description = DBFunc.DBStringValue(reader, "SalesDesc", "")
                                
                            }
                        };
                        item.KitSelections.Add(cartItemKit);
                    }
                    // Each reader is closed before the next line's query. The finally block closes
                    // the last one if an exception stops the loop.
                    reader.Close();
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                DBFunc.HandleCloseConnection(conn);
            }

            return items;
        }

        /// <summary>
        /// Loads the line first so that its price and quantity can be taken off the cart totals. It
        /// uses the service's own DB connection rather than a new context.
        /// </summary>
        public CartDisplay DeleteCartItem(CartDisplay cart, int cartItemId)
        {
            // update cart and cartitem
            try
            {
                var cartItem = this.Load(cartItemId);
                cart.ItemsCount--;
                cart.Amount -= cartItem.Price * cartItem.Quantity;
                // When the last line is removed, Amount, ShipAmount and ShipMethodId are reset so
                // that an empty cart has no leftover total or shipping.
                if (cart.ItemsCount == 0)
                {
                    cart.Amount = 0;
                    cart.ShipAmount = 0;
                    cart.ShipMethodId = null;
                }
                // save items
                DB.OpenConnection();
                DB.StartTransaction();

                DB.ExecNonQuery("delete from CartItem WHERE CartItemId = " + cartItemId);
               
                CartService cartService = new CartService(this.AppSession);
                cartService.DB = DB;
                var cartRecord = cartService.CreateFromCartDisplay(cart);
                cartService.Save(cartRecord);


                if (DB.HasTransaction) DB.CommitTransaction();
            }
            catch (Exception ex)
            {
                if (DB.HasTransaction) DB.RollBackTransaction();
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return cart;
        }

        /// <summary>
        /// Swaps the line's old subtotal for the new one, leaving ItemsCount as it is. For example,
        /// price 5 with quantity 2→3 gives −10 +15 = +5. It returns the updated cart and line
        /// together.
        /// </summary>
        public CartAndCartItemFacade ChangeQuantity(CartDisplay cart, int cartItemId, decimal newQty)
        {
            CartAndCartItemFacade updatedValues = new CartAndCartItemFacade();

            try
            {
                // The load happens before the connection is opened for the transaction.
                var cartItem = Load(cartItemId);
                cart.Amount -= cartItem.Price * cartItem.Quantity;
                cartItem.Quantity = newQty;
                cart.Amount += cartItem.Price * cartItem.Quantity;

                DB.OpenConnection();
                DB.StartTransaction();

                this.Save(cartItem);

                CartService cartService = new CartService(this.AppSession);
                cartService.DB = DB;
                Cart cartRec = cartService.CreateFromCartDisplay(cart);
                cartService.Save(cartRec);

                if (DB.HasTransaction) DB.CommitTransaction();

                updatedValues.Cart = cart;
                updatedValues.CartItem = cartItem;
            }
            catch (Exception ex)
            {
                if (DB.HasTransaction) DB.RollBackTransaction();
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return updatedValues;
        }

        /// <summary>
        /// After the base load, KitSelections is filled from CartItemKit rows for this id using the
        /// service's DB connection.
        /// </summary>
        public override CartItem Load(int id)
        {
            var cartItem = base.Load(id);
            
            // load kit selections
            cartItem.KitSelections = DBFunc.ListBySql<CartItemKit>(DB, "select * from CartItemKit where cartitemid = " + id);

            return cartItem;
        }

        /// <summary>
        /// Delegates to ItemService.
        /// </summary>
        public ItemTypeEnum GetItemType(int itemId)
        {
            ItemService service = new ItemService(this.AppSession);
            return service.GetItemType(itemId);
        }
    }
}
