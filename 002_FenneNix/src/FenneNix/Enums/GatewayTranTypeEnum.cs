using System;
using System.Linq;

namespace FenneNix
{
	/// <summary>
	/// https://developer.authorize.net/api/reference/index.html#payment-transactions-charge-a-credit-card
	/// TRANSACTION TYPES =
	/// authCaptureTransaction Authorizes and captures a credit card transaction.
	/// captureOnlyTransaction Captures funds authorized through another channel.
	/// authOnlyTransaction Authorizes a credit card transaction for a future capture on the Authorize.Net server.
	/// refundTransaction Refund a settled transaction (must include the original transaction ID and a partial card number or bank account number).
	/// priorAuthCaptureTransaction 
	/// Captures a previously authorized transaction as reflected in the 'splitTenderID' response field after you call either an authorization-only or a authorization and capture transaction request multiple times.
	/// You do not need to provide a reference to the original transaction. The payment information is retrieved from the original transaction.
	/// The only available and required fields are:
	/// *An original, approved authorization-only transaction
	/// *Amount (also sets the total authorized amount)
	/// *Expected approved or unapproved responses might appear in reply to this request where:
	/// *Approved - The value of the splitTenderID field in the response matches the transactionId of the original authorization transaction.
	/// *Unapproved - The initial authorization-only transaction resulted in an approved result.
	/// This transaction reduces the authorized amount remaining with the final capture.
	/// If the transaction amount exceeds the remaining authorized amount, and additional charge is not added to the credit card.
	/// Only authorization transactions that have not expired, been reversed, or previously captured can have funds captured. This applies to split-tender transactions.
	/// voidTransaction Void a transaction that has not yet been settled (must include the original transaction ID).
	/// authOnly,followed in order by a priorAuthCapture, voidTransaction (nullifies both previous transactions).
	/// Involves an authorization, capture, and void.
	/// For a bank account transaction, only a capture is involved.
	/// getDetailTransaction Retrieve transaction detail (must include the original transaction ID). For an example, see Get Transaction Details.
	///
	/// CREDIT CARD		AUTHORIZE.NET TRANSACTION TYPE
	/// Authorize		authOnlyTransaction
	/// Capture			priorAuthCaptureTransaction
	/// Sale			authCaptureTransaction
	/// Credit			refundTransaction
	/// Void			voidTransaction
	/// Force			captureOnlyTransaction
	/// </summary>
	public enum GatewayTranTypeEnum
    {
        /// <summary>
        /// None (0) is the default of an unset field and pairs with no Authorize.Net type in the
        /// table above.
        /// </summary>
        None = 0,
        /// <summary>
        /// Authorize only reserves funds. A later Capture can take them only while the
        /// authorization has not expired and has not been reversed or captured.
        /// </summary>
        Authorize = 1,
        Capture = 2,
        Sale = 3,
        Credit = 4,
        /// <summary>
        /// Void works only on an unsettled transaction and needs its original ID; a settled one is
        /// reversed with Credit.
        /// </summary>
        Void = 5,
        /// <summary>
        /// Force captures funds authorized through another channel, so no Authorize from this
        /// program comes before it.
        /// </summary>
        Force = 6,
    }
}
