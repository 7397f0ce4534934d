using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FenneNix.EcommerceIntegration
{
	/// <summary>
	/// An interface that each cart has to implement
	/// </summary>
	public interface ICart
	{
		#region Methods

		/// <summary>
		/// Update the order status (status and tracking number) in the cart
		/// </summary>
		/// <param name="shipments">Shipments whose tracking number will be used to update the status</param>
		/// <returns>True if successful, otherwise it is false</returns>
		bool UpdateOrderStatus(IEnumerable<object> shipments);

		/// <summary>
		/// Update quantities in the cart
		/// </summary>
		/// <param name="itemQuantities"></param>
		/// <returns></returns>
		bool UpdateItemQuantities(IEnumerable<Item> itemQuantities);

		/// <summary>
		/// Convert shipping documents to orders
		/// </summary>
		/// <param name="worker">The background worker object</param>
		/// <returns>Converted orders</returns>
		IEnumerable<Order> GetShipDocsFromSalesOrders(BackgroundWorker worker);

		/// <summary>
		/// Convert the eAA and FFL customers to our customers
		/// </summary>
		/// <param name="worker">The background worker object</param>
		/// <returns>Converted eAA and FFL customers</returns>
		IEnumerable<Customer> GetFFLDataFromCustomers(BackgroundWorker worker);

		/// <summary>
		/// Updates price level membership of our customers
		/// </summary>
		/// <param name="customers">eAA and FFL customers</param>
		/// <param name="worker">The background worker object</param>
		/// <returns>true if price levels are updated, otherwise false</returns>
		bool UpdatePriceLevelMembership(IEnumerable<Customer> customers, BackgroundWorker worker);

		/// <summary>
		/// List of items to be exported to eCommerce cart
		/// </summary>
		/// <param name="items">Items to be exported</param>
		/// <param name="worker">The background worker object</param>
		/// <returns>Exported items</returns>
		bool ExportItems(IEnumerable<Item> items, BackgroundWorker worker);

		/// <summary>
		/// Serials use ItemLotSer in both directions, so ImportSalesIgniterData returns the same
		/// shape that ExportSalesIgniterData accepts. Export reports a bool result, like
		/// ExportItems.
		/// </summary>
		bool ExportSalesIgniterData(IEnumerable<ItemLotSer> serials, BackgroundWorker worker);
		IEnumerable<ItemLotSer> ImportSalesIgniterData(BackgroundWorker worker);

		/// <summary>
		/// Unlike the other retrieval members, this takes no BackgroundWorker, so an implementation
		/// has no worker to report progress through.
		/// </summary>
		IEnumerable<Order> GetSalesOrders();

		#endregion
	}
}
