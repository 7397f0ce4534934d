/*
 * Edit-screen model for a contact that can belong to a customer. LoadAll checks the user's role,
 * builds the customer's address list and the active sales rep list, loads the layout, and then
 * loads the contact. A new contact starts linked to CustomerId. SaveData rebuilds the contact from
 * the posted form. It leaves out properties the user could not see or did not send, but always
 * keeps CustomerRef, and records the save in the record history. ParentId and CustomerId share the
 * same value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>
    /// View model object for contact editing
    /// </summary>
    public class ContactEditModel : GenericEditorModel<Contact>, IEditModelExtention
    { 

        /// <summary>
        /// Passes the Contact record type and false to the base editor.
        /// </summary>
        public ContactEditModel()
            : base(RecordTypeEnum.Contact, false)
	    {
            MenuId = MenuConst.CONTACT_EDIT;
	    }

        public List<DisplayContainer> DisplayContainers { get; set; }
        public Int32 CustomerId { get; set; }
        
        /// <summary>
        /// An id of 0 creates a new contact linked to CustomerId, with custom fields set up from
        /// the definitions. Any other id loads the stored contact.
        /// </summary>
        public override void LoadData(int id)
        {
            var service = new ContactService(AppSession);
            if (id == 0)
            {                
                Data = new Contact();
                Data.CustomerRef = new EntityRef() { Id = CustomerId };
                var dataManager = new CustomFieldDataService(AppSession);
                Data.CustomFields = dataManager.SetupCustomFields(service.TableName, CustomFieldDefinitions, false);
            }
            else
            {
                Data = service.Load(id);
            }
        }

        /// <summary>
        /// Addresses are filtered to the current CustomerId. Sales reps are filtered to IsActive =
        /// 1 through a hidden int filter.
        /// </summary>
        public override void LoadLookupLists()
        {
            var addressService = new CustomerAddressService(AppSession);
            var advancedFilters = new List<FilterField>();
            advancedFilters.Add(new FilterField()
            {
                PropertyName = "CustomerRef.Id",
                FilterValueArray = CustomerId.ToString()
            });
            var records = addressService.List(advancedFilters).Select(l => new SelectListItem()
            {
                Value = l.Id.ToString(),
                Text = l.Name
            });
            LookupLists.Add("AddressRef", records);

            advancedFilters.Clear();
            advancedFilters.Add(new FilterField()
            {
                FieldType = DataTypeEnum.ncInt,
                IsHidden = true,
                PropertyName = "IsActive",
                FilterValueArray = "1"
            });
            var reps = new SalesRepService(AppSession).List(advancedFilters).Select(s => new SelectListItem()
            {
                Value = s.Id.ToString(),
                Text = s.Name
            });
            LookupLists.Add("SalesRepRef", reps);
        }
       
        /// <summary>
        /// Outside a child form, a CustomerRef field is added to the first properties container at
        /// row 2, column 1, so the customer can be chosen.
        /// </summary>
        public void LoadDisplayContainers()
        {
            //Layout Container
            var lm = new LayoutEditorModel();
            DisplayContainers = lm.GetDisplayContainer(Type, LayoutTypeEnum.Editor, PropertyUnits, Data, false);
            if (!IsChildForm)
            {
                DisplayContainers.OfType<PropertiesContainer>().First().DisplayUnits.Add(new DisplayProperty
                {
                    Column = 1,
                    Row = 2,
                    PropertyName = "CustomerRef"
                });
            }
        }

        /// <summary>
        /// Starts from a new Contact instead of loading the stored one, so any property the parser
        /// does not fill is kept out of the save by the exclusion list.
        /// </summary>
        public override int SaveData(System.Web.Mvc.FormCollection formCollection)
        {
            GetCustomFieldSchema();
            Data = new Contact();
            var service = new ContactService(AppSession);
            var dataManager = new CustomFieldDataService(AppSession);
            Data.CustomFields = dataManager.SetupCustomFields("Contact", CustomFieldDefinitions, false);
            string[] excludedProps = null;
            // Holds a comma-separated list of checkbox property names, passed to the parser with
            // the form.
            var checkBoxes = formCollection["nccheckboxprops"];
            var checkBoxList = new List<string>();
            if (!string.IsNullOrEmpty(checkBoxes))
            {
                checkBoxList.AddRange(checkBoxes.Split(',').ToList());
            }
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, checkBoxList.ToArray());

            //Determine if any properties the user did not have access to left off the UI
            PropertyUnits = SessionHelper.GetPropertyUnits(Type, LayoutTypeEnum.Editor, CustomFieldDefinitions, false);
            var sendingLeftOutFields = new List<string>();
            var recordProps = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Edit);
            if (recordProps != null)
            {
                sendingLeftOutFields.AddRange(recordProps);
            }

            sendingLeftOutFields.AddRange(FormParsingHelper.DetermineMissingProperties(PropertyUnits, formCollection, checkBoxList));
            // CustomerRef is removed from the excluded list, so the customer link is saved even
            // when it was not shown or posted.
            excludedProps = sendingLeftOutFields.Where(f => f != "CustomerRef").ToArray();


            service.ExcludeProperties = excludedProps; //Exclude properties the user left off sending up
            Data = service.Save(Data);
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.Id, Data.Name);
            return Data.Id;
        }

        /// <summary>
        /// The order matters: the role check comes first, and LoadDisplayContainers runs before
        /// LoadData, so the layout is built before Data is loaded for this id.
        /// </summary>
        public void LoadAll(Int32 id)
        {
            //Check access rights to this method/object
            CheckRole(id == 0);

            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);            
            LoadDisplayContainers();
            LoadData(id);
        }


        public int ParentId
        {
            get
            {
                return CustomerId;
            }
            set
            {
                CustomerId = value;
            }
        }

        /// <summary>
        /// True when a parent customer id is set; a value of 0 means a standalone contact form.
        /// </summary>
        public bool IsChildForm
        {
            get {
                return ParentId != 0;
            }
        }
    }
}
