/*
 * Represents a quote as a sales order of record type Quote, deriving read-only, processing and
 * status-change permissions from its status and linked document. Assigning a customer to an
 * already loaded quote copies that customer's note into internal notes or memo, chosen by a stored
 * preference.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public class Quote : SalesOrderBase
	{
		public Quote(SessionInfo session)
			: base(session, RecordTypeEnum.Quote)
		{
		}

		public Quote()
			: base(null, RecordTypeEnum.Quote)
		{
		}

		[NCColumn( Name = "SOOrderDate" )]
		[UIHint( "Date" )]
		[Display( ResourceType = typeof( PropertyNames ) )]
		public override DateTime Date
		{
			get;
			set;
		}

		[Required( AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof( ValidationErrors ) )]
		[Display( ResourceType = typeof( PropertyNames ) )]
		[NCJoinField( TableName = "Customer", ForeignKey = "SOCustomerID", PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Customer )]
		public override EntityRef CustomerRef
		{
			get
			{
				return base.CustomerRef;
			}
			set
			{
				base.CustomerRef = value;

				// if the sales order object is loaded (with all default properties) then set the default notes
				if (this.IsLoaded)
				{
					if(_prefs == null )
						GetPrefs();

					Customer cust = (Customer)_customer;

					// An unset preference reads as 0: 0 copies the note to internal notes, 1 to
					// the memo, and any other value copies nothing.
					dynamic copyCustomerNotesInfo = _prefService.GetPrefValue(_prefs, "CopyCustomerNotesToMemo", typeof(int), 0);

					if (copyCustomerNotesInfo == 0)
						this.InternalNotes = _customer.Note;
					else if (copyCustomerNotesInfo == 1)
						Memo = _customer.Note;
				}
			}
		}

		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public override bool IsReadOnly
		{
			get
			{
				// A quote exactly at Expired is neither read-only nor processable, since only
				// later statuses lock it; the setter discards values.
				return this.StatusType > (StatusTypeEnum)QuoteStatusTypeEnum.Expired;
			}
			set
			{
				
			}
		}

		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public override bool CanProcess
		{
			get
			{
				return (this.StatusType < (StatusTypeEnum)QuoteStatusTypeEnum.Expired) && LineItems.Count > 0;
			}
		}

		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public override bool CanChangeStatus
		{
			get
			{
				// Status may change only while no linked document has a nonzero number.
				return LinkedDocRef == null || LinkedDocRef.DocNo == 0;
			}
		}
	}
}
