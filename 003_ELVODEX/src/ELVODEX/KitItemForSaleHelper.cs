/*
 * Loads and saves a kit or configured-BOM line item on a sales document kept in session state,
 * working through an IKitItemForSaleModel. Load fetches the document only when the transaction
 * type counts as a transaction. It then builds fresh kit data for a new line, or reads that data
 * from the existing line. Data with no selectable options is rejected, and the rest gets image
 * paths and custom-field layout data. Save reloads the document from session, adds or updates the
 * line, then recalculates and persists sales orders and quotes through the data service. It writes
 * the document back to session at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FenneNix;
using ELVODEX.Resources;

namespace ELVODEX
{
    internal class KitItemForSaleHelper
    {
        private IKitItemForSaleModel _model;
        private SessionInfo _session;

        /// <summary>
        /// Both arguments are stored as given, and every later call reads and writes through them.
        /// The model must already carry DocNo, TranType, LineId and, for new lines, ItemId.
        /// </summary>
        public KitItemForSaleHelper(IKitItemForSaleModel model, SessionInfo session)
        {
            _model = model;
            _session = session;
        }

        public void Load()
        {
            List<TranType> tranTypes = UIHelper.GetTranTypes(_session);
            dynamic doc = null;

            // First throws if no tran type matches the model's TranType. For non-transaction types
            // doc stays null and is passed to the kit constructors as null.
            if (tranTypes.Where(t => t.TxnTypeID == (int)_model.TranType).First().IsTxn)
            {
                doc = SessionHelper.GetDocFromSessionState(_model.DocNo, _model.TranType);
            }

            // LineId 0 means a line not yet on the document, so the item is loaded by ItemId. Any
            // other value is looked up among the document's line items.
            if (_model.LineId == 0)
            {
                ItemTypeEnum type = new ItemService(_session).GetItemType(_model.ItemId);
                _model.ItemType = type;

                // Any item type other than Kit is treated as a configured BOM.
                if (type == ItemTypeEnum.Kit)
                {
                    KitItemForSale kit = new KitItemForSale(_session, doc);
                    kit.Load(_model.ItemId);
                    _model.Data = kit;
                }
                else
                {
                    ConfigBOMForSale bom = new ConfigBOMForSale(_session, doc);
                    bom.Load(_model.ItemId);
                    _model.Data = bom;
                }
            }
            else
            {
                // This branch needs doc to be non-null and to hold a line whose Id equals LineId,
                // or the cast or First fails.
                var item = ((SalesOrderBase)doc).LineItems.Where(i => i.Id == _model.LineId).First();

                //have to set these here, the original doc is being loaded not the updated one
                doc.AppSession = _session;

                if (item is KitSalesOrderLineItem)
                {
                    var s = doc.GetKitItemForSale((KitSalesOrderLineItem)item);
                    _model.ItemType = s.Type;
                    _model.Data = s;
                }
                else
                {
                    var s = doc.GetConfigBOMForSale((ConfigBOMSalesOrderLineItem)item);
                    _model.ItemType = s.Type;
                    _model.Data = s;
                }
            }

            // Data whose components all lack selections, for example two components with zero
            // selections each, is rejected the same way as data with no components at all.
            if (_model.Data.Components.Count == 0
                || _model.Data.Components.SelectMany(c => c.Selections, (c, s) => s).Count() == 0)
            {
                throw new Exception(UIMsgs.KitNotReady);
            }

            // SetValues relies on the check above: at least one component has a selection, so its
            // First call finds one.
            SetValues(_model.Data);
            CustomFieldDataService service = new CustomFieldDataService(_session);
            // The custom-field schema is limited to the sales order item table and then feeds the
            // property units for the add-item layout.
            _model.CustomFieldDefinitions
                = service.LoadCustomFieldSchema(true, new string[] { "tblSalesOrderItem" });
            _model.PropertyUnits
                = SessionHelper.GetPropertyUnits(RecordTypeEnum.LayoutItem
                                               , LayoutTypeEnum.BlockLayoutAddItemConfig
                                               , _model.CustomFieldDefinitions);
        }

        public void Save()
        {
            dynamic doc = null;
            doc = SessionHelper.GetDocFromSessionState(_model.DocNo, _model.TranType);

            // Other transaction types skip the line change, but the document is still written back
            // to session below.
            if (_model.TranType == RecordTypeEnum.SalesOrder
                || _model.TranType == RecordTypeEnum.Quote)
            {
                doc.AppSession = _session;

                dynamic kit;

                if (_model.LineId == 0) //new
                {
                    if (_model.Data.Type == ItemTypeEnum.Kit)
                    {
                        kit = doc.AddKitSalesOrderLineItem(_model.Data);
                        doc.SaveKitSalesOrderLineItem(kit);
                    }
                    else
                    {
                        kit = doc.AddConfigBOMSalesOrderLineItem((ConfigBOMForSale)_model.Data);
                        doc.SaveConfigBOMSalesOrderLineItem(kit);
                    }
                }
                else //existing line item
                {
                    // These are the layout-item properties the role may not edit. A null list is
                    // passed on as null rather than as an empty array.
                    List<string> properties = SessionHelper.GetRoleRecordTypeExcludedProperties(_session.RoleId,
                                                          RecordTypeEnum.LayoutItem,
                                                          RoleRightsEnum.Edit);

                    if (_model.Data.Type == ItemTypeEnum.Kit)
                    {
                        doc.UpdateKitSalesOrderLineItem(_model.Data,
                                                        properties == null
                                                            ? null
                                                            : properties.ToArray());
                    }
                    else
                    {
                        doc.UpdateConfigBOMSalesOrderLineItem((ConfigBOMForSale)_model.Data,
                                                              properties == null
                                                                 ? null
                                                                 : properties.ToArray());
                    }
                }

                // Totals are recalculated after the line change and before the document is
                // persisted.
                doc.Calculate();

                // The service is chosen from the document's own TranType, and the cast selects the
                // matching Save overload.
                dynamic service
                    = FenneNix.DataServiceHelper.GetService(doc.TranType, _session);
                if (doc.TranType == RecordTypeEnum.SalesOrder)
                {
                    service.Save((SalesOrder)doc);
                }
                else
                {
                    service.Save((Quote)doc);
                }

                // The session is detached again before the document goes back into session state.
                doc.AppSession = null;
            }

            SessionHelper.SaveDocInSessionState(doc);
        }

        private void SetValues(KitItemForSale kit)
        {
            // The kit opens on the first component that has any selection, skipping components
            // with none.
            kit.ActiveKitComponentId = kit.Components.Where(c => c.Selections.Count > 0).First().Id;
            SetImagePaths(kit);
        }

        /// <summary>
        /// Turns the kit's default image, and every selection's default image, into an absolute
        /// virtual path.
        /// </summary>
        private void SetImagePaths(KitItemForSale kit)
        {
            kit.DefaultImage.PhysicalPath
                = VirtualPathUtility.ToAbsolute(SessionHelper.GetImagePath(kit.DefaultImage));

            foreach (KitComponent comp in kit.Components)
            {
                foreach (KitSelection sel in comp.Selections)
                {
                    sel.DefaultImage.PhysicalPath
                        = VirtualPathUtility.ToAbsolute(SessionHelper.GetImagePath(sel.DefaultImage));
                }
            }
        }
    }
}
