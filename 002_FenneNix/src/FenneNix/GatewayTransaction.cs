/*
 * Holds one payment gateway transaction as a record: card and billing details, amount and document
 * references, the raw request and the gateway's response fields. NC attributes carry column names
 * and a join description to the Payment table. CardName is the only computed member: it joins
 * FirstName and LastName on read and splits a full name back into them on write. The constructor
 * gives each new instance its own RecordInfoDetail.
 */
using System;

namespace FenneNix
{
	public class GatewayTransaction: IAORecord
	{
		/// <summary>
		/// RecordInfo starts non-null, so callers can set its fields without creating it first.
		/// </summary>
		public GatewayTransaction()
		{
			this.RecordInfo = new RecordInfoDetail();
		}

        [NCColumn("ID")]
		public Int32 Id { get; set; }

		[NCJoinField(TableName = "Payment", ForeignKey = "PaymentID", PrimaryKey = "ID", RecordType = RecordTypeEnum.Payment, Type = JoinTypeEnum.Inner)]
		public EntityRef PaymentRef { get; set; }

        [NCColumn("Gateway")]
		public PaymentGatewayTypeEnum GatewayType { get; set; }

		public GatewayTranTypeEnum RequestType { get; set; }

        [NCColumn("CardNumber")]
		public string CardNumberEncr { get; set; }

		public string CardNumberMasked { get; set; }
               
		public string ExpYear { get; set; }

		public string ExpMonth { get; set; }

        [NCExcludeFromLayout]
		public string FirstName { get; set; }

        [NCExcludeFromLayout]
		public string LastName { get; set; }

        /// <summary>
        /// CardName has no backing field of its own; reads and writes go through FirstName and
        /// LastName.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
		public string CardName 
		{ 
			// The space is inserted only when both parts are non-empty. FirstName "Ann" with a
			// null LastName gives "Ann", and two empty parts give an empty string.
			get => 
				  (!string.IsNullOrEmpty(FirstName) ? FirstName : "") + 
				  (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName) ? " " : "") + 
				  (!string.IsNullOrEmpty(LastName) ? LastName : "");

			set
			{ 
					if (!string.IsNullOrEmpty(value))
					{
					// Splits on single spaces only. "Ann  Lee" yields three parts, one of them
					// empty, and takes the last branch, which still gives Ann and Lee.
					var arry = value.Split(' ');
						if (arry.Length == 1)
						{
							// A single word sets only LastName, and FirstName keeps whatever it
							// held before.
							LastName = arry[0];
						}
						else if (arry.Length == 2)
						{
							FirstName = arry[0];
							LastName = arry[1];
						}
						else
						{
							// Middle parts are dropped: "Ann Marie Lee" gives FirstName "Ann" and
							// LastName "Lee".
							FirstName = arry[0];
							LastName = arry[arry.Length - 1];
						}
					}
					else
					{
						// A null or empty name clears both parts to empty strings rather than
						// null.
						FirstName = string.Empty;
						LastName = string.Empty;
					}
			}
		}

        [NCColumn("StreedAddress")]
		public string CardAddress { get; set; }

		public string Zip { get; set; }

		public string Email { get; set; }

		public decimal Amount { get; set; }

        [NCColumn("Description")]
		public string Memo { get; set; }

        [NCColumn("InvoiceNo")]
		public string DocNo { get; set; }

        [NCColumn("TransactionID")]
		public string PreviousTransactionId { get; set; }

		public string InternalGUID { get; set; }

		public string RawRequest { get; set; }

		public Boolean ResponseApproved { get; set; }
		public string ResponseApprovalCode { get; set; }
		public string ResponseAVSResult { get; set; }
		public string ResponseCode { get; set; }
		public string ResponseCVVResult { get; set; }
		public string ResponseData { get; set; }
		public string ResponseErrorCode { get; set; }
		public string ResponseErrorText { get; set; }
		public string ResponseInternalErrorCode { get; set; }
		public string ResponseInternalErrorText { get; set; }
		public string ResponseInvoiceNo { get; set; }
		public string ResponsePorcessorCode { get; set; }

        [NCColumn("ResponseTransactionID")]
		public string ResponseTransactionId { get; set; }
		public string ResponseText { get; set; }

        [NCRecordInfoColumns(CreatedBy = "CreatedBy", CreatedDate = "CreatedOn")]
		public RecordInfoDetail RecordInfo { get; set; }
	}
}
