/*
 * Runs the alert rules that match a record type and an event, and turns each firing rule into
 * saved, emailed activities for its recipients. ProcessAlert lists the active alerts for that type
 * and event, and reads the record's id and display number once. ShouldRunAlert then decides for
 * each alert whether it applies to this record. Recipients come from the alert's user group or
 * single user, and a user that no longer exists is skipped. The database context opened at the
 * start is closed in the finally block even if an alert fails.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class AlertService : DataServiceAttributes<Alert>
    {
        public AlertService(SessionInfo session)
         : base(session, "Alert", "Id", RecordTypeEnum.Alert, true)
        {
        }

        public void ProcessAlert<T>(T data, RecordTypeEnum rType, RunAlertAfterEnum whatHappened)
        {
            // Replaces the service's DB context, which the finally block closes.
            DB = AppSession.GetDBContext();
            try
            {
                // Hidden filters restrict the listing to active alerts whose RecordType and
                // RunAfter match the enum values passed in, compared as integers.
                var filters = new List<FilterField>
                    {
                        new FilterField()
                        {
                            IsHidden = true,
                            PropertyName= "RecordType",
                            FilterValueArray= string.Format("{0}", (int)rType),
                            FieldType = DataTypeEnum.ncInt
                        },
                        new FilterField()
                        {
                            IsHidden = true,
                            PropertyName = "RunAfter",
                            FilterValueArray = string.Format("{0}", (int)whatHappened),
                            FieldType = DataTypeEnum.ncInt
                        },
                        new FilterField()
                        {
                            IsHidden = true,
                            PropertyName= "IsActive",
                            FilterValueArray= "1",
                            FieldType = DataTypeEnum.ncYesNo
                        }
                    };

                int uniqueId = 0;
                var ugService = new UserGroupService(AppSession);
                var actService = new ActivityService(AppSession);
                var users = new List<int>();
                var uService = new UserService(AppSession);
                var atService = new ActivityTypeService(AppSession);
                var docNo = string.Empty;
                var exitLoop = false;

                foreach (var alert in List(filters))
                {
                    // The record's id and display number are the same for every alert, so they are
                    // read on the first iteration only. With no matching alerts, none of this
                    // runs.
                    if (!exitLoop)
                    {
                        if (data is IDoc)
                        {
                            uniqueId = ((IDoc)data).DocNo;
                            docNo = uniqueId.ToString();
                        }
                        else
                        {
                            // A record that is not an IDoc is identified by its Id property, and
                            // its Name property is used for display when it has one.
                            uniqueId = DataServiceHelper.GetNestedPropertyValue(data, "Id");
                            try
                            {
                                docNo = Convert.ToString(data.GetType().GetProperty("Name").GetValue(data, null));
                            }
                            catch
                            {
                                // If the type has no Name property, GetProperty returns null and
                                // the call throws, so the display number falls back to the id as
                                // text.
                                docNo = uniqueId.ToString();
                            }
                        }

                        exitLoop = true;
                    }
                    if (ShouldRunAlert<T>(alert, data, uniqueId, rType, whatHappened))
                    {
                        users.Clear();
                        // AssignedToType is derived from which reference is filled. A saved alert
                        // with UserGroupRef null is sent to UserRef.
                        if (alert.AssignedToType == RecordTypeEnum.UserGroup)
                        {
                            var ug = ugService.Load(alert.UserGroupRef.Id);
                            users.AddRange(ug.UserList);
                        }
                        else
                        {
                            users.Add(alert.UserRef.Id);
                        }
                        // The activity type is loaded once per alert and reused for every
                        // recipient.
                        var at = atService.Load(alert.ActivityTypeRef.Id);
                        foreach (var userId in users)
                        {
                            // Users listed in a group or on the alert that no longer exist get no
                            // activity.
                            if (uService.Exists(userId))
                            {
                                var activity = new Activity(at.Type);
                                activity.TypeRef = new EntityRef() { Id = at.Id };
                                activity.Subject = string.Format(EmailMsgs.AlertSubject, alert.Name);
                                actService.ApplyRules(activity);
                                activity.AssignedToRef = new EntityRef() { Id = userId };
                                if (rType != RecordTypeEnum.ReorderAnalysis)
                                {
                                    // A deleted record gets a text description naming the resource
                                    // string for its record type and its number, instead of the
                                    // related-record links that ApplyRelatedRecords would add.
                                    if(whatHappened == RunAlertAfterEnum.Delete)
                                    {
                                        var msg = string.Format(ValidationErrors.RecordDeleted, ReflectionHelper.GetResourceString(rType.ToString(), typeof(EnumNames)), docNo);
                                        activity.Description = msg;
                                    }
                                    else
                                    {
                                        actService.ApplyRelatedRecords(activity, uniqueId, rType);
                                    }
                                }
                                else
                                {
                                    // Reorder analyses are linked directly by type and id, without
                                    // ApplyRelatedRecords.
                                    activity.RelatedToDocType = RecordTypeEnum.ReorderAnalysis;
                                    activity.RelatedToDocNo = uniqueId;
                                }
                                activity.AlertRef = new EntityRef() { Id = alert.Id };

                                // Each recipient gets their own saved activity, and an email is
                                // sent after that activity is saved.
                                actService.Save(activity);
                                actService.SendActivityEmail(activity);
                            }
                        }
                    }
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Filters are matched per event. An Execute alert with RelatedTo set fires only for that
        /// record: RelatedTo 42 fires for id 42, not 43. A ChangeStatus alert with a non-zero
        /// status, raised on an IDoc, fires only when the document's status id matches. Every other
        /// combination fires.
        /// </summary>
        private bool ShouldRunAlert<T>(Alert alert, T data, int uniqueId, RecordTypeEnum rType, RunAlertAfterEnum whatHappened)
        {
            var result = false;
            if (whatHappened == RunAlertAfterEnum.Execute && alert.RelatedTo.HasValue)
            {
                result = uniqueId == alert.RelatedTo.Value;
            }
            else
            if (whatHappened == RunAlertAfterEnum.ChangeStatus && data is IDoc && alert.StatusRef !=null && alert.StatusRef.Id != 0)
            {
                // A document with no status never matches a status-specific alert.
                var doc = (IDoc)data;
                if(doc.StatusRef != null)
                { 
                    result = doc.StatusRef.Id == alert.StatusRef.Id;
                }
            }
            else
                { result = true; }

            return result;
        }
    }
}
