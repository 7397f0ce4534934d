/*
 * Holds a quantity allocated against a dependency for one document line or step, plus extra fields
 * that Newtonsoft.Json leaves out of serialized output.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace FenneNix
{
	public class DependencyAllocation : IAORecordBig
	{
		public long Id { get; set; }
		public int DependencyId { get; set; }
		public virtual int DocNo { get; set; }
		public virtual FenneNix.RecordTypeEnum TranType { get; set; }		
		/// <summary>
		/// Int16 caps the line number or step id at 32767.
		/// </summary>
		public Int16 LineNoOrStepId { get; set; }
		public decimal QuantityAllocated { get; set; }

		[NCExcludeFromLayout]
		[JsonIgnore]
		public int TableId { get; set; }

		[NCExcludeFromLayout]
		[JsonIgnore]
		public RecordTypeEnum RecordType { get; set; }

		/// <summary>
		/// NCColumn gives this property the column name QuantityAllocated, the same name as the
		/// persisted QuantityAllocated property above.
		/// </summary>
		[NCExcludeFromLayout]
		[JsonIgnore]
		[NCColumn("QuantityAllocated")]
		public decimal PrevQuantityAllocated { get; set; }

		[NCExcludeFromLayout]
		[JsonIgnore]
		public decimal QuantityOnDoc { get; set; }

		[NCExcludeFromLayout]
		[JsonIgnore]
		public int ItemId { get; set; }
	}
}
