/*
 * Groups a record type, a document number and a transaction ID.
 */
using System;
using FenneNix;

namespace ZALVARIA
{
	class TxnIdHolder
	{
		public RecordTypeEnum TranTpe {get; set;}
		public int DocNo {get; set;}
        public String TxnID { get; set; }
	}
}
