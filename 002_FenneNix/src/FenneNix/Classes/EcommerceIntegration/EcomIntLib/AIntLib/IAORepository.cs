using System.Collections.Generic;
using System.Linq;

namespace FenneNix.EcommerceIntegration
{
	/// <summary>
	/// An interface that the adapter could implement if needed.
	/// </summary>
	public interface IAORepository
	{
		#region Properties
		/// <summary>
		/// All three state properties have public setters, so a caller can replace the job, the
		/// session or the whole error list. Nothing here ties Errors to AddError.
		/// </summary>
		EcomIntgrJob Job { get; set; }
		SessionInfo AppSession { get; set; }
		List<EcomIntError> Errors { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// UpdateJob takes no arguments, so it works from whatever Job holds when it is called.
		/// </summary>
		void UpdateJob();
		void AddError(EcomIntError error);
		/// <summary>
		/// Orders arrive as IEnumerable. A lazy sequence enumerated more than once would be
		/// re-evaluated each time.
		/// </summary>
		void ComputeTimeToComplete(IEnumerable<Order> orders);
		void IncrementTimeToComplete();
		/// <summary>
		/// Check whether a sales order exists base on the SO document number
		/// </summary>
		/// <param name="orderNumber">Sales order document number</param>
		/// <returns></returns>
		bool CheckIfSalesOrderExists(string orderNumber);
		/// <summary>
		/// Save the order in AO
		/// </summary>
		/// <param name="order">Order</param>
		/// <returns>true if saved, otherwise false</returns>
		bool SaveOrder(Order order);

		/// <summary>
		/// Get the recently shipped shipping documents
		/// </summary>
		/// <returns>Recently shipped ship docs</returns>
		IEnumerable<object> RetrieveRecentlyShippedShippingDocuments();

		/// <summary>
		/// Get the recently modified item quantities
		/// </summary>
		/// <returns>Recently modified item quantities</returns>
		IEnumerable<Item> RetrieveRecentlyModifiedItemQuantities();

		/// <summary>
		/// Update that the shipping document is shipped
		/// </summary>
		/// <param name="shippment">Shipment</param>
		/// <returns>true if updated, otherwise false</returns>
		bool AOBcUpdateShipDocIsShipped(EcommerceIntgrShippment shippment);

		/// <summary>
		/// Mark the shipping document as updated in cart
		/// </summary>
		/// <param name="customerPO">Customer Purchase Order</param>
		/// <returns>true if marked as updated, otherwise false</returns>
		bool MarkShipDocAsUpdatedInCart(IEnumerable<string> customerPO);

		/// <summary>
		/// Checks if a sales order is open
		/// </summary>
		/// <param name="orderNumber">Sales order document number</param>
		/// <returns>true if the order is open,otherwise false</returns>
		bool IsSalesOrderOpen(string orderNumber);

		/// <summary>
		/// Retrieve the EAA and FFL information of customer
		/// </summary>
		/// <returns>Customers with EAA and FFL information</returns>
		IEnumerable<Customer> RetrieveEAAFFLInfo();

		/// <summary>
		/// Updates the item field from a store
		/// </summary>
		/// <param name="sItemName">Item name</param>
		/// <param name="sColumnName">Column name</param>
		/// <param name="sValue">Value</param>
		/// <returns></returns>
		bool UpdateItemStringColumn(string sItemName, string sColumnName, string sValue);

		//Add Custom Fields
		IntegratorConfiguration integratorconfiguration { get; set; }
		/// <summary>
		/// A single settable slot: assigning it replaces any SalesOrder held before.
		/// </summary>
		SalesOrder salesorderglobal { get; set; }
		#endregion
	}
}
