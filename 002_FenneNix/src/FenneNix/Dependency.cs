/*
 * Models a dependency that ties a quantity of one item from a source document line to a target
 * document line, and tracks through allocations how much of each side has been filled. The filled
 * totals are summed per side from the allocation record types. ReconcileAllocations rewrites those
 * allocations whenever a side's filled total exceeds Quantity. Attributes map properties to
 * columns and joins, and mark which ones are skipped on save, load or layout.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
	public class Dependency : IAORecord
	{
		/// <summary>
		/// Creates every reference property and the allocation list up front, so the filled totals
		/// and reconciliation never meet a null.
		/// </summary>
		public Dependency()
		{
			this.SourceInfo = new DependencyInfo();
			this.TargetInfo = new DependencyInfo();
			this.ItemRef = new EntityRef();			
			Allocations = new List<DependencyAllocation>();
		}
		[NCColumn(Name = "DepID")]
		public int Id { get; set; }

		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCJoinField(TableName = "ItemInventory",
			ForeignKey = "DepItemID",
			PrimaryKey = "NCItemInventoryID",
			PrimaryName = "FullName",
			Type = JoinTypeEnum.Inner,
			RecordType = RecordTypeEnum.Item)]
		public EntityRef ItemRef { get; set; }

		[NCDocLineItemRef(TranType = "SourceTranType", DocNo = "SourceID", PromiseDate = "SourceDate", LineNo = "SourceLineNo" )]
		public DependencyInfo SourceInfo { get; set; }

		[NCDocLineItemRef(TranType = "TargetTranType", DocNo = "TargetID", PromiseDate = "TargetDate", LineNo = "TargetLineNo")]
		public DependencyInfo TargetInfo { get; set; }
		
		[UIHint("Quantity")]
		[Display(ResourceType = typeof(PropertyNames))]
		public virtual decimal Quantity { get; set; }

		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromSave]
		[NCJoinedJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "NCUnitOfMeasureID",
			PrimaryKey = "UOMID", PrimaryName = "UOMShort", Type = JoinTypeEnum.Inner,
			RecordType = RecordTypeEnum.UOM, SourceProperty = "ItemRef")]
		public EntityRef UomRef { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLayout]
		[NCExcludeFromLoad]
		public List<DependencyAllocation> Allocations { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLayout]
		[NCExcludeFromLoad]
		public decimal QuantitySourceFilled
		{
			// The source side counts WorkOrder and ReceiverLineItem allocations; with no matching
			// allocations the sum is 0.
			get	{	return ( (from a in Allocations where a.RecordType == RecordTypeEnum.WorkOrder || a.RecordType == RecordTypeEnum.ReceiverLineItem select a).Sum( s => s.QuantityAllocated));}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLayout]
		[NCExcludeFromLoad]
		public decimal QuantityTargetFilled
		{
			// The target side counts WorkOrderComponent and ShipDocLineItem allocations.
			get { return ((from a in Allocations where a.RecordType == RecordTypeEnum.WorkOrderComponent || a.RecordType == RecordTypeEnum.ShipDocLineItem select a).Sum(s => s.QuantityAllocated)); }
		}

		public void ReconcileAllocations()
		{
			// Pass 0 handles the source side and pass 1 the target side, using the same record
			// types as the two filled totals.
			for (int i = 0; i < 2; i++) { 
				if (this.Quantity < ((i == 0) ? this.QuantitySourceFilled : this.QuantityTargetFilled)) { //the allocations are waaay off
					foreach (var a in from a in this.Allocations
									  where (i == 0 && (a.RecordType == RecordTypeEnum.ReceiverLineItem
										  || a.RecordType == RecordTypeEnum.WorkOrder))
										  || (i == 1 && (a.RecordType == RecordTypeEnum.ShipDocLineItem
										  || a.RecordType == RecordTypeEnum.WorkOrderComponent))
									  select a)
					{
						// Zeroes the side's allocations first, so the redistribution below starts
						// from nothing.
						a.QuantityAllocated = 0;
					}
					// Shares Quantity out in Id order, each allocation taking the lesser of its
					// QuantityOnDoc and what remains; Quantity 10 over docs of 6, 6 and 6 gives 6,
					// 4 and 0.
					decimal qchk = this.Quantity;
					foreach (var a in (from a in this.Allocations
									   where (i == 0 && (a.RecordType == RecordTypeEnum.ReceiverLineItem
										   || a.RecordType == RecordTypeEnum.WorkOrder))
										   || (i == 1 && (a.RecordType == RecordTypeEnum.ShipDocLineItem
										   || a.RecordType == RecordTypeEnum.WorkOrderComponent))
									   orderby a.Id
									   select a).ToList())
					{
						if (a.QuantityOnDoc > qchk)
						{
							a.QuantityAllocated = qchk;
						}
						else
						{
							a.QuantityAllocated = a.QuantityOnDoc;
						}
						if (a.QuantityAllocated == 0)
						{
							// An allocation left with nothing gets Id 0.
							a.Id = 0;
						}
						qchk -= a.QuantityAllocated;
					}
				}
			}
		}

		/// <summary>
		/// Shown in the UI but neither saved nor loaded.
		/// </summary>
		[UIHint("Quantity")]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[Display(ResourceType = typeof(PropertyNames))]
		public decimal QuantityRequired {get; set; }
	}
}
