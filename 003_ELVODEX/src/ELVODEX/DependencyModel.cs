/*
 * Builds the data for a page that creates purchase orders or work orders linked to a source
 * document, and saves the rows the user edits. A Prepare method records which kind of record is
 * being created and wraps the source document number and type as the only dependency. It then asks
 * DependencyService for candidate linked rows and loads the dropdown lists for that kind. The Save
 * methods pass edited rows to DependencyService. They return the source sales order number when
 * all rows target that one order; when rows target several documents or none, they store the
 * created document numbers in the HTTP session instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FenneNix;
using Newtonsoft.Json;
using System.Web.Mvc;

namespace ELVODEX
{
    public class DependencyModel : AppPageModel
    {
        public List<FenneNix.LinkedPO> LinkedPOs { get; set; }
        public List<FenneNix.LinkedWO> LinkedWOs { get; set; }

        public DependencyModel()
        {
            // Created here because LoadLookupLists uses Dictionary.Add, which throws on a repeated
            // key, so lookups can be loaded only once per instance.
            LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
            
            // Each message's Title names the empty-selection case it reports, one for linked POs
            // and one for linked WOs.
            this.Messages.Add(new Notification
            {
                Title = "CreateLinkedPO_NoItemsSelected",
                Message = Resources.UIMsgs.CreateLinkedPO_NoItemsSelected
            });

            this.Messages.Add(new Notification()
            {
                Title = "CreateLinkedWO_NoItemsSelected",
                Message = Resources.UIMsgs.CreateLinkedWO_NoItemsSelected
            });
        }

        public void LoadLookupLists()
        {
            var fieldsToFind = new List<FilterField>();
            // One filter, IsActive equal to the string "1", is reused for every lookup below.
            fieldsToFind.Add(new FilterField {
                FilterValueArray = "1",
                PropertyName = "IsActive",
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncString
            });

            // Item Group Lookup
            dynamic serviceObject = new ItemGroupService(this.AppSession);
            // The service is typed dynamic, so List is bound at run time and the cast assumes it
            // returns a List of that entity.
            var recordList = (List<ItemGroup>)serviceObject.List(fieldsToFind);
            // The projection is deferred, so it runs when the list is read; each entry shows Name
            // and carries Id as text.
            var itemGroups = recordList.OrderBy(a => a.Name).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("ItemGroupRef", itemGroups);

            // Vendors and locations are loaded only for purchase orders; work orders get just the
            // item groups.
            if (this.RecordTypeToCreate == RecordTypeEnum.PurchaseOrder)
            {
                //Vendors Lookup
                serviceObject = new VendorService(this.AppSession);
                var vendorList = (List<Vendor>)serviceObject.List(fieldsToFind);
                var vendors = vendorList.OrderBy(a => a.Name).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

                LookupLists.Add("VendorRef", vendors);

                //Locations Lookup
                serviceObject = new LocationService(this.AppSession);
                var locationList = (List<Location>)serviceObject.List(fieldsToFind);
                var locations = locationList.OrderBy(a => a.Name).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

                LookupLists.Add("LocationRef", locations);
            }
        }

        /// <summary>
        /// Left out of JSON serialization of the model.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }
        public List<LinkedDocInfo> Dependencies { get; set; }

        /// <summary>
        /// Prepare the linked POs for the given document.
        /// </summary>
        /// <param name="docNo"></param>
        /// <param name="tranType"></param>
        public void PrepareLinkedPOs(int docNo, RecordTypeEnum tranType)
        {
            // Set first because LoadLookupLists, called last, reads it to pick which lookups to
            // load.
            RecordTypeToCreate = RecordTypeEnum.PurchaseOrder;

            // Replaces any earlier dependencies with a list holding one entry.
            Dependencies = new List<LinkedDocInfo>();

            var linkedDocInfo = new LinkedDocInfo() { TranType = tranType, DocNo = docNo };
            Dependencies.Add(linkedDocInfo);

            var service = new DependencyService(this.AppSession);

            LinkedPOs = service.PrepareLinkedPOs(linkedDocInfo);

            LoadLookupLists();
        }

        public void PrepareLinkedWOs(int docNo, RecordTypeEnum tranType)
        {
            RecordTypeToCreate = RecordTypeEnum.WorkOrder;

            Dependencies = new List<LinkedDocInfo>();

            var linkedDocInfo = new LinkedDocInfo() { TranType = tranType, DocNo = docNo };
            Dependencies.Add(linkedDocInfo);

            var service = new DependencyService(this.AppSession);

            LinkedWOs = service.PrepareLinkedWOs(linkedDocInfo);

            LoadLookupLists();
        }

        /// <summary>
        /// Go to create/update the linked POs
        /// </summary>
        /// <param name="editList"></param>
        /// <returns>Source docNo when there is a single source doc</returns>
        public int SaveLinkedPOs(List<LinkedPO> editList)
        {
            var dependencyService = new DependencyService(this.AppSession);
            var list = dependencyService.CreateLinkedPOs(editList);

            //How many source docs did we get
            int createdDocNo = 0;
            // Groups rows by target document. For example, three rows all targeting sales order
            // 100 form one group, so 100 is returned. Rows targeting orders 100 and 101 form two
            // groups, and created PO numbers such as 5 and 6 are stored as "5,6".
            var src = editList
                     .GroupBy(e => new { DocNo = e.TargetInfo.DocNo, TranType = e.TargetInfo.TranType })
                     .Select(g => new { g.Key.DocNo, g.Key.TranType, Count = g.Count() });

            // With one source that is not a sales order, 0 is returned and the session is left
            // unchanged.
            if (src.Count() == 1)
            {
                if (src.FirstOrDefault().TranType == RecordTypeEnum.SalesOrder)
                    createdDocNo = src.FirstOrDefault().DocNo;
            }
            else if (list.Count > 0)
                HttpContext.Current.Session["LinkedPO"] = String.Join(",", list.Select(p => p.DocNo));
            else
                HttpContext.Current.Session["LinkedPO"] = "0";

            return createdDocNo;
        }

        /// <summary>
        /// Go to create/update the linked WOs
        /// </summary>
        /// <param name="editList"></param>
        /// <returns>Source docNo when there is a single source doc</returns>
        public int SaveLinkedWOs(List<LinkedWO> editList)
        {
            var dependencyService = new DependencyService(this.AppSession);
            var list = dependencyService.CreateLinkedWOs(editList);

            //How many source docs did we get
            int createdDocNo = 0;
            // Same grouping as for POs, but the session key is LinkedWO.
            var src = editList
                     .GroupBy(e => new { DocNo = e.TargetInfo.DocNo, TranType = e.TargetInfo.TranType })
                     .Select(g => new { g.Key.DocNo, g.Key.TranType, Count = g.Count() });

            if (src.Count() == 1)
            {
                if (src.FirstOrDefault().TranType == RecordTypeEnum.SalesOrder)
                    createdDocNo = src.FirstOrDefault().DocNo;
            }
            else if (list.Count > 0)
                HttpContext.Current.Session["LinkedWO"] = String.Join(",", list.Select(p => p.DocNo));
            else
                HttpContext.Current.Session["LinkedWO"] = "0";

            return createdDocNo;
        }   

        /// <summary>
        /// Set by PrepareLinkedPOs or PrepareLinkedWOs before LoadLookupLists reads it.
        /// </summary>
        public RecordTypeEnum RecordTypeToCreate { get; set; }
    }
}
