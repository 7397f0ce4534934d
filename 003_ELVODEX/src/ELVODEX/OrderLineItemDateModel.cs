/*
 * Loads and saves the popup editor for one date entry under a parent line item, either a sales
 * order or quote line or a purchase order line. LoadData must run its steps in order: it loads the
 * popup property units first, because LoadDisplayContainers reads PropertyUnits to lay out custom
 * fields, then builds the containers, then calls LoadAll. LoadAll fills Data from the record
 * service or as a new date seeded from the parent line. SaveDataSpecial parses the form into a
 * fresh date object and edits the parent document held in session state. It then saves that
 * document through its data service, writes it back to session, and returns the line's quantity
 * and date count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX {
    /// <summary>
    /// Data is dynamic, so it holds either a SalesOrderLineItemDate or a PurchaseOrderLineItemDate,
    /// and member access on it is resolved at run time.
    /// </summary>
    public class OrderLineItemDateModel : GenericEditorModel<dynamic> {

        public OrderLineItemDateModel(RecordTypeEnum type)
            : base(type, false) {
        }

        public List<DisplayContainer> DisplayContainers { get; set; }
        /// <summary>
        /// Id of the parent line item, set from the loaded line in LoadAll and from the posted
        /// ParentId field in SaveDataSpecial.
        /// </summary>
        public int ParentId { get; set; }
        public RecordTypeEnum ParentType { get; set; }

        public void LoadData(int id, dynamic orderlineitem, RecordTypeEnum type) {
            LoadPropertyUnits(LayoutTypeEnum.PopupProperties);
            LoadDisplayContainers(type);
            LoadAll(id, orderlineitem, type);
        }

        public void LoadAll(int id, dynamic orderlineitem, RecordTypeEnum type) {
            var customfieldservice = new CustomFieldDataService(this.AppSession);
            dynamic service = DataServiceHelper.GetService(type, this.AppSession);
            // When no parent line is given, nothing is loaded, and Data and ParentId keep whatever
            // values they had.
            if (orderlineitem  != null) { 
                // A nonzero id means an existing date: the service record is the base, and details
                // are then patched in from the parent document kept in session.
                if (id != 0) {
                    Data = service.Load(id);
                    // The parent document is looked up in session by the line's DocNo and
                    // TranType, the same pair that SaveDataSpecial uses when saving.
                    IDoc doc = SessionHelper.GetDocFromSessionState(orderlineitem.DocNo, orderlineitem.TranType);
                    if (type == RecordTypeEnum.SalesOrderLineItemShipDate) {
                        var so = (SalesOrder)doc;
                        var soli = (RegularSalesOrderLineItem)so.LineItems.FirstOrDefault(i => i.Id == orderlineitem.Id);
                        if (soli != null) {
                            var solid = soli.Dates.FirstOrDefault(i => i.Id == id);
                            if (solid != null) {
                                // ShipTos come from the matching date in the session copy of the
                                // order and replace whatever the service load returned.
                                Data.ShipTos = solid.ShipTos;
                            }
                        }
                    }
                    else {
                        var po = (PurchaseOrder)doc;
                        var poli = (PurchaseOrderLineItem)po.LineItems.FirstOrDefault(i => i.Id == orderlineitem.Id);
                        if (poli != null) {
                            ConversionsHelper.PrepareOrderLineItemDateForDisplay(orderlineitem, Data);
                            var pod = poli.Dates.FirstOrDefault(i => i.Id == id);
                            if (pod != null) {
                                Data.Id2 = pod.Id2;
                            }
                        }
                    }
                }
                else {
                    if (type == RecordTypeEnum.SalesOrderLineItemShipDate) {
                        Data = new SalesOrderLineItemDate();
                    }
                    else {
                        Data = new PurchaseOrderLineItemDate();
                    }
                    // A new date has no stored record, so it takes its item, transaction type,
                    // document number and line number from the parent line.
                    Data.ItemRef = orderlineitem.ItemRef;
                    Data.TranType = orderlineitem.TranType;
                    Data.DocNo = orderlineitem.DocNo;
                    Data.LineNo = orderlineitem.LineNo;
                    Data.CustomFields = customfieldservice.SetupCustomFields(service.TableName, this.CustomFieldDefinitions);
                }
            }

            if (orderlineitem != null) this.ParentId = orderlineitem.Id;

        }

        /// <summary>
        /// Builds an empty properties container at order 1 and a tab set at order 2. The tab set
        /// holds a General tab with Quantity and PromiseDate side by side, and a Custom tab with
        /// one row per custom field.
        /// </summary>
        public void LoadDisplayContainers(RecordTypeEnum type) {
            this.DisplayContainers = new List<DisplayContainer>();

            var pcmaintenance = new PropertiesContainer() { DisplayOrder = 1, DisplayUnits = new List<FenneNix.DisplayUnit>() };
            this.DisplayContainers.Add(pcmaintenance);

            var tcmaintenance = new TabsContainer() { DisplayOrder = 2, Tabs = new List<ITabContainer>() };

            var tcgeneral = new PropTabContainer() { Id = this.Type + "General", DisplayOrder = 1, Caption = Resources.MiscLabels.General, RecordType = type };
            var pcgeneral = new PropertiesContainer {
                DisplayUnits = new List<DisplayUnit> {
                                  new DisplayProperty { Column = 1, Row = 1, PropertyName = "Quantity"},
                                  new DisplayProperty { Column = 2, Row = 1, PropertyName = "PromiseDate"}
                              }
            };
            tcgeneral.PropertiesContainers.Add(pcgeneral);
            tcmaintenance.Tabs.Add(tcgeneral);

            var tccustomfield = new PropTabContainer() { Id = this.Type + "CustomField", DisplayOrder = 2, Caption = Resources.MiscLabels.Custom };
            var pccustomfield = new PropertiesContainer() { DisplayUnits = new List<DisplayUnit>() };
            var row = 1;
            // Each custom-field unit gets its own row in column 1, so three custom fields land on
            // rows 1, 2 and 3.
            foreach (var item in this.PropertyUnits.Where(x => x.ParentProperty == "CustomFields")) {
                pccustomfield.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = row, PropertyName = item.Key });
                row++;
            }

            tccustomfield.PropertiesContainers.Add(pccustomfield);
            tcmaintenance.Tabs.Add(tccustomfield);

            this.DisplayContainers.Add(tcmaintenance);
        }

        /// <summary>
        /// Saving needs the record type and returns two values, so callers must use SaveDataSpecial
        /// instead.
        /// </summary>
        public override int SaveData(FormCollection formCollection) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a two-element array: element 0 is the parent line's quantity and element 1 is
        /// its number of dates after the save.
        /// </summary>
        public decimal[] SaveDataSpecial(FormCollection formCollection, RecordTypeEnum type) {
            var retVal = new decimal[2];
            var customfieldservice = new CustomFieldDataService(this.AppSession);
            // Convert.ToInt32 and Convert.ToDecimal turn a missing field into 0 and throw
            // FormatException on text that is not numeric.
            this.ParentId = Convert.ToInt32(formCollection["ParentId"]);
            var itemid = Convert.ToInt32(formCollection["ItemId"]);
            var qty = Convert.ToDecimal(formCollection["Quantity"]);

            if (type == RecordTypeEnum.SalesOrderLineItemShipDate) {
                // Runs before CustomFieldDefinitions is read by SetupCustomFields and by the form
                // parser.
                this.GetCustomFieldSchema();

                this.Data = new SalesOrderLineItemDate();
                this.Data.CustomFields = customfieldservice.SetupCustomFields("tblSalesOrderShipDate", this.CustomFieldDefinitions);

                FormParsingHelper.ParseFormsCollection(this.Data, formCollection, this.CustomFieldDefinitions);

                // DocNo and TranType on Data come from the parsed form, so the form must post them
                // for the session lookup to find the document.
                SalesOrderBase salesorder = (SalesOrderBase)SessionHelper.GetDocFromSessionState(Data.DocNo, Data.TranType);

                dynamic service = DataServiceHelper.GetService(salesorder.TranType, this.AppSession);

                var salesorderlineitem = (RegularSalesOrderLineItem)salesorder.LineItems.Where(l => l.Id == this.ParentId).FirstOrDefault();
                // The item id from the form replaces whatever the parser set, before the duplicate
                // promise-date check reads Data.
                this.Data.ItemRef = new EntityRef { Id = itemid };
                salesorder.AppSession = this.AppSession;
                var d = salesorder.IsUniquePromiseDate(Data);
                if (d == false) {
                    throw new Exception(FenneNix.Resources.ValidationErrors.DuplicatePromiseDate);
                }

                // Id 0 means a new date, which the order itself creates from the promise date and
                // quantity instead of using the parsed object.
                if (this.Data.Id == 0) {
                    this.Data = salesorder.AddSalesOrderLineItemDate(salesorderlineitem, this.Data.PromiseDate, qty);
                }
                else {
                    // An edited date keeps only the first ship-to of the old date, with its
                    // quantity set to the posted quantity.
                    var solidate = salesorderlineitem.Dates.Where(d1 => d1.Id == this.Data.Id).FirstOrDefault();
                    var soshipto = solidate.ShipTos.FirstOrDefault();
                    if (soshipto != null) {
                        soshipto.Quantity = qty;
                        this.Data.ShipTos.Add(soshipto);
                    }
                    // Removing and re-adding replaces the old date with the parsed one and moves
                    // it to the end of the Dates list.
                    salesorderlineitem.Dates.Remove(solidate);
                    salesorderlineitem.Dates.Add(this.Data);
                }

                this.Data = salesorder.SaveSalesOrderLineItemDate(this.Data, salesorderlineitem, null);

                // The service was picked from the document's own TranType, so the cast here
                // matches the document, either a sales order or a quote.
                if (this.Data.TranType == RecordTypeEnum.SalesOrder) {
                    service.Save((SalesOrder)salesorder);
                }
                else {
                    service.Save((Quote)salesorder);
                }

                // The saved document goes back into session so that later loads and saves see this
                // change.
                SessionHelper.SaveDocInSessionState(salesorder);

                // If no line matched ParentId, both returned values stay 0.
                if (salesorderlineitem != null) {
                    retVal[0] = salesorderlineitem.Quantity;
                    retVal[1] = salesorderlineitem.Dates.Count();
                }
            }
            else {

                this.GetCustomFieldSchema();
                dynamic service = DataServiceHelper.GetService(RecordTypeEnum.PurchaseOrder, this.AppSession);

                this.Data = new PurchaseOrderLineItemDate();
                this.Data.CustomFields = customfieldservice.SetupCustomFields("tblSalesOrderShipDate", this.CustomFieldDefinitions);

                FormParsingHelper.ParseFormsCollection(this.Data, formCollection, this.CustomFieldDefinitions);

                PurchaseOrder purchaseorder = (PurchaseOrder) SessionHelper.GetDocFromSessionState(this.Data.DocNo, this.Data.TranType);

                var purchaseorderlineitem = (PurchaseOrderLineItem)purchaseorder.LineItems.Where(l=>l.Id == this.ParentId).FirstOrDefault();
                this.Data.ItemRef = new EntityRef { Id = itemid };
                purchaseorder.AppSession = this.AppSession;
                var d = purchaseorder.IsUniquePromiseDate(Data);
                if (d == false) {
                    throw new Exception(FenneNix.Resources.ValidationErrors.DuplicatePromiseDate);
                }

                // Unlike the sales branch, a new purchase date is the parsed object itself, added
                // straight to the line's Dates.
                if (this.Data.Id == 0) {
                    purchaseorderlineitem.Dates.Add(Data);
                }
                else {
                    var podate = purchaseorderlineitem.Dates.Where(d1 => d1.Id == this.Data.Id).FirstOrDefault();
                    purchaseorderlineitem.Dates.Remove(podate);
                    purchaseorderlineitem.Dates.Add(this.Data);
                }
                this.Data = purchaseorder.SavePurchaseOrderLineItemDate(this.Data, purchaseorderlineitem, null);
                service.Save(purchaseorder);
                SessionHelper.SaveDocInSessionState(purchaseorder);
                // These values are read with no null check on the line, unlike the sales branch.
                retVal[0] = purchaseorderlineitem.Quantity;
                retVal[1] = purchaseorderlineitem.Dates.Count();
            }
            return retVal;
        }

    }
}
