using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	/// <summary>
	/// Represents inventory ledger record for both source inventory added to stock, and the use of this stock in work orders, repairs, and returns
	/// </summary>
	public class InventoryLedger:InventoryLedgerBase
	{
		// _oldValueAmount stores the value amount before any changes on the entity were made, i.e. old database values
		private decimal _valueAmount;
		private decimal _oldValueAmount;

		#region Storing old database dates to calculate net date changes

		private DateTime? _oldMovenEndDate;
		private DateTime? _movenEndDate;
		private DateTime? _oldPostingDate;
		private DateTime? _postingDate;
		private DateTime? _oldAgingDate;
		private DateTime? _agingDate;
		private DateTime? _oldInProductionDate;
		private DateTime? _inProductionDate;
		#endregion

		private  decimal _totalQtyUsed;
		private  decimal _totalValAdjAmount;
		internal decimal _quantity;
		internal decimal _oldQuantity;

		public InventoryLedger() 
			:base()
		{
			Uses = new List<InventoryLedger>();
			ValueAdjustments = new List<InventoryLedger>();
		}

		/// <summary>
		/// Value amount posted to inventory ledger for inventory value increase. This amount does not include any value adjustments
		/// which are posted separately and linked via the parent ledger record and TotalValueAdjustments property value to which the amount transaction has been posted
		/// </summary>
		public decimal ValueAmount
		{
			get { return _valueAmount; }
			set
			{
				if (!IsLoaded) { _oldValueAmount = value; }
				_valueAmount = value;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		internal decimal ValueAmountChange
		{
			get { return _valueAmount - _oldValueAmount; }
		}

		/// <summary>
		/// The earliest/first date on the ledger for the ledger entry. Source transaction are also posted with the same date to be able to have the same/same date in different sort list
		/// source records/stock based on records source type and inventory movement type. Like, WorkOrders produced are considered to be used last in the stock movement
		/// </summary>
		[UIHint("Date")]
		public DateTime MovementStartDate {get;set;}

		/// <summary>
		/// The date that start the date range that the ledger entry has been posted to. Source transaction are also posted with the same date to be able to have the same/same date in different sort list
		/// source records/stock based on records source type and inventory movement type. Like, WorkOrders produced are considered to be used last in the stock movement.
		/// This property is optional 
		/// </summary>
		[UIHint("Date")]
		public DateTime? MovementEndDate 
		{
			get { return _movenEndDate; }
			set
			{
				if (!IsLoaded) { _oldMovenEndDate = value; }
				_movenEndDate = value;
			}
		}

		/// <summary>
		/// The date of the posting period in the the ledger transaction has been posted to
		/// </summary>
		[UIHint("Date")]
		public DateTime? PostingDate 
		{
			get { return _postingDate; }
			set
			{
				if (!IsLoaded) { _oldPostingDate = value; }
				_postingDate = value;
			}
		}

		/// <summary>
		/// The value of the Aging date "ledger column" for the transactions. This field exists only for Source/Increase records. 
		/// It is using to retain the original "Aging date" for the items in cases when the movement start date (entry date) is changed due to reposting and/or 
		/// change in FIFO stock calculation 
		/// </summary>
		[UIHint("Date")]
		public DateTime? AgingDate
		{
			get { return _agingDate; }
			set
			{
				if (!IsLoaded) { _oldAgingDate = value; }
				_agingDate = value;
			}
		}

		/// <summary>
		/// The date of the WorkOrder that is pending posting to GL this transaction has been produced into production inventory on
		/// </summary>
		[UIHint("Date")]
		public DateTime? InProductionDate 
		{
			get { return _inProductionDate; }
			set
			{
				if (!IsLoaded) { _oldInProductionDate = value; }
				_inProductionDate = value;
			}
		}
		
		/// <summary>
		/// Flags onvetory ledger record as a source record
		/// </summary>
		public bool IsSource {get;set;}

		/// <summary>
		/// Flags inventory ledger record as being consumed i.e. it has uses
		/// </summary>
		public bool IsConsumed { get; set; }

		/// <summary>
		/// Flags inventory ledger record as being costed, i.e. used to allocated cost to other ledger records 
		/// </summary>
		public bool IsCosted {get;set;}

		/// <summary>
		/// Flags inventory record this ledger transaction represents is for value increase
		/// </summary>
		public bool IsValueAdj {get;set;}
		
		/// <summary>
		/// Marks inventory ledger record as a bin or location transfer. Such records are just a header for movement
		/// and are used to process stock movement and are not view by the end user
		/// </summary>
		public bool IsBinOrLocMove {get;set;}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal TotalQuantityUsed 
		{
			get
			{
				if (IsSource)
				{
					return -Uses.Sum(d => d.Quantity);
				}
				return _totalQtyUsed;
			}
			set { _totalQtyUsed = value; }
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal AdjustedValueAmount 
		{
			get
			{
				return ValueAmount + TotalValueAdjustments;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal TotalValueAdjustments
		{
			get 
			{
				if (IsSource)
				{
					return ValueAdjustments.Sum(d => d.ValueAmount);
				}
				return _totalValAdjAmount;
			}
			set
			{
				_totalValAdjAmount = value;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal QuantityBalance
		{
			get { return Quantity - TotalQuantityUsed; }
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public List<InventoryLedger> ValueAdjustments { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public List<InventoryLedger> Uses { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		internal DateTime StackingDate
		{
			get
			{
				if (_agingDate.HasValue) { return _agingDate.Value; }

				return MovementStartDate;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		internal bool IsSourceUseMode { get; set; }

		#region local fields for swaping
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		private decimal _swapQuantity  {get;set;}
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		private decimal _swapAmount  {get;set;}
		#endregion

		internal void LoadSwappable(decimal quantity, decimal amount)
		{
			_swapAmount = amount;
			_swapQuantity = quantity;
		}

		internal void Swap()
		{
			var tmpqty = Quantity;
			var tmpamnt = ValueAmount;
			
			Quantity = _swapQuantity;
			ValueAmount = _swapAmount;

			_swapAmount = tmpamnt;
			_swapQuantity = tmpqty;
			IsSourceUseMode = !IsSourceUseMode;
		}

		internal void SwapUses()
		{
			if (Uses != null)
			{
				foreach (var u in Uses)
				{
					u.Swap();
				}
 
			}
		}

		internal void GetQuantityAndCost(InventoryLedger use, InventoryLedgerSourceOrUse sourceuse, decimal qtyToFill)
		{
			var qty = QuantityBalance + qtyToFill;
			var fillqty = decimal.Zero;

			if (qty > qtyToFill)
			{
				fillqty = qtyToFill;
			}
			else
			{
				fillqty = qty;
			}

			sourceuse.Found = true;
			sourceuse.Quantity = -fillqty;

			var balVal = decimal.Zero;
			var unitcost = decimal.Zero;
			var balQty = decimal.Zero;

			use.Quantity = sourceuse.Quantity;

			var all = new  List<InventoryLedger> { this };
			all.AddRange(Uses);
			all.AddRange(ValueAdjustments);

			foreach (var u in all.OrderBy(d => d.MovementStartDate).ThenByDescending(s => s.IsSource).ThenByDescending(v => v.IsValueAdj))
			{
				if (u.TableId == use.TableId && u.RecordType == use.RecordType)
				{
					if (balQty == decimal.Zero)
					{
						unitcost = UnitCost;
					}
					else
					{
						unitcost = Math.Round(balVal / balQty, 5);
					}
				}
				else
				{
					balVal += u.ValueAmount;
					balQty += u.Quantity;
				}
			}
			
			sourceuse.Amount = -fillqty * unitcost;
			use.ValueAmount = sourceuse.Amount;
		}

		internal decimal GetTotalValue()
		{
			var tv = decimal.Zero;
			var all = new List<InventoryLedger> { this };
			all.AddRange(Uses);
			all.AddRange(ValueAdjustments);
			
			foreach (var u in all.OrderBy(d => d.MovementStartDate).ThenByDescending(s => s.IsSource).ThenByDescending(v => v.IsValueAdj))
			{
				tv += u.ValueAmount;
			}

			return tv;
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		private decimal UnitCost
		{
			get
			{
				if (Quantity == decimal.Zero)
				{
					return AdjustedValueAmount;
				}
				return Math.Round(AdjustedValueAmount / Quantity, 5);
			}
		}


		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		internal bool IsLoaded {get;set;}

		public override decimal Quantity
		{
			get
			{
				if (IsMovementOnly)
				{
					return decimal.Zero;
				}
				return _quantity;
			}
			set
			{
				if (!IsLoaded) { _oldQuantity = value; }
				_quantity = value;
			}
		}

		#region Accuring Net Changes

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal NetMovementChange
		{
			get { return _quantity - _oldQuantity; }
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal InTransitChange
		{
			get
			{
				var result = decimal.Zero;
				if (((TranType == RecordTypeEnum.Transfer) && (Ref1 == 1)) || (TranType == RecordTypeEnum.Receiver))
				{
					if ((_movenEndDate == null) && (_oldMovenEndDate == null))
					{
						result = NetMovementChange;
					}
					else if ((_movenEndDate != null) && (_oldMovenEndDate != null))
					{
						result = 0;
					}
					else if ((_oldMovenEndDate != null) && (_movenEndDate == null))
					{
						result = _quantity;
					}
					else if ((_movenEndDate != null) && (_oldQuantity == 0))
					{
						result = 0;
					}
					else
					{
						result = -_quantity;
					}

					return result;
				}
				return decimal.Zero;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal CommittedChange
		{
			get
			{
				if (TranType == RecordTypeEnum.ShipDoc)
				{
					return GetPostingDateNetChange();
				}
				return decimal.Zero;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal PendingReturnChange
		{
			get
			{
				if (TranType == RecordTypeEnum.CustomerReturn)
				{
					return GetPostingDateNetChange(1);
				}
				return decimal.Zero;
			}
		}

		/// <summary>
		/// The net change for Allocated for vendor returns and work orders
		/// </summary>
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal AllocatedChange
		{
			get
			{
				if (TranType == RecordTypeEnum.VendorReturn)
				{
					return GetPostingDateNetChange();
				}
				if (TranType == RecordTypeEnum.WorkOrder && Ref1 != 0)
				{
					return GetWorkOrderNetAllocationChange();
				}
				return decimal.Zero;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal InProductionChange
		{
			get
			{
				var factor = -1;
				if (TranType == RecordTypeEnum.WorkOrder || TranType == RecordTypeEnum.Disassembly)
				{
					if (Ref1 != 0)
					{
						decimal result = 0;

						if (TranType == RecordTypeEnum.Disassembly)
						{
							factor = 1;
						}

						if (_quantity == 0)
						{
			
							if (_oldInProductionDate.HasValue)
							{
								result = -_oldQuantity;
							}
							else if (TranType == RecordTypeEnum.Disassembly)
							{
								result = -_oldQuantity;
							}
						}
						else if (_oldPostingDate == null)
						{
							if ((_inProductionDate.HasValue && !_oldInProductionDate.HasValue) && (_postingDate == null))
							{
								if (TranType == RecordTypeEnum.Disassembly)
								{
									result = NetMovementChange;
								}
								else
								{
									result = _quantity;
								}
							}
							else if ((_oldInProductionDate == null) && (_postingDate != null))
							{
								if (TranType == RecordTypeEnum.Disassembly)
								{
									result = -_quantity;
								}
								else
								{
									result = 0;
								}
							}
							else if ((_inProductionDate != null) && (_postingDate != null))
							{
								result = -_quantity;
							}
							else if ((_oldInProductionDate != null) && (_inProductionDate == null) && (_postingDate == null))
							{
								if (TranType == RecordTypeEnum.Disassembly)
								{
									result = NetMovementChange;
								}
								else
								{
									result = -_quantity;
								}
							}
							else if ((_oldInProductionDate != null) && (_inProductionDate != null) && (_postingDate == null))
							{
								result = NetMovementChange;
							}
							else if (TranType == RecordTypeEnum.Disassembly)
							{

								result = NetMovementChange;
							}

						}
						else if (_postingDate != null)
						{
							result = 0; //as I am considering that change in InPostingDate already been taken care of
						}
						else if ((_postingDate == null) && (_inProductionDate == null))
						{
							if (TranType == RecordTypeEnum.Disassembly)
							{
								result = _quantity;
							}
							else
							{
								result = 0;
							}

						}
						else
						{
							result = _quantity;
						}
						return result * factor;
					}
				}

				if (TranType == RecordTypeEnum.WorkOrder || TranType == RecordTypeEnum.Disassembly)
				{
					if (Ref1 == 0)
					{
						if (this.TranType == RecordTypeEnum.Disassembly)
						{
							factor = -1;
						}
						else 
						{
							factor = 1;
						}

						return GetPostingDateNetChange(factor);
					}

				}

				if (TranType == RecordTypeEnum.RepairOrder)
				{
					return GetPostingDateNetChange(factor);
				}

				return decimal.Zero;
			}
		}

		private decimal GetPostingDateNetChange(decimal factor = -1)
		{
			decimal result = 0;

			if (_postingDate == null && (_oldPostingDate == null))
			{
				result = NetMovementChange;
			}
			else if (_postingDate != null && (_oldPostingDate != null))
			{
				result = 0;
			}
			else if (_oldPostingDate != null && (_postingDate == null))
			{
				result = _quantity;
			}
			else if (_postingDate != null && (_oldQuantity == 0))
			{
				result = 0;
			}
			else
			{
				result = -_quantity;
			}
				
			return result * factor;
		}

		private decimal GetWorkOrderNetAllocationChange(decimal factor = -1)
		{
			decimal result = 0;

			if (_inProductionDate == null && (_oldInProductionDate == null))
			{
				result = NetMovementChange;
			}
			else if (_inProductionDate != null && (_oldInProductionDate != null))
			{
				result = 0;
			}
			else if (_oldInProductionDate != null && (_inProductionDate == null))
			{
				result = _quantity;
			}
			else if (_inProductionDate != null && (_oldQuantity == 0))
			{
				result = 0;
			}
			else if ((_oldPostingDate != null) && (_postingDate == null))
			{
				result = 0;
			}
			else
			{
				result = -_quantity;
			}

			return result * factor;
		}
		#endregion

		#region Current Quantities
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal Committed
		{
			get
			{
				if (TranType == RecordTypeEnum.ShipDoc) 
				{ 
					return GetPostingDateQuantity();
				}
				return decimal.Zero;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal Allocated
		{
			get
			{
				if ((TranType == RecordTypeEnum.VendorReturn) || 
					(TranType == RecordTypeEnum.WorkOrder && Ref1 != 0))
				{
					if (InProductionDate != null)
					{
						return decimal.Zero;
					}
					return GetPostingDateQuantity();
				}
				return decimal.Zero;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal InTransit
		{
			get
			{
				if ((TranType == RecordTypeEnum.Transfer) || (TranType == RecordTypeEnum.Receiver))
				{
					return GetPostingDateQuantity();
				}

				return decimal.Zero;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal PendingReturn
		{
			get
			{
				if (TranType == RecordTypeEnum.CustomerReturn)
				{
					return GetPostingDateQuantity();
				}
				return decimal.Zero;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public decimal InProduction
		{
			get
			{
				if (TranType == RecordTypeEnum.WorkOrder || TranType == RecordTypeEnum.Disassembly)
				{
					if (_postingDate != null)
					{
						return decimal.Zero;
					}
					else if ((InProductionDate != null) || (TranType == RecordTypeEnum.Disassembly))
					{
						return Math.Abs(_quantity); 
					}
					return decimal.Zero;
				}
				return decimal.Zero;
			}
		}

		private decimal GetPostingDateQuantity()
		{

			if (_postingDate != null)
			{
				return decimal.Zero;
			}
			return _quantity;
		}
		#endregion

		#region Movement Adjustments
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public bool IsMovementStart { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public bool IsMovementEnd { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		private bool IsMovementOnly { get { return (IsMovementEnd || IsMovementStart); } }
		#endregion

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		internal string Key
		{ 
			get
			{
				return string.Format("{0}-{1}-{2}", ItemRef.Id, BinRef.Id, LotOrSerialNo);
			}
		}

	}
}
