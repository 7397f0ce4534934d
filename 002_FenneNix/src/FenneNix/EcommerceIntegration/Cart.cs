/*
 * Base implementation of ICart that holds a repository, an integrator configuration and an error
 * list. Every cart operation is virtual and throws NotImplementedException here, so only a
 * subclass override does real work. Several operations come in pairs, with and without a
 * BackgroundWorker. Each overload is separate, so overriding one leaves the other still throwing.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace FenneNix.EcommerceIntegration
{
    public class Cart : ICart
    {
        #region fields

        /// <summary>
        /// Set by the two-argument constructor; subclasses may reassign it, while outside code can
        /// only read it.
        /// </summary>
        public IAORepository Repository { get; protected set; }
        public IntegratorConfiguration Configuration { get; protected set; }

        /// <summary>
        /// Public field that starts empty, so code can add messages without a null check; nothing
        /// in this class adds to it.
        /// </summary>
        public List<string> Errors = new List<string>();

        #endregion

        #region constructor

        /// <summary>
        /// Leaves Repository and Configuration null until a subclass assigns them.
        /// </summary>
        public Cart()
        {
        }

        public Cart(IAORepository repository, IntegratorConfiguration configuration)
        {
            Repository = repository;
            Configuration = configuration;
        }

        #endregion

        public virtual bool UpdateOrderStatus(IEnumerable<object> shippment)
        {
            throw new System.NotImplementedException();
        }

        public virtual bool UpdateItemQuantities(IEnumerable<Item> itemQuantities)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<Order> GetSalesOrders()
        {
            throw new System.NotImplementedException();
        }

        public virtual bool UpdateItemPrices(IEnumerable<Item> itemQuantities, BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<ItemLotSer> ImportSalesIgniterData(BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual bool ExportItems(IEnumerable<Item> items, BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual bool ExportSalesIgniterData(IEnumerable<ItemLotSer> serials, BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual bool UpdatePriceLevelMembership(IEnumerable<Customer> customers, BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<Customer> GetFFLDataFromCustomers(BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<Order> GetShipDocsFromSalesOrders(BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Worker overload of GetSalesOrders; it does not call the parameterless version.
        /// </summary>
        public virtual IEnumerable<Order> GetSalesOrders(BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual bool UpdateItemQuantities(IEnumerable<Item> itemQuantities, BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual bool UpdateOrderStatus(IEnumerable<object> shipments, BackgroundWorker worker)
        {
            throw new System.NotImplementedException();
        }

        public virtual bool UpdateItemPrices(IEnumerable<Item> itemPrices)
        {
            throw new System.NotImplementedException();
        }
    }
}
