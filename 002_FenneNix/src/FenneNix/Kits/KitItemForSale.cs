/*
 * Models a sellable kit whose price comes from the selections picked in each of its components,
 * tied to either a cart display or a sales order held in one untyped field. The MakeSelections
 * overloads restore stored choices and amounts from a cart item or an order line, and
 * MakeSelection applies one user choice; each then calls SetRulesInclude, which uses each
 * component's rules to decide which selections of later components are visible and selected.
 * GetSelectionPrices reads the customer, currency and exchange rate from the order and either
 * looks up level prices or converts stored amounts into display units. The Quantity setter
 * reprices only once the kit is loaded, so restore paths clear IsLoaded while setting it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;


namespace FenneNix
{
	public class KitItemForSale : KitItem
	{
		/// <summary>
		/// Stores the cart as the order, so pricing reads its customer, currency and rate; setting
		/// Quantity here does not reprice because the KitPricing flag is still false.
		/// </summary>
		public KitItemForSale(SessionInfo session, CartDisplay cart)
			: base(session)
		{
            _order = cart;
			Quantity = 1;
		}

        public KitItemForSale(SessionInfo session, SalesOrderBase order)
            : base(session)
        {
            _order = order;
            Quantity = 1;
        }

        /// <summary>
        /// Has no session and is marked loaded; Quantity stays 0, so AdjPrice falls back to Price.
        /// </summary>
        public KitItemForSale()
            : base(null)
        {
            IsLoaded = true;
        }

        /// <summary>
        /// Holds a SalesOrderBase or a CartDisplay; pricing casts any other non-null value to
        /// CartDisplay.
        /// </summary>
        private object _order;
        [NCExcludeFromSave, NCExcludeFromLoad]
        public object Order
        {
            get { return _order; }
            set { _order = value; }
        }
		/// <summary>
		/// Reprices every selection of every component; pass isLoaded as true when amounts are
		/// already in display units, so only level-price lookups run and the unit conversions are
		/// not applied a second time.
		/// </summary>
		internal void GetSelectionPrices(bool isLoaded = false)
		{
            CompanyPrefService cps = new CompanyPrefService(AppSession);
            // The KitPricing preference is re-read on each call, so the Quantity setter's check
            // follows whatever the last call found.
            CalculatePriceOnQuantityChange = (bool)cps.GetPrefValue(Prefs, "KitPricing", typeof(bool));
			
			// With no order these defaults stand: no customer, no currency and a rate of 1.
			int customerId = 0;
            int currencyId = 0;
            decimal exchrate = 1.0m;
            // A sales order supplies a rate only when it has a currency; otherwise the rate stays
            // 1.
            if (_order is SalesOrderBase && _order != null)
            {
                SalesOrderBase so = (SalesOrderBase)_order;
                customerId = so.CustomerRef.Id;
                if (so.CurrencyRef != null)
                {
                    exchrate = so.ExchangeRate;
                    currencyId = so.CurrencyRef.Id;
                }
            }
            else if (_order != null)
            {
                CartDisplay so = (CartDisplay)_order;
                customerId = so.CustomerId;
                exchrate = so.ExchangeRate;
                // A zero cart rate becomes 1, so converted amounts are not all multiplied to zero.
                if (exchrate == 0) { exchrate = 1.0m; }
                if (so.CurrencyId != null)
                {
                    currencyId = so.CurrencyId.Value;
                }
            }
			PriceLevelHelper plh = new PriceLevelHelper (AppSession);
				try
				{
					foreach (KitComponent comp in this.Components)
						foreach (KitSelectionForSale selection in comp.Selections.Cast<KitSelectionForSale>())
						{
							// One-time selections are priced for one unit whatever the kit
							// quantity; with kit quantity 5 and QuantityPer 2, a recurring
							// selection is looked up for 10 and a one-time one for 2.
							decimal qty = 1;
							if (!selection.IsOneTime)
                                qty = Quantity;
							// Level prices are used only when the preference is on and an order
							// exists; otherwise, unless already loaded, the stored price is
							// converted by the UOM rate and exchange rate.
							if (CalculatePriceOnQuantityChange == true && _order != null)
							{
                                selection.PricePer = plh.GetPrice(selection.ItemRef.Id, selection.QuantityPer * qty, customerId, selection.UomConversionRate, currencyId, exchrate);
                            }
							else if(!isLoaded)
								selection.PricePer = ConversionsHelper.GetDisplayAmount (selection.UomConversionRate, selection.PricePer, exchrate);
							
							if(!isLoaded)
							{
                                selection.QuantityPer = ConversionsHelper.GetDisplayQty(selection.UomConversionRate, selection.QuantityPer);
                                selection.StdCost = ConversionsHelper.GetDisplayAmount(selection.UomConversionRate, selection.StdCost, exchrate);
                                selection.StdPrice = ConversionsHelper.GetDisplayAmount(selection.UomConversionRate, selection.StdPrice, exchrate);
                            }
							// Snapshots the final price and quantity into the kit-level fields
							// after every branch has run.
							selection.KitPricePer = selection.PricePer;
							selection.KitQtyPer = selection.QuantityPer;
						}
				}
				catch
				{ throw; }
		}
        [NCExcludeFromSave, NCExcludeFromLoad]
        public int LineId {get;set;}
		/// <summary>
		/// Changing Quantity reprices the selections only when the flag is on, the kit is loaded
		/// and a session exists.
		/// </summary>
		[NCExcludeFromSave, NCExcludeFromLoad, UIHint("Quantity")]
		public decimal Quantity { 
			get{return _quantity;} 
			set
			{
				_quantity = value;
				if (CalculatePriceOnQuantityChange && IsLoaded && AppSession != null)
                {
                    this.GetSelectionPrices(true);
				}
			}
		}
        private decimal _quantity;
        private decimal _price;
        [NCExcludeFromSave, NCExcludeFromLoad]
		public bool	CalculatePriceOnQuantityChange { get; set; }
		
		/// <summary>
		/// Re-evaluates every component whose DisplayOrder is greater than the threshold; only a
		/// threshold of exactly 0 also resets rule-free components to their IsIncluded flags, and
		/// any other value keeps their current choices.
		/// </summary>
		internal void SetRulesInclude(double greaterThanDisplayOrder = 0.1)
		{
			bool isSelected = (greaterThanDisplayOrder == 0) ? true : false;
			foreach(KitComponent comp in Components.Where(c=>c.DisplayOrder > greaterThanDisplayOrder))
			{
				
				
				// Without rules a selection's visibility simply follows IsActive.
				if(comp.Rules.Count == 0)
				{
					foreach(KitSelectionForSale selection in comp.Selections)
					{
						selection.IsVisible = selection.IsActive;
						selection.IsSelected = (isSelected) ? selection.IsIncluded : selection.IsSelected;
					}
				}
				else
				{
					// Every branch below breaks, so only the first rule's pre-component decides
					// how this component is filtered.
					foreach(KitRule rule in comp.Rules)
					{
						KitComponent preComp = GetPreComponent(rule.PreComponentEntityRef.Id);
						// A Variable pre-component shows only those selections that some rule
						// pairs with its currently selected item.
						if(preComp.Type == KitCompTypeEnum.Variable)
						{
							KitSelectionForSale preSelection = preComp.GetSelected();
							foreach (KitSelectionForSale s in comp.Selections)
							{
								if(comp.Rules.Where(r=>r.ComponentItemEntityRef.Id == s.ItemRef.Id && r.PreComponentItemEntityRef.Id == preSelection.ItemRef.Id).Count() > 0)
								{
									s.IsVisible = s.IsActive;
									// Shown YesNo selections take their IsIncluded state; shown
									// selections of other component types are selected only when
									// they are the default.
									if (comp.Type == KitCompTypeEnum.YesNo)
									{
										s.IsSelected = s.IsIncluded;
									}
									else
									{
										if (s.IsDefault) s.IsSelected = true;
										else s.IsSelected = false;
									}
								}
								else
								{
									s.IsVisible = false;
									s.IsSelected = false;
								}
							}
							
							
							//select the first visible selection if none is selected
							if(comp.Type == KitCompTypeEnum.Variable && comp.SelectedCount == 0)
							{
								KitSelectionForSale defaultSelection = comp.Selections.OfType<KitSelectionForSale>().Where(k => k.IsVisible).FirstOrDefault();
								if (defaultSelection != null) defaultSelection.IsSelected = true;
							}
							break;
						}
						else if(preComp.Type == KitCompTypeEnum.YesNo)
						{
							
							// A YesNo pre-component starts by hiding and clearing every selection,
							// then reveals each one that a rule pairs with any selected
							// pre-selection.
							foreach  (KitSelectionForSale selection in comp.Selections)
							{
								selection.IsVisible = false;
								selection.IsSelected = false;
							}
							
							foreach(KitSelectionForSale preSelection in preComp.Selections)
							{
								foreach (KitSelectionForSale s in comp.Selections)
								{
									if(preSelection.IsSelected && comp.Rules.Where(r=>r.ComponentItemEntityRef.Id == s.ItemRef.Id && r.PreComponentItemEntityRef.Id == preSelection.ItemRef.Id).Count() > 0)
									{
										s.IsVisible = s.IsActive;
									}
									
									// Selection state is recomputed on every pass over the
									// pre-selections, so an item revealed earlier keeps IsIncluded
									// as its state.
									if(s.IsVisible == true)
										s.IsSelected = s.IsIncluded;
									else s.IsSelected = false;
								}
							}
							break;
						}
						else
						{
							// Pre-components of any other type leave this component as it was.
							break;
						}
					}
				}
				
			}
		}

        /// <summary>
        /// A Variable component behaves like radio buttons and a YesNo component toggles the chosen
        /// selection; rules are then re-run only for components after this one, e.g. a choice in
        /// component 2 re-evaluates components 3 and up.
        /// </summary>
        public void MakeSelection(int kitComponentId, int kitSelectionId)
        {
			KitComponent kitComponent = Components.Where(c => c.Id == kitComponentId).FirstOrDefault();
			
			if(kitComponent.Type ==  KitCompTypeEnum.Variable)
			{
				
				foreach(KitSelectionForSale selection in kitComponent.Selections)
				{
                    if (selection.Id == kitSelectionId)
                        selection.IsSelected = true;
                    else selection.IsSelected = false;
				}
			}
            else if (kitComponent.Type == KitCompTypeEnum.YesNo)
            {
                foreach (KitSelectionForSale selection in kitComponent.Selections.Where(x => x.Id == kitSelectionId))
                {
                    selection.IsSelected = !selection.IsSelected;
                }
            }
            
			SetRulesInclude(kitComponent.DisplayOrder);
        }

		public void MakeSelections(CartItem item)
		{
			// IsLoaded is cleared while Quantity is assigned so the setter does not reprice before
			// the stored prices are copied in.
			IsLoaded = false;
            Quantity = item.Quantity;
            this.IsLoaded = true;
            //workaround to clear checkboxes
            foreach (KitComponent comp in Components)
            {
                if (comp.Type == KitCompTypeEnum.YesNo)
                {
                    foreach (KitSelection selection in comp.Selections)
                    {
                        ((KitSelectionForSale)selection).IsSelected = false;
                    }
                }
            }
			// Finds the component that owns each stored selection and copies its stored price onto
			// the matching selection.
			foreach (CartItemKit cik in item.KitSelections)
			{
				KitComponent kitComponent = (from c in Components from s in c.Selections where s.Id == cik.KitSelectionId select c).FirstOrDefault();
				
				if (kitComponent.Type == KitCompTypeEnum.Variable)
				{
					foreach (KitSelectionForSale selection in kitComponent.Selections)
					{
						if (selection.Id == cik.KitSelectionId)
						{
							selection.IsSelected = true;
							selection.PricePer = cik.Price;
						}
						else selection.IsSelected = false;
					}
				}
				else if (kitComponent.Type == KitCompTypeEnum.YesNo)
				{
					IEnumerable<KitSelectionForSale> yesNos = kitComponent.Selections.OfType<KitSelectionForSale>().Where(x => x.Id == cik.KitSelectionId);
					if(yesNos.Count() > 0)
					{
						
						KitSelectionForSale selection = yesNos.FirstOrDefault();
                        selection.IsSelected = true;
                        selection.PricePer = cik.Price; 
					}
				}
			}

            // With 0.1 every component above that display order is re-evaluated and current
            // choices are kept.
            SetRulesInclude(0.1);
		}
		/// <summary>
		/// Same restore as the cart overload, but the line must be a KitSalesOrderLineItem and its
		/// quantities and costs are copied as well as prices.
		/// </summary>
		public virtual void MakeSelections(LineItem line)
		{
			this.LineId = line.Id;
			KitSalesOrderLineItem item = (KitSalesOrderLineItem)line;
			IsLoaded = false;
			Quantity = item.Quantity;
			IsLoaded = true;
            // Derives the rate the same way as GetSelectionPrices, without the customer or
            // currency.
            decimal exchrate = 1.0m;
            if (_order is SalesOrderBase && _order != null)
            {
                SalesOrderBase so = (SalesOrderBase)_order;
                if (so.CurrencyRef != null)
                {
                    exchrate = so.ExchangeRate;
                }
            }
            else if (_order != null)
            {
                CartDisplay so = (CartDisplay)_order;
                exchrate = so.ExchangeRate;
                if (exchrate == 0) { exchrate = 1.0m; }
            }


            //workaround for clearing checkboxes
            foreach (KitComponent comp in Components)
            {
                if (comp.Type == KitCompTypeEnum.YesNo)
                {
                    foreach (KitSelection selection in comp.Selections)
                    {
                        ((KitSelectionForSale)selection).IsSelected = false;
                    }
                }
            }
            foreach (KitSalesOrderSelection cik in item.Selections) 
			{
				KitComponent kitComponent = (from c in Components from s in c.Selections where s.Id == cik.KitSelectionId select c).FirstOrDefault();
				if (kitComponent.Type == KitCompTypeEnum.Variable)
				{
					foreach (KitSelectionForSale selection in kitComponent.Selections)
					{
						if (selection.Id == cik.KitSelectionId)
						{
							selection.IsSelected = true;
							selection.PricePer = cik.Price;
							selection.QuantityPer = cik.QuantityPer;
							selection.StdCost = cik.StdCost;
							selection.StdPrice = cik.StdPrice;
						}
						else selection.IsSelected = false;
					}
				}
				else if (kitComponent.Type == KitCompTypeEnum.YesNo)
				{
					IEnumerable<KitSelectionForSale> yesNos = kitComponent.Selections.OfType<KitSelectionForSale>().Where(x => x.Id == cik.KitSelectionId);
					if(yesNos.Count() > 0)
					{
						KitSelectionForSale selection = yesNos.FirstOrDefault();
						selection.IsSelected = true;
						selection.PricePer = cik.Price;
						selection.StdCost = cik.StdCost;
						selection.StdPrice = cik.StdPrice;
						selection.QuantityPer = cik.QuantityPer;
					}
				}
                else
                {
                    // Components of other types take stored quantities and costs but keep their
                    // selection state and price.
                    IEnumerable<KitSelectionForSale> yesNos = kitComponent.Selections.OfType<KitSelectionForSale>().Where(x => x.Id == cik.KitSelectionId);
                    if (yesNos.Count() > 0)
                    {
                        KitSelectionForSale selection = yesNos.FirstOrDefault();
                        selection.QuantityPer = cik.QuantityPer;
                        selection.StdCost = cik.StdCost;
                        selection.StdPrice = cik.StdPrice;
                    }
                }
			}
			
			// Unselected selections of non-Variable components were not overwritten with stored
			// line values, so they are converted to display units here.
			foreach (KitComponent comp in Components)
			{
				if (comp.Type != KitCompTypeEnum.Variable)
				{
					foreach (KitSelectionForSale kSel in comp.Selections)
					{
						if (!kSel.IsSelected)
						{
							kSel.PricePer = ConversionsHelper.GetDisplayAmount(kSel.UomConversionRate, kSel.PricePer, exchrate);
							kSel.QuantityPer = ConversionsHelper.GetDisplayQty(kSel.UomConversionRate, kSel.QuantityPer);
							kSel.StdCost = ConversionsHelper.GetDisplayAmount(kSel.UomConversionRate, kSel.StdCost, exchrate);
							kSel.StdPrice = ConversionsHelper.GetDisplayAmount(kSel.UomConversionRate, kSel.StdPrice, exchrate);
						}
					}
				}
			}
            SetRulesInclude(0.1);
		}

		
		[UIHint("Price")]
		[Range(0d, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
		public override decimal Price
		{
			get{
				// Sums QuantityPer times PricePer over selected selections, ignoring kit quantity;
				// selections of 2 at 5 and 1 at 3 give 13.
				_price = Components
							.SelectMany(c => c.Selections.OfType<KitSelectionForSale>(), (c, s) => new { c, s })
							.Where(a => a.s.IsSelected)
							.Select(a => new { Ext = a.s.QuantityPer * a.s.PricePer })
							.Sum(r => r.Ext);
				return _price;
			}
			set
			{
				// When loaded, selected prices are scaled toward the new total; with Quantity 1,
				// an adjusted total of 20 and a new value of 30, each selected PricePer is
				// multiplied by 1.5.
				if(IsLoaded)
				{
					decimal adj = AdjPrice * Quantity;
					if(adj != 0 && adj != value * Quantity)
					{
						foreach (KitComponent comp in Components)
						{
							foreach (KitSelectionForSale selection in comp.Selections)
							{
								if (selection.IsSelected)
								{
									// Selections with a QuantityPer of 0 are skipped, which keeps
									// that division from dividing by zero.
									if (selection.QuantityPer > 0)
										selection.PricePer = (((selection.PricePer * selection.QuantityPer *(selection.IsOneTime? 1 : this.Quantity))/adj) * value)/selection.QuantityPer;
								}
							}
						}
					}
				}
				// The getter always recomputes from the selections, so this stored value is
				// overwritten on the next read.
				_price = value;
			}
		}

		
        [NCExcludeFromSave, NCExcludeFromLoad]
        public int ActiveKitComponentId { get; set; }
        [NCExcludeFromSave, NCExcludeFromLoad]
        public int ActiveKitSelectionId { get; set; }
        [NCExcludeFromSave, NCExcludeFromLoad]
        public int LineRef { get; set; }

        
		[NCExcludeFromSave, NCExcludeFromLoad, UIHint("Price"), Range(0d, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
		public virtual decimal AdjPrice {
			// Per-unit price with one-time selections spread over the quantity: with Quantity 4, a
			// recurring 1 at 10 and a one-time 1 at 8 give (40 + 8) / 4 = 12; a quantity of 0
			// falls back to Price instead of dividing.
			get {
				if (Quantity == 0)
				return Price;
				else
				return Components.SelectMany(c => c.Selections.OfType<KitSelectionForSale>(), (c, s) => new { c, s }).Where(a => a.s.IsSelected).Select(a => new {
				Ext = a.s.QuantityPer * (a.s.IsOneTime ? 1 : Quantity) * a.s.PricePer}).Sum(r => r.Ext) / Quantity;
			}
			// Assignments are ignored; the value is always computed.
			protected set{ }
		}
	}
}
