/*
 * Backs an email-sending form tied to a record. Both constructors create every list, so a view can
 * enumerate them before any data is loaded. GetData fills contacts, attachment sources, record
 * attachments, display choices and email templates, and switches SMS records to a free To field.
 * After the form is posted, GetContactRecord loads the chosen contact and GetEmailDictionary
 * collects the recipient fields that pass the address pattern. GetRecordEmailAddresses reads
 * address pairs from a stored procedure. GetSources and GetDisplays cast their properties back to
 * List, so they rely on init having set those properties and on nothing having replaced them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using FenneNix;

namespace ELVODEX
{
    public class SendEmailModel
    {
        public SessionInfo AppSession { get; set; }
        [NCExcludeFromLayout]
        public bool HideContactSelect;

        public SendEmailModel()
        {
            init();
        }

        public SendEmailModel(SessionInfo _appSession)
        {
            AppSession = _appSession;
            init();
        }

        /// <summary>
        /// Every collection starts empty rather than null. The casts in GetSources and GetDisplays
        /// depend on these being List instances.
        /// </summary>
        private void init()
        {
            Contacts = new List<SelectListItem>();
            Source = new List<SelectListItem>();
            Attachments = new List<Attachment>();
            DisplaySelect = new List<SelectListItem>();
            DisplayRecords = new List<SelectListItem>();
            DefaultAttachments = new List<int>();
            SystemFileIds = new List<int>();
            EmailTemplates = new List<SelectListItem>();
        }

        /// <summary>
        /// An unselected contact posts the blank first item and stays at the int default 0, which
        /// GetContactRecord treats as no contact.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public int Contact { get; set; }
        [RegularExpression(@"^((\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*)\s*[;,.]{0,1}\s*)+$", ErrorMessageResourceName = "Email", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [DataType(DataType.EmailAddress)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public string AdditionalTo { get; set; }

        public string CC { get; set; }
        public string BCC { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public string Subject { get; set; }
        public string Body { get; set; }
        public int ParentId { get; set; }
        public int ParentType { get; set; }
        public List<int> SystemFileIds { get; set; }
        public List<int> DefaultAttachments { get; set; }

        public int? EmailTemplateId { get; set; }

        [NCExcludeFromLayout]
        public bool UseToField { get; set; }

        public IEnumerable<SelectListItem> EmailTemplates { get; set; }
        public IEnumerable<SelectListItem> Contacts { get; set; }
        public IEnumerable<SelectListItem> Source { get; set; }
        public List<Attachment> Attachments { get; set; }
        public IEnumerable<SelectListItem> DisplaySelect { get; set; }
        public IEnumerable<SelectListItem> DisplayRecords { get; set; }

        private void GetSources(RecordTypeEnum recordType, int id)
        {
            // Entries are appended to the existing list, so a second call adds them again.
            List<SelectListItem> sourceList = (List<SelectListItem>)Source;

            sourceList.Add(new SelectListItem()
            {
                Text = "My Computer",
                Value = "default"
            });

            // The record's own type is always offered as a source after My Computer. Pkt records
            // also get CreditPackage as a third source.
            sourceList.Add(new SelectListItem()
            {
                Text = EnumHelper<RecordTypeEnum>.GetDisplayValue(recordType),
                Value = recordType.ToString()
            });

            if (recordType == RecordTypeEnum.Pkt)
            {
                sourceList.Add(new SelectListItem()
                {
                    Text = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CreditPackage),
                    Value = RecordTypeEnum.CreditPackage.ToString()
                });
            }
        }

        private void GetContacts(RecordTypeEnum recordType, int id)
        {
            List<Contact> contacts = new ContactService(AppSession).GetContacts(recordType, id, false);
            // A blank first item means no contact is preselected. Contacts is replaced here rather
            // than appended to.
            Contacts = new List<SelectListItem>() { new SelectListItem() { Value = "", Text = "" } };
            ((List<SelectListItem>)Contacts).AddRange(contacts.Select(a => new SelectListItem()
                                     {
                                         Value = a.Id.ToString(),
                                         Text = a.Name
                                     }));
        }

        /// <summary>
        /// Loads the record's attachments, then makes each default attachment appear exactly once.
        /// Defaults are removed and then reloaded by id, which also adds defaults belonging to
        /// other records. For example, with defaults [5, 9] and record attachments 5 and 7, the
        /// list keeps 7 and then appends whatever the ncIn query returns for 5 and 9.
        /// </summary>
        private void GetRecordAttachments(RecordTypeEnum recordType, int id)
        {
            AttachmentService as7 = new AttachmentService(AppSession);
            Attachments = as7.LoadByTypeAndId(recordType, id);
            // With no defaults, the second query is skipped.
            if (DefaultAttachments.Count != 0)
            {
                Attachments.RemoveAll(z => DefaultAttachments.Contains(z.Id));
                List<FilterField> filters = new List<FilterField>();
                filters.Add(new FilterField
                {
                    PropertyName = "Id",
                    Operator = FilterOpEnum.ncIn,
                    FilterValueArray = string.Join(",", DefaultAttachments)
                });
                Attachments.AddRange(as7.List(filters));
            }
        }

        /// <summary>
        /// Offers Role, User and Record as display choices. DisplayRecords is filled with the same
        /// users that GetUsers returns.
        /// </summary>
        private void GetDisplays()
        {
            List<SelectListItem> selectList = DisplaySelect as List<SelectListItem>;

            selectList.Add(new SelectListItem()
            {
                Text = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Role),
                Value = RecordTypeEnum.Role.ToString()
            });

            selectList.Add(new SelectListItem()
            {
                Text = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User),
                Value = RecordTypeEnum.User.ToString()
            });

            selectList.Add(new SelectListItem()
            {
                Text = Resources.MiscLabels.Record,
                Value = "Record"
            });

            #region DisplayRecords

            List<User> users = new UserService(AppSession).List(GetUserFilters());

            (DisplayRecords as List<SelectListItem>).AddRange(users.Select(u => new SelectListItem()
                                         {
                                             Value = u.Id.ToString(),
                                             Text = u.Name
                                         }));
            #endregion
        }

        public IEnumerable<SelectListItem> GetUsers()
        {
            List<User> users = new UserService(AppSession).List(GetUserFilters());
            return users.Select(u => new SelectListItem()
            {
                Value = u.Id.ToString(),
                Text = u.Name
            });
        }
        
        /// <summary>
        /// Limits users to active ones whose Email is not null.
        /// </summary>
        private List<FilterField> GetUserFilters()
        {
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField
            {
                PropertyName = "IsActive",
                IsHidden = true,
                FilterValueArray = "1",
                FieldType = DataTypeEnum.ncYesNo
            });
            filters.Add(new FilterField
            {
                PropertyName = "Email",
                IsHidden = true,
                Operator = FilterOpEnum.ncNotIsNull
            });
            return filters;
        }
        public void GetEmailTemplates(RecordTypeEnum recordType, int id)
        {
            // Every template from the service is listed, whatever the record type or id.
            List<EmailTemplate>  emailTemplates = new EmailTemplateService(AppSession).List();
            EmailTemplates = emailTemplates.Select(u => new SelectListItem()
            {
                Value = u.Id.ToString(),
                Text = u.Name
            });
        }
        public void GetData(RecordTypeEnum recordType, int id)
        {
            GetContacts(recordType, id);
            GetSources(recordType, id);
            GetRecordAttachments(recordType, id);
            GetDisplays();
            GetEmailTemplates(recordType, id);
            // SMS records hide the contact picker and use the To field instead.
            if (recordType == RecordTypeEnum.Sms)
            {
                HideContactSelect = true;
                UseToField = true;
            }
        }

        public Contact GetContactRecord()
        {
            // Returns null when no contact was chosen (Contact is 0); otherwise it returns
            // whatever the service loads for that id.
            Contact contact = null;
            if (Contact != 0)
            {

                ContactService cs = new ContactService(AppSession);
                contact = cs.Load(Contact);
            }
            return contact;
        }

        /// <summary>
        /// Keys are the integer values of the field-type enum, so each field appears at most once.
        /// Fields that are null or fail the address pattern are left out without any error. The
        /// contact's email is added only when the contact has a positive Id and a non-empty Email.
        /// </summary>
        public Dictionary<int, string> GetEmailDictionary(Contact contact)
        {
            Dictionary<int, string> emailDict = new Dictionary<int, string>();
            Regex regex = new Regex(@"^((\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*)\s*[;,.]{0,1}\s*)+$");

            if (this.AdditionalTo != null && regex.IsMatch(this.AdditionalTo))
                emailDict.Add((int)SendEmailEmailFieldTypeEnum.AdditionalTo, this.AdditionalTo);

            if (this.BCC != null && regex.IsMatch(this.BCC))
                emailDict.Add((int)SendEmailEmailFieldTypeEnum.BCC, this.BCC);

            if (this.CC != null && regex.IsMatch(this.CC))
                emailDict.Add((int)SendEmailEmailFieldTypeEnum.CC, this.CC);

            if (contact != null && contact.Id > 0 && !string.IsNullOrEmpty(contact.Email))
                emailDict.Add((int)SendEmailEmailFieldTypeEnum.Contact, contact.Email);

            return emailDict;
        }
        /// <summary>
        /// The first column becomes the key and the second the value. When a key repeats, the first
        /// row wins. Disposing the connection inside the using block closes it once the rows are
        /// read.
        /// </summary>
        public Dictionary<string, string> GetRecordEmailAddresses(int id, int recordType)
        {
            DBConn dbConn = AppSession.GetDBContext();
            Dictionary<string, string> emails = new Dictionary<string, string>();
            using (dbConn.Connection)
            {
                DataSet ds = dbConn.GetDataSet(string.Format("EXEC sp_GetEmails_ELVODEX {0},{1} ", recordType, id));
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    if (!emails.ContainsKey((string)row[0]))
                    {
                        emails.Add((string)row[0], (string)row[1]);
                    }
                }
                return emails;
            }
        }
    }
}
