using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	/// <summary>
	/// Declaration order is not numeric order. Open equals Finished (7), and Default, OpenRecurring
	/// and PartiallyReceived (545, between Returned and Received) sit near the end. Compare by
	/// value, not by position.
	/// </summary>
	public enum StatusTypeEnum
	{
		Waiting = 4,
		Ready = 5,
		InProduction = 6,
		Finished = 7,
		History = 8,
		Processing = 100,    // Sales Orders
		CreditHold = 200,
		PaymentPending = 300,
		Released = 310,      // POs only; was "Approved"
		Approved = 400,       // Allocated (may be split)
		Picked = 410,        // No Picking on POs
		Presented = 450,     // Customer Returns only; was Pending
		PendingReturn = 460, // Customer Returns only
		Sent = 480,
		InTransit = 490,
		Shipped = 530,        // ShippingDocs only
		Returned = 540,      // Customer Returns only
		Received = 550,      // Receivers and Vendor Returns
		Voided = 595,
		Closed = 600,
		ClosedLost = 610,    // Leads only
		ClosedWon = 620, // Leads only
		Open = Finished,     // a work order's header: statuses from here on close it (workorderController.changeStatus finishes all steps, below it restarts)
		Unspecified = 1010,
		Quantity = 1020,
		Quote = 1030,
		Deleted = 1040,
		Installed = 1050,
		Default = 0, OpenRecurring = 10, PartiallyReceived = 545,
		Aborted = 1060
	}
}
