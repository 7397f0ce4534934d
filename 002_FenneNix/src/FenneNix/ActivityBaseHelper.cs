/*
 * Static helpers for activity records such as tasks, events, emails and general activities.
 * ConvertDatesToDB and ConvertDatesToDisplay move date fields between storage and display time
 * through the session. ApplyRules fills defaults for a new record from company preferences.
 * ApplyRelatedRecords links an activity to its parent record and can copy the parent's custom
 * fields; PrepareDataBeforeSaveOnImport picks which parent to pass to it. PreparForSave first
 * converts dates to storage time, then sets closed state and status and clears zero references, so
 * any date it assigns afterwards is not converted again.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace FenneNix
{
    internal class ActivityBaseHelper
    {
        /// <summary>
        /// DueDate is converted for every kind of data. ReminderDateTime is converted only for
        /// Task, Event and Activity, and EndDate only for Event and Activity, in each case only
        /// when the value is non-null.
        /// </summary>
        internal static void ConvertDatesToDB(dynamic data, SessionInfo session)
        {
            data.DueDate = session.GetSaveDateTime(data.DueDate);

            if (data is Task || data is Event || data is Activity)
            {
                if (data.ReminderDateTime != null)
                {
                    data.ReminderDateTime = session.GetSaveDateTime(data.ReminderDateTime);
                }
            }

            if (data is Event || data is Activity)
            {
                if (data.EndDate != null)
                {
                    data.EndDate = session.GetSaveDateTime(data.EndDate);
                }
            }
        }

        /// <summary>
        /// Does the reverse of ConvertDatesToDB for the same fields. It also converts
        /// ClosedDateTime when it is set.
        /// </summary>
        internal static void ConvertDatesToDisplay(dynamic data, SessionInfo session)
        {
            data.DueDate = session.GetDisplayDateTime(data.DueDate);

            if (data.ClosedDateTime != null)
            {
                data.ClosedDateTime = session.GetDisplayDateTime(data.ClosedDateTime);
            }

            if (data is Task || data is Event || data is Activity)
            {
                if (data.ReminderDateTime != null)
                {
                    data.ReminderDateTime = session.GetDisplayDateTime(data.ReminderDateTime);
                }
            }

            if (data is Event || data is Activity)
            {
                if (data.EndDate != null)
                {
                    data.EndDate = session.GetDisplayDateTime(data.EndDate);
                }
            }
        }

        /// <summary>
        /// Does nothing unless data.IsNew. The cast to ActivityBase throws if data is some other
        /// type.
        /// </summary>
        internal static void ApplyRules(dynamic data, SessionInfo session)
        {
            ActivityBase ab = (ActivityBase)data;

            if (data.IsNew)
            {
                // A new record is assigned to the session's AOId.
                data.AssignedToRef = new EntityRef() { Id = session.AOId };

                CompanyPrefService prefLoader = new CompanyPrefService(session);

                CompanyPref cp = prefLoader.Load("ActivityDueDateDaysToAdd");

                int adddays = 0;
                // An NCPreferenceID of 0 means the preference was not found, so the default of 0
                // extra days stays.
                if (cp.NCPreferenceID != 0)
                {
                    adddays = prefLoader.GetPrefValue(cp, typeof(int));
                }

                if ((ab.BaseType == ActivityTypeEnum.Event) || (ab.BaseType == ActivityTypeEnum.Task))
                {
                    // Due date is 08:00 on the user's current date plus the preference days. For
                    // example, with adddays 2 it falls two days after today at 08:00.
                    data.DueDate = session.GetUserCurrentDateTime().Date.AddHours(8).AddDays(adddays);

                    cp = prefLoader.Load("ActivitySetAlarmOnCreate");

                    //load the default values of alarm stuff
                    data.IsAlarmed = false;
                    if (cp.NCPreferenceID != 0)
                    {
                        data.IsAlarmed = prefLoader.GetPrefValue(cp, typeof(bool));
                    }

                    // The reminder is computed only when the alarm preference turned IsAlarmed on.
                    // Otherwise ReminderDateTime and ReminderMinutes keep their existing values.
                    if (data.IsAlarmed)
                    {
                        cp = prefLoader.Load("ActivityReminderMinsToAdd");

                        int reminderminstoadd = 15;
                        if (cp.NCPreferenceID != 0)
                        {
                            reminderminstoadd = prefLoader.GetPrefValue(cp, typeof(int));
                        }

                        // The reminder is set that many minutes before the due date. With the
                        // default of 15 and a due time of 08:00, it fires at 07:45.
                        data.ReminderDateTime = data.DueDate.AddMinutes(reminderminstoadd * -1);
                        data.ReminderMinutes = reminderminstoadd;
                    }
                }

                // An event gets a one-hour span from its due time and starts with closed status. A
                // task starts open.
                if ((ab.BaseType == ActivityTypeEnum.Event) || (ab.BaseType == ActivityTypeEnum.Task))
                {
                    if (data.BaseType == ActivityTypeEnum.Event)
                    {
                        data.EndDate = data.DueDate.AddHours(1);
                        data.StatusRef = new EntityRef() { Id = SystemConsts.ActivityClosed };
                    }
                    else
                    {
                        data.StatusRef = new EntityRef() { Id = SystemConsts.ActivityOpen };
                    }
                }
                else
                {
                    // Every other base type is dated today, taken from server time converted to
                    // display time with the time part dropped, and starts closed.
                    data.DueDate = session.GetDisplayDateTime(session.GetServerDateTime()).Date;
                    data.StatusRef = new EntityRef() { Id = SystemConsts.ActivityClosed };
                }
            }
        }

        /// <summary>
        /// Sets the activity's related-to fields from a parent record, depending on parentType.
        /// tableName and relatedentity are filled only on the branches that load a customer, lead
        /// or vendor. The custom-field copy at the end relies on both being set.
        /// </summary>
        internal static void ApplyRelatedRecords(ActivityBase data, int parentId, RecordTypeEnum parentType, SessionInfo session, bool onLoad = true)
        {
            refTranTypeService ts = new refTranTypeService(session);
            dynamic relatedentityloader = null;
            dynamic relatedentity = null;
            String tableName = String.Empty;

            // For transaction types, the document number and type are stored even if the document
            // then loads with DocNo 0. In that case no entity is linked and no custom fields are
            // copied.
            if (ts.Load((int)parentType).IsTxn)
            {
                data.RelatedToDocType = parentType;
                data.RelatedToDocNo = parentId;

                relatedentityloader = DataServiceHelper.GetService(parentType, session);

                IDoc doc = relatedentityloader.Load(parentId);

                if (doc.DocNo != 0)
                {
                    if (doc is SalesDoc)
                    {
                        SalesDoc sd = (SalesDoc)doc;
                        relatedentityloader = new CustomerOrLeadService(session);
                        relatedentity = relatedentityloader.Load(sd.CustomerRef.Id);
                        tableName = relatedentityloader.TableName;
                        // IsLead on the loaded record decides whether the sales document's
                        // customer is linked as a Lead or as a Customer.
                        bool isLead = relatedentity.IsLead;
                        //link the txn
                        data.RelatedToEntityRef = new EntityRef() { Id = sd.CustomerRef.Id, Name = sd.CustomerRef.Name };
                        data.RelatedToEntityType = isLead ? RecordTypeEnum.Lead : RecordTypeEnum.Customer;
                    }
                    else if (doc is PurchaseDoc)
                    {
                        PurchaseDoc pd = (PurchaseDoc)doc;
                        relatedentityloader = new VendorService(session);
                        relatedentity = relatedentityloader.Load(pd.VendorRef.Id);
                        tableName = relatedentityloader.TableName;
                        //link the txn
                        data.RelatedToEntityRef = new EntityRef() { Id = pd.VendorRef.Id, Name = pd.VendorRef.Name };
                        data.RelatedToEntityType = RecordTypeEnum.Vendor;
                    }
                }
            }
            else if (parentType == RecordTypeEnum.Contact)
            {
                relatedentityloader = DataServiceHelper.GetService(parentType, session);

                // For a contact parent, the related entity becomes the contact's customer or lead.
                // The contact itself goes into ContactRef.
                Contact c = relatedentityloader.Load(parentId);

                relatedentityloader = new CustomerOrLeadService(session);
                relatedentity = relatedentityloader.Load(c.CustomerRef.Id);
                tableName = relatedentityloader.TableName;
                bool isLead = relatedentity.IsLead;

                //link the customer from the contact
                data.RelatedToEntityRef = new EntityRef() { Id = c.CustomerRef.Id, Name = c.CustomerRef.Name };
                data.RelatedToEntityType = isLead ? RecordTypeEnum.Lead : RecordTypeEnum.Customer;
                data.ContactRef = new EntityRef() { Id = c.Id, Name = c.Name };
            }
            else if (parentType == RecordTypeEnum.EmailSettings)
            {
                // For email settings only the system email type is applied. Nothing is linked, so
                // no custom fields are copied.
                data.ApplyTypeRef(GetActivityType(ActivityTypeEnum.Email, session));
            }
            else if (parentType != DataServiceHelper.GetRecordTypeEnumForRole(RecordTypeEnum.Item))
            {
                data.RelatedToEntityType = parentType;

                relatedentityloader = DataServiceHelper.GetService(parentType, session);

                relatedentity = relatedentityloader.Load(parentId);

                tableName = relatedentityloader.TableName;

                // A vendor is linked by Name. Anything else is cast to CustomerBase and linked by
                // FullName, and that cast throws if the record is neither.
                if (relatedentity is Vendor)
                {
                    data.RelatedToEntityRef = new EntityRef() { Id = ((Vendor)relatedentity).Id, Name = ((Vendor)relatedentity).Name };
                }
                else
                {
                    data.RelatedToEntityRef = new EntityRef() { Id = ((CustomerBase)relatedentity).Id, Name = ((CustomerBase)relatedentity).FullName };
                }
            }

            //for new records, on load, apply custom fields if needed
            if ((data.Id == 0) && onLoad)
            {
                // Custom fields are copied from the parent into the activity only for an unsaved
                // record (Id 0) during load. Emails are excluded, and a parent must have been
                // loaded with a known table.
                if (relatedentity != null && tableName != String.Empty && data.BaseType != ActivityTypeEnum.Email)
                {
                    //get the parent record and copy custom fields from it if we have any
                    CustomFieldDataService customFieldDataService = new CustomFieldDataService(session);

                    data.CustomFields = customFieldDataService.ObjectCopyCustomFields(relatedentity.CustomFields, data.CustomFields, tableName, "Activity");
                }
            }
        }

        /// <summary>
        /// Looks up the system-defined activity type whose Type column equals the enum's integer
        /// value. Both filters are marked hidden.
        /// </summary>
        internal static ActivityType GetActivityType(ActivityTypeEnum type, SessionInfo session)
        {
            // get the related item type
            ActivityTypeService activityTypeService = new ActivityTypeService(session);

            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "Type", FilterValueArray = ((int)type).ToString(), FieldType = DataTypeEnum.ncInt });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "IsSystemDefined", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo });
            return activityTypeService.Load(filters);
        }

        internal static void PrepareDataBeforeSaveOnImport(ActivityBase data, SessionInfo session)
        {
            //check to make sure the RelatedToEntityRef is not null
            if (data.RelatedToEntityRef == null)
            {
                data.RelatedToEntityRef = new EntityRef() { Id = 0 };
            }

            //when importing do not use the RelatedToRef
            if (data.RelatedToDocNo != null && (int)data.RelatedToDocNo > 0)
            {
                ApplyRelatedRecords(data, (int)data.RelatedToDocNo, data.RelatedToDocType, session);
            }
            else if (data.RelatedToEntityRef != null && data.RelatedToEntityRef.Id > 0)
            {

                ApplyRelatedRecords(data, data.RelatedToEntityRef.Id, data.RelatedToEntityType, session);
            }
            else if (data.ContactRef != null && data.ContactRef.Id > 0)
            {
                ApplyRelatedRecords(data, data.ContactRef.Id, RecordTypeEnum.Contact, session);
            }
        }

        /// <summary>
        /// Expects service to expose AppSession and DB, which are read dynamically at run time.
        /// </summary>
        internal static void PreparForSave(ActivityBase data, dynamic service)
        {
            ConvertDatesToDB(data, service.AppSession);

            if (data.BaseType == ActivityTypeEnum.Event)
            {
                //do nothing special, event cannot be completed
            }
            else if (data.BaseType == ActivityTypeEnum.Task)
            {
                ActivityStatusService activityStatusLoader = new ActivityStatusService(service.AppSession);
                // The status loader is given the calling service's DB so the lookup uses the same
                // database object as the save.
                activityStatusLoader.DB = service.DB;

                //check if we are closed asnd if so then set some things
                if (data.StatusRef != null)
                {
                    ActivityStatus status = activityStatusLoader.Load(data.StatusRef.Id);

                    // A task's IsClosed is taken from its status record, not from the value
                    // supplied by the caller.
                    data.IsClosed = status.IsClosed;
                }

                if (data.IsClosed)
                {
                    // An existing close time is kept. Only a task with no close time is stamped
                    // with the server time.
                    if (data.ClosedDateTime == null)
                    {
                        data.ClosedDateTime = service.AppSession.GetServerDateTime();
                    }

                    if (data is Activity)
                    {
                        (data as Activity).IsAlarmed = false;
                    }
                    else if ((data is Task) || (data is Event))
                    {
                        (data as Task).IsAlarmed = false;
                    }
                }
                else
                {
                    // Reopening a task clears its close time.
                    data.ClosedDateTime = null;
                }
            }
            else
            {
                // Every base type other than Event and Task is stored as closed.
                data.IsClosed = true;
                if (data is Activity)
                {
                    (data as Activity).IsAlarmed = false;
                }

                // Emails close at the current server time and are forced to the system email type.
                // Other types close at their due date.
                if (data.BaseType == ActivityTypeEnum.Email)
                {
                    data.ClosedDateTime = service.AppSession.GetServerDateTime();
                    dynamic emailType = GetActivityType(ActivityTypeEnum.Email, service.AppSession);
                    data.TypeRef = new EntityRef() { Id = emailType.Id, Name = emailType.Name };
                }
                else
                {
                    data.ClosedDateTime = data.DueDate;
                }

                // A status is supplied only when none is set or its Id is 0.
                if (data.StatusRef.IsNullOrZero())
                {
                    data.StatusRef = new EntityRef() { Id = SystemConsts.ActivityClosed };
                }
            }

            // Zero-Id references are normalised: a zero contact becomes null, and a zero related
            // entity keeps its ref but its type is reset to None.
            if (data.ContactRef != null && data.ContactRef.Id == 0)
            {
                data.ContactRef = null;
            }

            if (data.RelatedToEntityRef != null && data.RelatedToEntityRef.Id == 0)
            {
                data.RelatedToEntityType = RecordTypeEnum.None;
            }

            // A null or zero document number clears both the number and the document type.
            if (data.RelatedToDocNo == null || (int)data.RelatedToDocNo == 0)
            {
                data.RelatedToDocNo = null;
                data.RelatedToDocType = RecordTypeEnum.None;
            }

            if (data is Activity)
            {
                Activity activity = (Activity)data;

                if (activity.RecurrenceSettings != null)
                {
                    // Recurrence settings are stored as a JSON string. If RecurrenceSettings is
                    // null, the existing RecurrenceSettingsJson is left unchanged.
                    activity.RecurrenceSettingsJson = JsonHelper.ToJSONAuto(activity.RecurrenceSettings);
                }
            }
        }
    }
}
