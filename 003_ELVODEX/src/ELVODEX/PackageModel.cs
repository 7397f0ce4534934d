/*
 * Builds the edit-form model for a package record. LoadAll loads property units first, then lays
 * out the display containers, then loads the record and the lookup lists. The layout has a header
 * with the package number, a General tab and a Custom Fields tab. LoadData also loads the parent
 * shipping document through ParentId to work out which items are still unpackaged, and serializes
 * the active package types into Properties as JSON. SaveAll reads the package items and the
 * deleted items from JSON form fields, saves them with the package, and then updates the shipping
 * document kept in session with the package count and tracking number.
 */
namespace ELVODEX {
    #region Using Directives
    using System.Collections.Generic;
    using Resources;
    using FenneNix;
    using System.Linq;
    using System.Web.Mvc;
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    

    #endregion Using Directives

    public class PackageModel: GenericEditorModel<Package>, IEditModelExtention {

        /// <summary>
        /// The base receives the Package record type and true. DeletedItems and the two HTML
        /// strings start out empty rather than null, while DisplayContainers and UnpackagedItems
        /// stay null until they are loaded.
        /// </summary>
        public PackageModel() : base(RecordTypeEnum.Package, true) {
            DeletedItems = new List<PackageItem>();
            PackagedHTML = String.Empty;
            UnpackagedHTML = String.Empty;
        }

        #region Public Methods
        public List<DisplayContainer> DisplayContainers { get; set; }

        public RecordTypeEnum ParentType { get; set; }

        public void LoadDisplayContainers() {
            DisplayContainers = new List<DisplayContainer>();
            PropertiesContainer container;

            container = new PropertiesContainer {
                DisplayOrder = 1,
                DisplayUnits = new List<DisplayUnit>() {
                    new DisplayProperty { Column = 1, Row = 1, PropertyName = "PackageNo",Link = new LinkInfo { } }
                }
            };
            DisplayContainers.Add(container);

            //Add Tabs
            var tabs = new TabsContainer { DisplayOrder = 2, Tabs = new List<ITabContainer>() };

            //Add General tab
            var general_tab = new PropTabContainer {
                Id = Type + "General",
                DisplayOrder = 1,
                Caption = MiscLabels.General,
                RecordType = RecordTypeEnum.Package
            };

            //Package type ref
            container = new PropertiesContainer {
                DisplayUnits = new List<DisplayUnit> {
                    new DisplayProperty { Column = 1, Row = 1, PropertyName = "PackageTypeRef" },
                }
            };

            general_tab.PropertiesContainers.Add(container);

            // Weight
            container = new PropertiesContainer {
                DisplayUnits = new List<DisplayUnit>() {
                    new DisplayProperty { Column = 1, Row = 1, PropertyName = "Weight" },
                    new DisplayProperty { Column = 2, Row = 1, PropertyName = "Length" },
                    new DisplayProperty { Column = 3, Row = 1, PropertyName = "Width" },
                    new DisplayProperty { Column = 4, Row = 1, PropertyName = "Height" },
                }
            };

            general_tab.PropertiesContainers.Add(container);
           

            // Package Code
            container = new PropertiesContainer {
                DisplayUnits = new List<DisplayUnit>() {
                    new DisplayProperty { Column = 1, Row = 1, PropertyName = "PackageCode" },
                    new DisplayProperty { Column = 2, Row = 1, PropertyName = "TrackingNo" },
                }
            };
            general_tab.PropertiesContainers.Add(container);

            tabs.Tabs.Add(general_tab);
			
			//Add Custom Fields tab
            var customfield_tab = new PropTabContainer { PropertiesContainers = new List<PropertiesContainer>() };

            customfield_tab = new PropTabContainer {
                Id = Type + "CustomField",
                DisplayOrder = 2,
                Caption = MiscLabels.Custom,
            };
																	
            container = new PropertiesContainer() { DisplayUnits = new List<DisplayUnit>() };
			int index = 1;
			// Each property unit whose ParentProperty is "CustomFields" gets its own row in column
			// 1, in PropertyUnits order. For example, three custom fields land on rows 1, 2 and 3.
			// With no custom fields, the tab still gets one empty container.
			foreach (var prop in PropertyUnits.Where(x => x.ParentProperty == "CustomFields")) {						
				container.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = index, PropertyName = prop.Key });
				index++;
			}
            customfield_tab.PropertiesContainers.Add(container);

            tabs.Tabs.Add(customfield_tab);

            DisplayContainers.Add(tabs);
        }
 
        /// <summary>
        /// Order matters here: LoadDisplayContainers reads PropertyUnits, so it must run after
        /// LoadPropertyUnits.
        /// </summary>
        public void LoadAll(int id) {
            LoadPropertyUnits(LayoutTypeEnum.SingleForm);
            LoadDisplayContainers();
            LoadData(id);
            LoadLookupLists();
        }

        public int ParentId { get; set; }

        /// <summary>
        /// Only active package types (IsActive equal to "1" as a yes/no field) fill the
        /// PackageTypeRef dropdown. Each entry's value is the type id as text and its label is the
        /// type name.
        /// </summary>
        public override void LoadLookupLists() {
            //PackageType list
            var filter = new List<FilterField> {
                new FilterField {
                    FilterValueArray = "1",
                    PropertyName = "IsActive",
                    Operator = FilterOpEnum.ncEqualTo,
                    FieldType = DataTypeEnum.ncYesNo
                }
            };
            IEnumerable<SelectListItem> list = new PackageTypeService(AppSession).List(filter, null, "").Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            
            LookupLists.Add("PackageTypeRef", list);
        }

        /// <summary>
        /// Every save starts from a new Package whose custom fields are set up from the loaded
        /// definitions for the package table before the form is parsed into it. The method returns
        /// the Id held by the object the service returns.
        /// </summary>
        public override int SaveData(FormCollection formCollection) {
            GetCustomFieldSchema();                                                         // Ensure the CustomFieldDefinitions have been loaded
            Data = new Package();
            PackageService pkgService = new PackageService(AppSession);
            CustomFieldDataService cfService = new CustomFieldDataService(AppSession);
            Data.CustomFields = cfService.SetupCustomFields(pkgService.TableName, CustomFieldDefinitions, false);

            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);            
            Data = pkgService.Save(Data);
            return Data.Id;
        }

        public override void LoadData(int id) {
            PackageService service = new PackageService(AppSession);
            var comod = new PackageTypeService(AppSession);
            var cfService = new CustomFieldDataService(AppSession);
            var filter = new List<FilterField>();




            filter.Clear();
            filter.Add(new FilterField {
                FilterValueArray = "1",
                PropertyName = "IsActive",
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncYesNo
            });

            // An id of 0 means a new package with freshly set-up custom fields. Any other id is
            // loaded from the service.
            if (id == 0) {
                Data = new Package();
                Data.CustomFields = cfService.SetupCustomFields(service.TableName, CustomFieldDefinitions, false);
            }
            else {
                Data = service.Load(id);
            }


            var docservice = new ShipDocService(AppSession);
            // ParentId must be set before LoadData runs, since it selects the shipping document.
            // The unpackaged items are then worked out from that document and the current package
            // id.
            var shipdoc = docservice.LoadAll(ParentId, true);

            UnpackagedItems = service.GetUnpackagedItems(shipdoc, id); 
            var comodList = comod.List(filter, null, "");
            // The same active-package-type filter built above is used here, and the list is stored
            // as a JSON string instead of select items.
            Properties = JsonHelper.ToJSON(comodList);
            
        }
        public int SaveAll(FormCollection formCollection) {
            GetCustomFieldSchema();                                                         // Ensure the CustomFieldDefinitions have been loaded
            Data = new Package();
            PackageService pkgService = new PackageService(AppSession);
            CustomFieldDataService cfService = new CustomFieldDataService(AppSession);
            Data.CustomFields = cfService.SetupCustomFields(pkgService.TableName, CustomFieldDefinitions, false);
            
            
            // Both form fields carry JSON arrays of PackageItem: "Deleted" holds the items removed
            // on the client, and "Details" holds the current package contents.
            List<PackageItem> deletedPckItems = JsonHelper.ToObject<List<PackageItem>>(formCollection["Deleted"]);
            List<PackageItem> pckItems = JsonHelper.ToObject<List<PackageItem>>(formCollection["Details"]);

            // These fields are removed so that the generic form parser below only sees the
            // package's own fields and custom fields.
            formCollection.Remove("Deleted");
            formCollection.Remove("Details");
  
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);
            // The item list is normalized before it is attached as Data.Details.
            FixDetailsList(pckItems);
            Data.Details = pckItems;
            PackageService pakService = new PackageService(AppSession);
            int totalPackages = 0;
            string trackingNo = string.Empty;
            // The service fills totalPackages and trackingNo through ref. The deleted items are
            // passed only when there is at least one; otherwise null is passed.
            pakService.SaveAll(Data, ref totalPackages, ref trackingNo, deletedPckItems.Count > 0 ? deletedPckItems : null);
            // The shipping document cached in session under Data.DocNo takes the new package
            // total. Its tracking number is overwritten only when the service returned a non-empty
            // one, and the document is then written back to session.
            ShipDoc doc = (ShipDoc)SessionHelper.GetDocFromSessionState(Data.DocNo, RecordTypeEnum.ShipDoc);
            doc.TotalPackages = totalPackages;
            if(!string.IsNullOrEmpty(trackingNo))
                doc.TrackingNo = trackingNo;

            SessionHelper.SaveDocInSessionState(doc);

            return Data.Id;
        }

        
        public List<PackageItem> UnpackagedItems { get; set; }
        public List<PackageItem> DeletedItems { get; set; }

        /// <summary>
        /// Delegates directly to PackageService with the given document number and transaction
        /// type.
        /// </summary>
        public object GetSeqNo(int docno, int trantype) {
            return new PackageService(AppSession).GetSeqNo(docno, trantype);
        }

        public string PackagedHTML { get; set; }
        public string UnpackagedHTML { get; set; }

        public string Properties { get; set; }

        #endregion Public Methods
        /// <summary>
        /// Items the client flagged IsNew get their Id reset to 0 whatever value they carried,
        /// while existing items keep their Id. Every item's IsNew flag is then cleared.
        /// </summary>
        private void FixDetailsList(List<PackageItem> details) {
            foreach (var pkgItem in details) {
                pkgItem.Id = pkgItem.IsNew ? 0 : pkgItem.Id;
                pkgItem.IsNew = false;
            }
        }  
        
        /// <summary>
        /// Returns the value produced by GenerateUCC128 on a new PackageService bound to the
        /// current session.
        /// </summary>
        public string GetUCC()
        {
            return new PackageService(AppSession).GenerateUCC128();
        }
    }

}
