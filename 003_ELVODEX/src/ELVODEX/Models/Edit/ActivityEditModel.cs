using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using FenneNix.Resources;
using FenneNix.Synchronization;

namespace ELVODEX
{
    /// <summary>An activity (event, task, email, log, note, call) edited on its own page or from the record it relates to
    /// (activityController Edit/childEdit/g/s, apphomeController sendEmail/UpdateEvent).</summary>
    public class ActivityEditModel : GenericEditorModel<Activity>, IEditModelExtention
    {
        public ActivityEditModel(RecordTypeEnum modelType, ActivityTypeEnum actType) : base(modelType)
        {
            ActivityType = actType;
            IsForPageLoad = true;
        }

        /// <summary>Kind of activity a new record gets.</summary>
        public ActivityTypeEnum ActivityType { get; set; }

        /// <summary>Id of the record (or doc no of the document) the activity relates to.</summary>
        public int RelatedTo { get; set; }

        /// <summary>Same as RelatedTo, under the name the quick-add form posts.</summary>
        public int ParentId
        {
            get { return RelatedTo; }
            set { RelatedTo = value; }
        }

        /// <summary>Record type of what the activity relates to.</summary>
        public RecordTypeEnum ParentType { get; set; }

        /// <summary>The page is being shown (a new activity then copies the related record's custom fields).</summary>
        public bool IsForPageLoad { get; set; }

        /// <summary>The page the editor was opened from, to return to after saving.</summary>
        public string UrlCallingPage { get; set; }

        /// <summary>The company wants assignees emailed (preference ActivitySendEmailOnCreate) and the activity is
        /// assigned to someone other than the current user.</summary>
        public bool CanSendEmailToAssignTo
        {
            get
            {
                return Data != null && Data.AssignedToRef != null && Data.AssignedToRef.Id != 0
                       && Data.AssignedToRef.Id != AppSession.AOId && new ActivityService(AppSession).CheckIfSendEmail();
            }
        }

        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(id);
        }

        public override void LoadData(int id)
        {
            CheckRole(id == 0);
            var service = new ActivityService(AppSession);
            if (id == 0)
            {
                Data = new Activity(ActivityType);
                ApplySystemType(service, ActivityType);
                service.ApplyRules(Data);
                if (RelatedTo > 0)
                {
                    service.ApplyRelatedRecords(Data, RelatedTo, ParentType, IsForPageLoad);
                }
            }
            else
            {
                // recurrence and invitee copies are edited through their master record
                Data = service.Load(service.GetEditableActivity(id));
                ActivityType = Data.BaseType;
            }
        }

        public override int SaveData(FormCollection formCollection)
        {
            var service = new ActivityService(AppSession);
            Data = new Activity(ActivityType);
            GetCustomFieldSchema();
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);
            CheckRole(Data.Id == 0);
            if (RelatedTo > 0)
            {
                service.ApplyRelatedRecords(Data, RelatedTo, ParentType, false);
            }
            if (Data.RelatedToEntityRef == null)
            {
                Data.RelatedToEntityRef = new EntityRef();
            }

            bool newEntity = Data.Id == 0;
            Data = Data.BaseType == ActivityTypeEnum.Event ? service.SaveEvent(Data) : service.Save(Data);
            new SyncQueueService(AppSession).HandleAddToSyncQueue(Data, service.RecordType, newEntity);
            return Data.Id;
        }

        /// <summary>Emails the assignee that the activity is theirs, with a link to its details page.</summary>
        public void SendEmailToAssignedTo(string detailUrl)
        {
            string assignedToEmail = new UserService(AppSession).GetEmail(Data.AssignedToRef.Id);
            if (!string.IsNullOrEmpty(assignedToEmail))
            {
                new EmailSender(AppSession).Send(assignedToEmail, string.Format(EmailMsgs.AssignedActivitySubject, Data.Subject),
                    string.Format(EmailMsgs.AssignedActivityBody, Data.Subject, detailUrl));
            }
        }

        /// <summary>Ids of the activity types (user-named kinds) of one base type.</summary>
        public List<int> GetActivityTypeIds(int activityType)
        {
            var filters = new List<FilterField>
            {
                new FilterField { IsHidden = true, PropertyName = "Type", FilterValueArray = activityType.ToString(), FieldType = DataTypeEnum.ncInt }
            };
            return new ActivityTypeService(AppSession).List(filters).Select(t => t.Id).ToList();
        }

        /// <summary>Sends the email composed in the send-email dialog (with uploaded files and chosen stored attachments)
        /// and records it as an Email activity on the record it was sent from; returns that activity's id.</summary>
        public int SendEmail(SendEmailModel model, List<HttpPostedFileBase> files)
        {
            model.AppSession = AppSession;
            Contact contact = model.GetContactRecord();
            Dictionary<int, string> emails = model.GetEmailDictionary(contact);

            var attachments = new List<System.Net.Mail.Attachment>();
            var attachmentService = new AttachmentService(AppSession);
            foreach (int fileId in model.SystemFileIds ?? new List<int>())
            {
                Attachment stored = attachmentService.Load(fileId);
                if (stored != null && File.Exists(stored.Path))
                {
                    attachments.Add(new System.Net.Mail.Attachment(stored.Path) { Name = stored.Name });
                }
            }
            if (model.EmailTemplateId.HasValue && model.EmailTemplateId.Value > 0)
            {
                MergeTemplate(model);
            }
            List<HttpPostedFileBase> sentFiles = (files ?? new List<HttpPostedFileBase>()).Where(f => f != null).ToList();
            string settingsJson;
            var integration = new UserEmailIntegrationService(AppSession);
            if (integration.HasIntegration(out settingsJson))
            {
                SendThroughIntegration(integration.GetTypeEmailIntg(), settingsJson, emails, model, sentFiles, attachments);
            }
            else
            {
                new EmailSender(AppSession).SendEmailToMultiple(emails, model.Subject, model.Body, sentFiles, attachments);
            }

            var service = new ActivityService(AppSession);
            Data = new Activity(ActivityTypeEnum.Email);
            ApplySystemType(service, ActivityTypeEnum.Email);
            service.ApplyRules(Data);
            Data.Subject = model.Subject;
            Data.Description = model.Body;
            Data.RelatedToEntityRef = new EntityRef();
            if (model.ParentId > 0)
            {
                service.ApplyRelatedRecords(Data, model.ParentId, DataServiceHelper.GetRecordType(model.ParentType), false);
            }
            if (contact != null && contact.Id > 0)
            {
                Data.ContactRef = new EntityRef { Id = contact.Id, Name = contact.Name };
            }
            Data = service.Save(Data);
            return Data.Id;
        }

        /// <summary>The e-mail template chosen in the dialog (SendEmailModel.EmailTemplateId) gives the subject and message left
        /// empty: its merge fields ([SalesOrder.DocNo], in the template processor's form @Html.DATA("SalesOrder.DocNo")) filled
        /// in from the record the e-mail is sent from, through TemplateProcessorModel.</summary>
        private void MergeTemplate(SendEmailModel model)
        {
            var processor = new TemplateProcessorModel(TemplateTypeEnum.Email, model.EmailTemplateId.Value, DataServiceHelper.GetRecordType(model.ParentType), model.ParentId);
            var template = (EmailTemplate)processor.Template;
            var tokens = new SavedTemplateEditModel(TemplateTypeEnum.Email);
            var fields = new SpecialNotification();
            RazorEngine.Razor.Configuration.BaseTemplateType = typeof(TemplateProcessorExtension<>);
            RazorEngine.Razor.Configuration.Namespaces.Add(typeof(TemplateHelper).Namespace);
            if (string.IsNullOrWhiteSpace(model.Subject) && !string.IsNullOrEmpty(template.Subject))
            {
                model.Subject = HttpUtility.HtmlDecode(RazorEngine.Razor.Parse(tokens.ChangeMergeTokenFormat(template.Subject, true, ref fields), processor));
            }
            if (string.IsNullOrWhiteSpace(model.Body) && !string.IsNullOrEmpty(template.TemplateText))
            {
                model.Body = HttpUtility.HtmlDecode(RazorEngine.Razor.Parse(tokens.ChangeMergeTokenFormat(template.TemplateText, false, ref fields), processor));
            }
        }

        /// <summary>Sends through the user's connected Gmail or Outlook account (emailInt/ac stored its token, encrypted with
        /// the key emailIntController uses), the addresses keyed as EmailIntUtil reads them: 0 To, 1 Cc, 2 Bcc (" " for none).</summary>
        private void SendThroughIntegration(EmailIntTypeEnum type, string settingsJson, Dictionary<int, string> emails, SendEmailModel model, List<HttpPostedFileBase> files, List<System.Net.Mail.Attachment> attachments)
        {
            const string key = "<encryption-key>";
            var util = new EmailIntUtil(AppSession);
            Func<SendEmailEmailFieldTypeEnum, string> field = f => emails.ContainsKey((int)f) ? emails[(int)f] : " ";
            var byKind = new Dictionary<int, string>
            {
                { 0, string.Join(";", new[] { SendEmailEmailFieldTypeEnum.Contact, SendEmailEmailFieldTypeEnum.AdditionalTo }.Where(f => emails.ContainsKey((int)f)).Select(f => emails[(int)f])) },
                { 1, field(SendEmailEmailFieldTypeEnum.CC) },
                { 2, field(SendEmailEmailFieldTypeEnum.BCC) }
            };
            EmailIntegrationSettingJson config = util.GetConfig(settingsJson, key);
            if (type == EmailIntTypeEnum.Gmail)
            {
                util.SendGmailEmail(type, key, byKind, model.Subject, model.Body, files, attachments, config);
            }
            else
            {
                util.SendEamilOutlook(type, key, byKind, model.Subject, model.Body, files, attachments, config);
            }
        }

        /// <summary>Gives a new activity the system-defined activity type of its base type (name and default subject).</summary>
        private void ApplySystemType(ActivityService service, ActivityTypeEnum baseType)
        {
            ActivityType type = service.GetActivityType(baseType);
            if (type != null && type.Id != 0)
            {
                Data.ApplyTypeRef(type);
            }
        }

        /// <summary>Moves or resizes an event dragged in the calendar (dates as the calendar sends them).</summary>
        public void UpdateEvent(int id, string start, string end, bool isAllDay)
        {
            CheckRole(false);
            DateTime startDate = DateTime.Parse(start);
            DateTime endDate = string.IsNullOrEmpty(end) ? startDate : DateTime.Parse(end);
            new ActivityService(AppSession).UpdateEvent(id, startDate, endDate, isAllDay);
        }
    }
}
