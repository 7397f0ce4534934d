// Public wrappers of the Recurringbilling engine's records, written from the component's properties and the roles
// the engine gives them: the payment schedule (BillingAddress), the gateway answer (CustomerFields) and the
// subscription details (TransactionDetails).
using System;
using PaymentGateway;

namespace nsoftware.InPay {
	public class EPPaymentSchedule {
		internal BillingAddress schedule;

		public EPPaymentSchedule() : this(new BillingAddress()) {
		}

		internal EPPaymentSchedule(BillingAddress schedule) {
			this.schedule = schedule;
		}

		internal BillingAddress Unwrap() { return schedule; }

		public string StartDate { get { return schedule.GetStartDate(); } set { schedule.SetStartDate(value); } }
		public string EndDate { get { return schedule.GetEndDate(); } set { schedule.SetEndDate(value); } }
		public string Frequency { get { return schedule.GetFrequency(); } set { schedule.SetFrequency(value); } }
		public string FrequencyUnit { get { return schedule.GetFrequencyUnit(); } set { schedule.SetFrequencyUnit(value); } }
		public string Amount { get { return schedule.GetAmount(); } set { schedule.SetAmount(value); } }
		public string TrialAmount { get { return schedule.GetTrialAmount(); } set { schedule.SetTrialAmount(value); } }
		public int TotalPayments { get { return schedule.GetFirst(); } set { schedule.SetFirst(value); } }
		public int TrialPayments { get { return schedule.GetSecond(); } set { schedule.SetSecond(value); } }
	}

	public class EPRecurringResponse {
		internal CustomerFields response;

		internal EPRecurringResponse(CustomerFields response) {
			this.response = response;
		}

		public bool Approved { get { return response.IsApproved(); } }
		public string Code { get { return response.GetCode(); } }
		public string Text { get { return response.GetText(); } }
		public string ApprovalCode { get { return response.GetApprovalCode(); } }
		public string AVSResult { get { return response.GetAvsResult(); } }
		public string CVVResult { get { return response.GetCvvResult(); } }
		public string TransactionId { get { return response.GetTransactionId(); } }
		public string InvoiceNumber { get { return response.GetInvoiceNumber(); } }
		public string ApprovedAmount { get { return response.GetApprovedAmount(); } }
		public string ErrorCode { get { return response.GetErrorCode(); } }
		public string ErrorText { get { return response.GetErrorText(); } }
		public string SubscriptionId { get { return response.GetSubscriptionId(); } }
		public string Data { get { return response.GetContent(); } }
	}

	public class EPSubscriptionDetails {
		internal TransactionDetails details;

		internal EPSubscriptionDetails(TransactionDetails details) {
			this.details = details;
		}

		public string SubscriptionId { get { return details.GetSubscriptionId(); } }
		public string Status { get { return details.GetStatus(); } }
		public string CustomerId { get { return details.GetCustomerId(); } }
		public string Description { get { return details.GetDescription(); } }
		public string PaymentMethod { get { return details.GetPaymentMethod(); } }
		public string StartDate { get { return details.GetStartDate(); } }
		public string EndDate { get { return details.GetEndDate(); } }
		public string Frequency { get { return details.GetFrequency(); } }
		public string FrequencyUnit { get { return details.GetFrequencyUnit(); } }
		public string Amount { get { return details.GetAmount(); } }
		public string TrialAmount { get { return details.GetTrialAmount(); } }
		public string TotalPayments { get { return details.GetTotalPayments(); } }
		public int PaymentCount { get { return details.GetPaymentCount(); } }
		public string NextPaymentDate { get { return details.GetNextPaymentDate(); } }
		public string LastPaymentDate { get { return details.GetLastPaymentDate(); } }
	}
}
