/*
 * Builds the detail-page model for a customer or lead record. LoadAll sets the order: LoadData
 * creates and fills Data, PrepareModel runs, then LoadDisplayContainers builds the page layout,
 * which needs Data's Id for its charts. The layout comes from a saved layout or from
 * LayoutEditorModel's generated default, which can then be saved for the user. The remaining
 * helpers work on transaction documents held in session: one adds items to a sales order, the
 * other checks whether the session's quote and sales order belong to a given customer.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ELVODEX
{
	public class CustomerBaseDisplayModel : NCDisplayModel<CustomerBase>
	{
		/// <summary>
		/// Customers get the customer detail menu; every other record type gets the lead detail
		/// menu.
		/// </summary>
		public CustomerBaseDisplayModel(RecordTypeEnum type) : base(type) 
		{
			if(type == RecordTypeEnum.Customer)
				MenuId = MenuConst.CUSTOMER_DETAIL;
			else
				MenuId = MenuConst.LEAD_DETAIL;
		}

		public void LoadDisplayContainers()
        {
			object menu = HttpContext.Current.Session[$"TLS={(int)Type}-{(int)LayoutTypeEnum.Details}"];

            SavedLayoutService sls = new SavedLayoutService(AppSession);
			SavedLayout defaultLayout = null;
			defaultLayout = sls.Load(Type, LayoutTypeEnum.Details);
			// A stored layout is used only outside SaaS; a null layout or one with Id 0 falls
			// through to the generated default.
			if (defaultLayout != null && defaultLayout.Id != 0 && !SystemVariables.IsSaaS)
            {
                DisplayContainers = JsonHelper.ToObjectAuto<List<DisplayContainer>>(defaultLayout.LayoutJson);

				ChartService cs = new ChartService(AppSession);
				foreach (DisplayContainer dc in DisplayContainers)
				{
					if (dc is PropertiesContainer)
                    {
                        var charts = ((PropertiesContainer)dc).DisplayUnits.OfType<DisplayWidgetChart>();
                        foreach(DisplayWidgetChart chart in charts)
                        {
                            // Each chart is tied to the loaded record before its data is fetched,
                            // so Data must already be loaded.
                            chart.ParentId = Data.Id;
                            chart.Chart.ParentId = Data.Id;

                            chart.Chart = cs.GetData(chart);
                        }
                    }
                    else if(dc is TabsContainer)
                    {
						foreach (ITabContainer tab in ((TabsContainer)dc).Tabs)
						{
							// The ship document, sales order and items sold tabs stay visible only
							// for customers; for a lead, a tab with Id "LeadSalesOrders" is
							// hidden.
							if (tab.Id == $"{Type.ToString()}ShipDoc" || tab.Id == $"{Type.ToString()}SalesOrders" || tab.Id == $"{Type.ToString()}ItemSold")
								tab.IsVisible = (Type == RecordTypeEnum.Customer);
						}
					}
						
                }
            }
            else
            {
				LayoutEditorModel leModel = new LayoutEditorModel();
				DisplayContainers = leModel.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data, IsForCRMCenter, false, false);
            }

            // When the session key is set and the loaded layout has Id 0, the containers just
            // built are serialized and saved as a new layout owned by the current user.
            if(menu != null && defaultLayout.Id == 0 && !SystemVariables.IsSaaS)
            {
                defaultLayout = new SavedLayout();
                defaultLayout.Name = $"{Type} {LayoutTypeEnum.Details}";
                defaultLayout.LayoutType = LayoutTypeEnum.Details;
                defaultLayout.RecordType = Type;

                defaultLayout.UserRef = new EntityRef { Id = AppSession.AOId };

                defaultLayout.LayoutJson = JsonHelper.ToJSONAuto<List<DisplayContainer>>(DisplayContainers);
				sls.Save(defaultLayout);
            }
		}

		public override void LoadData(int id)
		{
			object record = Activator.CreateInstance(DataServiceHelper.GetType(Type));
			if (Type == RecordTypeEnum.Customer)
				Data = (Customer)record;
			else
				Data = (Lead)record;

			// The record gets the session before Load or custom field setup runs on it.
			Data.AppSession = AppSession;

			if (id == 0)
			{
				CustomFieldDataService cfds = new CustomFieldDataService(AppSession);
				// New records of either type take their custom fields from the "Customer"
				// definitions.
				Data.CustomFields = cfds.SetupCustomFields("Customer", CustomFieldDefinitions);
			}
			else
				Data.Load(id, IsForCRMCenter);

			// History is recorded with the requested id, so a new record is logged with id 0.
			SessionHelper.SaveRecordHistory(AppSession, Type, id, Data.FullName);
			AddPreference("ActivityReminderMinsToAdd");
		}

		public void LoadAll(int id)
		{
			LoadData(id);

			PrepareModel();

			LoadDisplayContainers();

			int salesRepId = 0;
			if (Data.SalesRepRef != null)
				salesRepId = Data.SalesRepRef.Id;
			SessionHelper.CheckSalesRepFilter(AppSession, salesRepId);

			// A negative id leaves Data.Id at -1 after all loading is done, whatever Load set.
			if (id < 0)
				Data.Id = -1;
		}

		public bool IsForCRMCenter { get; set; }
		/// <summary>
		/// The getter depends only on IsForCRMCenter; a value passed to the setter goes to the base
		/// and does not change what this getter returns.
		/// </summary>
		public override LayoutEnum Layout
		{
			get
			{
				if (IsForCRMCenter)
					return LayoutEnum.None;
				else
					return LayoutEnum.App;
			}
			set
			{
				base.Layout = value;
			}
		}

		public void getItemList(List<int> items, int docno, RecordTypeEnum tranType)
		{
			dynamic oTranDoc = SessionHelper.GetDocFromSessionState(docno, tranType);

			oTranDoc.AppSession = AppSession;

			foreach (int item in items)
			{
				// Each item id becomes a regular sales order line that is saved right away on the
				// session document.
				LineItem lineItem = oTranDoc.AddRegularSalesOrderLineItem(item);
				oTranDoc.SaveRegularSalesOrderLineItem((RegularSalesOrderLineItem)lineItem);
			}
		}

		/// <summary>
		/// Returns 1 when both the session quote and sales order belong to the customer, -1 when
		/// neither does, and 0 when only one does; an out document is null unless it matched.
		/// </summary>
		public int CheckSession(int customerRefId, out IDoc docQuote, out IDoc docSalesOrder)
		{
			dynamic oTranDoc1 = SessionHelper.GetDocFromSessionKey(RecordTypeEnum.Quote);
			dynamic oTranDoc2 = SessionHelper.GetDocFromSessionKey(RecordTypeEnum.SalesOrder);

			docSalesOrder = null;
			docQuote = null;
			bool doc1Exist = false;
			bool doc2Exist = false;

			if (oTranDoc1 != null)
			{
				if (oTranDoc1.CustomerRef != null && oTranDoc1.CustomerRef.Id == customerRefId)
				{
					doc1Exist = true;
					docQuote = (IDoc)oTranDoc1;
				}
			}

			if (oTranDoc2 != null)
			{
				if (oTranDoc2.CustomerRef != null && oTranDoc2.CustomerRef.Id == customerRefId)
				{
					doc2Exist = true;
					docSalesOrder = (IDoc)oTranDoc2;
				}
			}
			if (doc1Exist && doc2Exist)
				return 1;
			else if (!doc1Exist && !doc2Exist) //We have not found any
				return -1;
			return 0;
		}
	}
}
