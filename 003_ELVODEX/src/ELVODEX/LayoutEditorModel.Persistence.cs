/*
 * Builds the default screen layout for a record type, marks which tabs of a layout are required,
 * and turns saved layout JSON into an NCListJson and back. GetDisplayContainerVA_CA replaces
 * DisplayContainers with a header row of properties followed by a tabs container holding Address,
 * Other and Custom tabs. CheckIfTabMustBeRequired only changes tabs when the editor's record type
 * yields an IDoc or FillLineItem instance. DeserializeLayout stamps the stored record's Id onto
 * the parsed layout, so SaveLayoutInDB later updates that same record instead of creating a new
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
namespace ELVODEX
{
    public partial class LayoutEditorModel : GenericEditorModel<SavedLayout>
    {
        /// <summary>
        /// Discards any existing DisplayContainers and rebuilds them. The header container
        /// (DisplayOrder 1) holds Name, IsPrimary and IsActive side by side in row 1, columns 1 to
        /// 3. The tabs container (DisplayOrder 2) follows it. Tab Ids join the enum name and a
        /// suffix, so for Customer they are "CustomerAddress", "CustomerOther" and
        /// "CustomerCustom".
        /// </summary>
        private void GetDisplayContainerVA_CA(RecordTypeEnum type,List<PropertyUnit> propertyUnits)
        {

            DisplayContainers = new List<DisplayContainer>();
            PropertiesContainer infoPropertiesContainer = new PropertiesContainer
            {
                DisplayOrder = 1,

                DisplayUnits = new List<DisplayUnit>
                {
                    new DisplayProperty{ Column=1,Row=1,PropertyName="Name"},
                    new DisplayProperty{ Column=2,Row=1,PropertyName="IsPrimary"},
                    new DisplayProperty{ Column=3,Row=1,PropertyName="IsActive"},
                }
            };
            DisplayContainers.Add(infoPropertiesContainer);
            TabsContainer tabsContainer = new TabsContainer { DisplayOrder = 2 };

            tabsContainer.Tabs = new List<ITabContainer>();
            PropTabContainer tab = new PropTabContainer();
            tab.PropertiesContainers = new List<PropertiesContainer>();
            #region Address

            tab = new PropTabContainer()
            {
                Id = type + "Address",
                DisplayOrder = 1,
                Caption = "Address",
                CaptionResourceName = "Resources.MiscLabels"
            };
            // City, State and Zip show their labels inline, while the address lines and Country
            // show only the value.
            PropertiesContainer addressPropContainer = new PropertiesContainer
            {
                DisplayUnits = new List<DisplayUnit>
                {
                    new DisplayProperty{ Column=1,Row=1,PropertyName="Addr1"},
                    new DisplayProperty{ Column=1,Row=2,PropertyName="Addr2"},
                    new DisplayProperty{ Column=1,Row=3,PropertyName="Addr3"},
                    new DisplayProperty{ Column=1,Row=4,PropertyName="Addr4"},
                    new DisplayProperty{ Column=1,Row=6,PropertyName="City",ShowLabel=true,IsInline=true},
                    new DisplayProperty{ Column=1,Row=7,PropertyName="State",ShowLabel=true,IsInline=true},
                    new DisplayProperty{ Column=1,Row=8,PropertyName="Zip",ShowLabel=true,IsInline=true},
                    new DisplayProperty{ Column=1,Row=9,PropertyName="Country"},
                }
            };
            tab.PropertiesContainers.Add(addressPropContainer);
            tabsContainer.Tabs.Add(tab);
            #endregion Address
            #region Other

            // This tab takes its caption from the compiled resource directly. The Address and
            // Custom tabs instead give a caption key plus CaptionResourceName.
            tab = new PropTabContainer()
            {
                Id = type + "Other",
                DisplayOrder = 2,
                Caption =Resources.MiscLabels.Other
            };

            PropertiesContainer otherInfoContainer = new PropertiesContainer
            {
                DisplayUnits = new List<DisplayUnit>
                {
                    new DisplayProperty{ Column=1,Row=1,PropertyName="Contact"},
                    new DisplayProperty{ Column=1,Row=2,PropertyName="AltContact"},
                    new DisplayProperty{ Column=1,Row=3,PropertyName="Phone"},
                    new DisplayProperty{ Column=1,Row=4,PropertyName="AltPhone"},
                    new DisplayProperty{ Column=1,Row=5,PropertyName="Fax"},
                    new DisplayProperty{ Column=1,Row=6,PropertyName="Email"}
                }
            };
            // Customers get four extra fields in rows 7 to 10, which continue straight after Email
            // in row 6. Any other type stops at Email.
            if(type == RecordTypeEnum.Customer)
            {
                otherInfoContainer.DisplayUnits.AddRange(
                    new List<DisplayUnit>
                {
                    new DisplayProperty{ Column=1,Row=7,PropertyName="Website"},
                    new DisplayProperty{ Column=1,Row=8,PropertyName="SalesTaxCodeRef"},
                    new DisplayProperty{ Column=1,Row=9,PropertyName="ItemSalesTaxRef"},
                    new DisplayProperty{ Column=1,Row=10,PropertyName="LocationRef"}
                });
            }
            tab.PropertiesContainers.Add(otherInfoContainer);
            tabsContainer.Tabs.Add(tab);
            #endregion Other
            #region Custom

            tab = new PropTabContainer()
            {
                Id = type + "Custom",
                DisplayOrder = 3,
                Caption = "Custom",
                CaptionResourceName = "Resources.MiscLabels"
            };
            PropertiesContainer customPropContainer = new PropertiesContainer
            {
                DisplayUnits = new List<DisplayUnit>()
            };


            // Rows follow the order of the matching property units and start at 1, so three custom
            // fields land in rows 1, 2 and 3. With no custom fields the Custom tab is still added,
            // with an empty list.
            int i=1;
            foreach (var p in propertyUnits.Where(x=>x.ParentProperty=="CustomFields"))
            {
                customPropContainer.DisplayUnits.Add(new DisplayProperty
                {
                    Column = 1,
                    Row = i,
                    PropertyName = p.Key
                });
                i++;
            }
            tab.PropertiesContainers.Add(customPropContainer);
            tabsContainer.Tabs.Add(tab);
            #endregion Custom
            DisplayContainers.Add(tabsContainer);
        }
        /// <summary>
        /// Sets IsTabRequired on every PropTabContainer inside every TabsContainer of the editor. A
        /// tab keeps its current flag when the record type is not an IDoc or FillLineItem. It also
        /// keeps its flag when its RecordType is Undefined and its CombinedTabTypes is None.
        /// </summary>
        public void CheckIfTabMustBeRequired(LayoutEditor editor)
        {
            foreach (TabsContainer tabContainer in editor.DisplayContainers.OfType<TabsContainer>())
            {
                foreach (PropTabContainer propTabConatiner in tabContainer.Tabs.OfType<PropTabContainer>())
                {


                    // Activator.CreateInstance(Type) throws when the resolved type has no public
                    // parameterless constructor. The instance depends only on editor.RecordType,
                    // so every tab gets the same result.
                    dynamic d = Activator.CreateInstance(DataServiceHelper.GetType(editor.RecordType));
                    if (d is IDoc || d is FillLineItem)
                    {
                        // A specific RecordType wins over CombinedTabTypes. Only when RecordType
                        // is Undefined is the combined tab type consulted.
                        if (propTabConatiner.RecordType != RecordTypeEnum.Undefined)
                        {
                            switch (propTabConatiner.RecordType)
                            {
                                //all line item tabs
                                case RecordTypeEnum.InvoiceLine:
                                case RecordTypeEnum.BillLine:
                                case RecordTypeEnum.CreditMemoLine:
                                case RecordTypeEnum.EstimateLine:
                                case RecordTypeEnum.SalesOrderLineItem:
                                case RecordTypeEnum.ReceiptLine:
                                case RecordTypeEnum.PurchaseOrderLineItem:
                                case RecordTypeEnum.VendorCreditLine:
                                case RecordTypeEnum.CheckLine:
                                case RecordTypeEnum.DepositLine:
                                case RecordTypeEnum.JournalEntryLine:
                                case RecordTypeEnum.ItemReceiptLine:
                                case RecordTypeEnum.CreditCardChargeLine:
                                case RecordTypeEnum.CreditCardCreditLine:
                                case RecordTypeEnum.InventoryAdjustmentLine:
                                case RecordTypeEnum.TransferInventoryLine:
                                    // Any tab whose record type is one of the listed line types is
                                    // required, for example an InvoiceLine tab on an invoice.
                                    // Every other specific type clears the flag.
                                    propTabConatiner.IsTabRequired = true;
                                    break;
                                default:
                                    propTabConatiner.IsTabRequired = false;
                                    break;
                            }
                        }
                        else if (propTabConatiner.CombinedTabTypes != ListLayourEditorEnums.None)
                        {
                            switch (propTabConatiner.CombinedTabTypes)
                            {
                                //all line item tabs
                                case ListLayourEditorEnums.LineItems:
                                    // For combined tabs, only LineItems is required. Every other
                                    // non-None value sets the flag to false.
                                    propTabConatiner.IsTabRequired = true;
                                    break;
                                default:
                                    propTabConatiner.IsTabRequired = false;
                                    break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Data.LayoutJson must parse to an NCListJson. The stored record's Id is copied onto the
        /// result, which sends a later SaveLayoutInDB down the load-and-overwrite branch.
        /// </summary>
        private NCListJson DeserializeLayout()
        {
            NCListJson nCListJson = JsonHelper.ToObject<NCListJson>(Data.LayoutJson);
            nCListJson.SavedLayoutId = Data.Id;
            return nCListJson;
        }

        /// <summary>
        /// This changes the caller's object: it clears PropertyUnits, resets SaveLayout, drops
        /// filter fields, and then writes the saved Id back into it.
        /// </summary>
        public void SaveLayoutInDB(NCListJson nclistInfo)
        {
            SavedLayoutService _savedLayoutService = new SavedLayoutService(AppSession);

            SavedLayout savedLayout = null;
            // A nonzero id loads the existing record and keeps its name, owner and types. Zero
            // builds a new record named after the record type and owned by AppSession.AOId.
            if (nclistInfo.SavedLayoutId != 0)
            {
                savedLayout = _savedLayoutService.Load(nclistInfo.SavedLayoutId);
            }
            else
            {
                savedLayout = new SavedLayout
                {
                    RecordType = nclistInfo.Type,
                    LayoutType = nclistInfo.LayoutType,
                    Name = nclistInfo.Type.ToString(),
                    UserRef = new EntityRef
                    {
                        Id = AppSession.AOId
                    },
                    ParentType = nclistInfo.ParentType

                };
            }
            nclistInfo.PropertyUnits = null; // not required to save property columns in db, these columns contains all the columns
            nclistInfo.SaveLayout = false; //this flag tells if layout is already saved
            if (nclistInfo.LayoutType == LayoutTypeEnum.TaskCalendar)
            {
                // Task calendar layouts keep no filter fields at all, even ones marked as saved.
                nclistInfo.Filters.Fields.Clear();
            }
            // Only filter fields flagged IsSaved survive into the stored JSON. For example, with
            // three fields of which one is saved, one is written.
            nclistInfo.Filters.Fields.RemoveAll(f => !f.IsSaved);
            // Serialization happens after the stripping above, so the stored JSON never contains
            // the full column list or the unsaved filters.
            savedLayout.LayoutJson = JsonHelper.ToJSON(nclistInfo);
            _savedLayoutService.Save(savedLayout);
            // The record's Id is read after Save and copied back. If it is nonzero, a second call
            // with the same object loads and overwrites that record instead of creating another.
            nclistInfo.SavedLayoutId = savedLayout.Id;
        }

        /// <summary>
        /// Passes the id, record type and layout type straight to SavedLayoutService.Delete and
        /// returns its integer result unchanged.
        /// </summary>
        public int DeleteLayoutfromDB(int id,int recordType,int layoutType)
        {
            return new SavedLayoutService(AppSession).Delete(id, recordType, layoutType);
        }
    }
}
