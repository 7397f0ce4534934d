using System;
using System.Collections.Generic;

namespace FenneNix
{
	public interface IDoc
	{
		RecordInfoDetail RecordInfo { get; set; }
		int DocNo { get; set; }
		DateTime Date { get; set; }
		RecordTypeEnum TranType { get; set; }
		string Memo { get; set; }
		//the following fields are not stored on the database.
		//They are MANDATORY to know if a file is loaded, or new
		Boolean IsLoaded { get; }
		/// <summary>
		/// IsLoaded has no setter, so only the implementer decides whether a document counts as
		/// loaded.
		/// </summary>
		Boolean IsNew { get; set; }
		Boolean IsReadOnly { get; set; }
		List<CustomFieldData> CustomFields { get; set; }

		EntityRef StatusRef { get; set; }
		StatusTypeEnum StatusType { get; set; }
		/// <summary>
		/// short, so a revision cannot go above 32,767.
		/// </summary>
		short Revision { get; set; }
	}
}
