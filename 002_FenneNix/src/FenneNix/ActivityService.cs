/*
 * Handles create, read, update and delete for activity records in the Activity table, on top of
 * the generic DataServiceAttributes base. It also handles reminder snooze and dismiss,
 * open-activity counts, deletes that also remove recurrence and invitee rows, and calendar event
 * saving. Most rules and date conversions are delegated to ActivityBaseHelper with the current
 * session. Most methods fetch the shared DB field only when it is null, run raw SQL, and release
 * it through DBFunc.HandleCloseConnection in a finally block. SaveEvent starts a transaction on
 * that field and then calls Save, SaveInvitees and SaveRecurrence, which reuse it.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using FenneNix.Resources;
using System.Threading.Tasks;

namespace FenneNix
{
    public class ActivityService : DataServiceAttributes<Activity>
    {        
        /// <summary>
        /// Binds the generic service to the Activity table with Id as key column, so Load, List,
        /// Save and Delete in the base work on those rows.
        /// </summary>
        public ActivityService(SessionInfo session)
            : base(session, "Activity", "Id", RecordTypeEnum.Activity)
        {

        }

        /// <summary>
        /// Fills defaults through ActivityBaseHelper before the base save. For events it then
        /// closes the new or updated row right away if its date is already past. The connection is
        /// released even when the save throws.
        /// </summary>
        public override Activity Save (Activity data)
        {
 	        // The existing context is reused when set, which is how a call from SaveEvent keeps
 	        // working inside that method's open transaction.
 	        if(DB == null)
                DB = AppSession.GetDBContext();
            try
            {
                ActivityBaseHelper.PreparForSave(data, this);

                data = base.Save(data);

                // if past date events, closing them right away 

                if (data.BaseType == ActivityTypeEnum.Event)
                {
                    // data.Id comes from the record returned by base.Save, so a newly inserted
                    // event is passed with its assigned id.
                    string qry = string.Format("EXEC sp_ClosePastEvents_AOW {0},{1}", DBFunc.FixDate(AppSession.GetServerDateTime()), data.Id);
                    DB.ExecNonQuery(qry);
                }
            }
            finally { DBFunc.HandleCloseConnection(DB); }

            return data;
        }

        public void ApplyRules(Activity data)
        {
            ActivityBaseHelper.ApplyRules(data, AppSession);
        }

        public void ApplyRelatedRecords(Activity data, int parentId, RecordTypeEnum parentType, bool onLoad = true)
        {
            ActivityBaseHelper.ApplyRelatedRecords(data, parentId, parentType, AppSession, onLoad); 
        }

        /// <summary>
        /// Returns one of the activity type enums
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActivityTypeEnum GetActivityType(int id)
        {
            if (DB == null)
                DB = AppSession.GetDBContext();
            try
            {
                // The stored ActivityEnum integer is cast straight to ActivityTypeEnum without
                // checking that it is a defined member.
                return  (ActivityTypeEnum)Convert.ToInt32(DB.ExecScalar("select top 1 ActivityEnum from ActivityType where Id = " + id)); 
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Takes Related To type and Id  and returns the record 
        /// This can be a crm record (case or oppo) or the actual activity
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public dynamic LoadRelatedRecordDetails(int id)
        {
            // Requires the loaded activity to have RelatedToEntityRef set. The service is resolved
            // from RelatedToEntityType at run time, and the dynamic call lets Load run on
            // whichever service type comes back.
            Activity record = this.Load(id);

            dynamic dataService = DataServiceHelper.GetService(record.RelatedToEntityType, AppSession);

            return dataService.Load(record.RelatedToEntityRef.Id); 
        }

        /// <summary>
        /// Builds the hidden filters that select due reminders: alarmed, not closed, assigned to
        /// the current user (AOId), and with a reminder time at or before the server clock.
        /// </summary>
        public List<FilterField> GetDefaultReminderFilters()
        {

            List<FilterField> filters = new List<FilterField>();

            FilterField filter = new FilterField { IsHidden = true, PropertyName = "IsAlarmed", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo };
            filters.Add(filter);

            filter = new FilterField { IsHidden = true, PropertyName = "IsClosed", FilterValueArray = "0", FieldType = DataTypeEnum.ncYesNo };
            filters.Add(filter);

            filter = new FilterField { IsHidden = true, PropertyName = "AssignedToRef.Id", FilterValueArray = AppSession.AOId.ToString(),  
                    FieldType = DataTypeEnum.ncInt };
            filters.Add(filter);

            DateTime serverTime = AppSession.GetServerDateTime();
            // The leading comma leaves the first bound of the custom range empty and puts the
            // server time in the second bound.
            filter = new FilterField { DontAddTimePadding =true, IsHidden = true, PropertyName = "ReminderDateTime", 
                 FilterValueArray = "," + serverTime.ToString(), FieldType = DataTypeEnum.ncDatetime,
                DateMacro = DateMacroEnum.custom
                };
            filters.Add(filter);

            return filters; 
        }

        /// <summary>
        /// Dismiss-all re-selects every due reminder of the current user through the default
        /// filters. Otherwise only the given ids are listed; for example ids 4 and 9 become an IN
        /// filter over "4,9".
        /// </summary>
        private List<Activity> GetActionReminderList(bool dismisAll, List<int> ids)
        {
            // in case dimiss all, also grab the remining reminder datetimes
            List<Activity> records = null;
            if (dismisAll)
            {
                List<FilterField> filters = GetDefaultReminderFilters();    
                records = this.List(filters);
            } 
            else
            {
                string inIds = string.Join(",", ids);
                List<FilterField> filters = new List<FilterField>();
                filters.Add( new FilterField { IsHidden = true, PropertyName = "Id", FilterValueArray = inIds,
                    Operator = FilterOpEnum.ncIn, FieldType = DataTypeEnum.ncInt}); 
                records = this.List(filters);
            }
            
            return records;
        }

        /// <summary>
        /// Each selected record is either pushed forward or has its alarm cleared, then saved one
        /// by one through this.Save. That reruns PreparForSave and, for events, the past-event
        /// close.
        /// </summary>
        public void TakeReminderAction( bool dismisAll, bool snooze, int snoozeMinutes, List<int> ids)
        {
            List<Activity> records = GetActionReminderList(dismisAll, ids);
            foreach (Activity record in records)
            {
                if (snooze)
                {
                    // Snooze counts from the user's current time, not from the old reminder time;
                    // a snoozeMinutes of 10 sets the reminder ten minutes from now.
                    record.ReminderDateTime = AppSession.GetUserCurrentDateTime().AddMinutes(snoozeMinutes);
                }
                else  // reset alarm 
                {
                    record.IsAlarmed = false;
                    record.ReminderDateTime = null;
                }

                // so that we don't get a null ref error.
                if (record.RelatedToEntityRef == null)
                    record.RelatedToEntityRef = new EntityRef();

                // save it and don't do any other GET operations
                this.Save(record);
            }
        }

        /// <summary>
        /// Uses a fresh local DBConn rather than the shared DB field, so an open context on the
        /// service is not touched; the using block disposes the connection afterwards.
        /// </summary>
        public int GetOpenActivityCount(int userId)
        {
            DBConn dbconn = AppSession.GetDBContext(); 
            int openCount = 0; 
            using (dbconn.Connection)
            {
                string qry = string.Format("SELECT COUNT({0}) FROM {1}  WHERE IsClosed = 0 AND AssignedToId = {2} ", this.IdCol, this.TableName, userId); 
                openCount = Convert.ToInt32(dbconn.ExecScalar(qry)); 
            }
            return openCount; 
        }

        /// <summary>
        /// Only the supplied filters restrict this count; nothing adds an IsClosed condition here,
        /// and an empty list gives no WHERE clause, counting every row in the table.
        /// </summary>
        public int GetOpenActivityCount(List<FilterField> filters)
        {
            DBConn dbconn = AppSession.GetDBContext(); 

            // Resolves each filter's column name against an Activity template so BuildFilter can
            // emit SQL for it.
            PopulateFilterFieldNames(filters, new Activity()); 

            string whereCls = string.Empty;
            foreach (FilterField filter in filters)
            {
                // The first filter gets WHERE and each later one AND, so two filters give " WHERE
                // a AND b".
                if (whereCls.Length == 0)
                    whereCls += " WHERE ";
                else
                    whereCls += " AND ";

                whereCls += filter.BuildFilter(false, AppSession);
            }

            int openCount = 0;
            using (dbconn.Connection)
            {
                string qry = string.Format("SELECT COUNT({0}) FROM {1} {2}", this.IdCol, this.TableName, whereCls);
                openCount = Convert.ToInt32(dbconn.ExecScalar(qry));
            }
            return openCount; 
        }

        public override void PrepareDataBeforeSaveOnImport(Activity data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            // Import rows go through the same helper preparation as other activity records,
            // ignoring the CSV arguments.
            ActivityBaseHelper.PrepareDataBeforeSaveOnImport(data, AppSession);
        }

        /// <summary>
        /// For calling from UpdateFromX multiselects 
        /// </summary>
        /// <param name="data"></param>
        public override void PrepareDataBeforeImport(Activity data)
        {
            ActivityBaseHelper.ApplyRules(data, AppSession);  
        }

        /// <summary>
        /// Reads the assignee straight from the table. On failure it rolls back any transaction
        /// open on the shared DB and rethrows, so a caller's transaction is not left open.
        /// </summary>
        private int GetAsignedToId(int id)
        {
            if (DB == null)
                DB = AppSession.GetDBContext();

            int assignedToId = 0;
            try
            {
                // not using load() because CreatedById was returning 0 for root activities 
                string qry = string.Format("SELECT AssignedToId FROM [{0}] WHERE Id = {1}", TableName, id);
                assignedToId = Convert.ToInt32(DB.ExecScalar(qry));
            }
            catch
            {
                if (DB.HasTransaction)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return assignedToId;

        }

        public override bool Delete(int id)
        {

            int assignedToId = GetAsignedToId(id);
            // The group check applies only when the row is assigned to someone other than the
            // current user and the user has a non-empty UserGroup. If so, the assignee must be in
            // that group; with no group, any activity may be deleted.
            if (assignedToId != 0 && assignedToId != AppSession.AOId && AppSession.UserGroup != null && AppSession.UserGroup.Count() > 0)
            {
                if (!AppSession.UserGroup.Contains(assignedToId))
                {
                    throw new Exception(ValidationErrors.UserGroupInvalid);
                }
            }
            // Replaces the shared context unconditionally, so the transaction below is opened on a
            // fresh connection.
            DB = AppSession.GetDBContext();
            bool result = false;

            Activity data = Load(id);

            try
            {
                DB.OpenConnection(); 
                // A single transaction covers the child deletes and the master delete. A failure
                // in any of them rolls back the rest before the exception is rethrown.
                DB.StartTransaction();

                // With table Activity and id 12 the first use becomes "delete from Activity where
                // RecurrenceMasterId = 12". Both child sets are removed before base.Delete removes
                // the master.
                string qry = "delete from {0} where {1} = {2}";

                // delete recurrence records 
                DB.ExecScalar(string.Format(qry, this.TableName, "RecurrenceMasterId", id));

                // delete invitee records 
                DB.ExecScalar(string.Format(qry, this.TableName, "InviteeMasterId", id));

                // delete master record
                base.Delete(id);

                if (DB.HasTransaction)
                    DB.CommitTransaction();

                result = true;
            }
            catch
            {
                if (DB.HasTransaction)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return result;
        }

        /// <summary>
        /// Returns ActivityType object from enum, which is primary name/id 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public ActivityType GetActivityType(ActivityTypeEnum type)
        {
            return ActivityBaseHelper.GetActivityType(type, AppSession); 
        }

        /// <summary>
        /// Closes every past event up to the server time; unlike Save, no id is passed, so the call
        /// is not limited to one record.
        /// </summary>
        public override void RunPreProcessingRoutines()
        {
            if (DB == null)
                DB = AppSession.GetDBContext();
            try
            {
                DateTime now = AppSession.GetServerDateTime();
                string qry = string.Format("EXEC sp_ClosePastEvents_AOW {0}", DBFunc.FixDate(now));
                DB.ExecNonQuery(qry);
            }
            finally { DBFunc.HandleCloseConnection(DB); }
        }

        /// <summary>
        /// Returns an Id that can be edited. For all recurrence records, return the master record
        /// </summary>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public int GetEditableActivity(int activityId)
        {
            // An id of 0 short-circuits to 0 without touching the database.
            if (activityId == 0)
                return 0;

            DB = AppSession.GetDBContext();

            using (DB.Connection)
            {
                // ISNULL picks the recurrence master first, then the invitee master, then the row
                // itself. A recurrence copy 50 of master 10 yields 10; a standalone row 50 yields
                // 50.
                string qry = string.Format("SELECT top 1 isnull(RecurrenceMasterId, isnull( InviteeMasterId, Id)) as Exp1 FROM Activity WHERE Id = {0}",
                activityId);

                return Convert.ToInt32(DB.ExecScalar(qry));
            }
        }

        public override Activity Load(int id)
        {
            // RecurrenceSettings is filled only when the JSON column has content; otherwise it
            // keeps whatever base.Load left in it.
            Activity data = base.Load(id);   // this will eventually call apply data conversion 

            // now converting json to native object.  
            if (!String.IsNullOrEmpty(data.RecurrenceSettingsJson))
                data.RecurrenceSettings = JsonHelper.ToObjectAuto<ScheduleRecurrence>(data.RecurrenceSettingsJson);

            return data;
        }

        public bool CheckIfSendEmail()
        {
            // Sending is the default. A preference whose NCPreferenceID is 0 is treated as not
            // configured, so only a stored preference can turn it off.
            bool sendEmail = true;
            CompanyPrefService prefService = new CompanyPrefService(AppSession);
            CompanyPref pref = prefService.Load("ActivitySendEmailOnCreate");
            if (pref.NCPreferenceID != 0)
                sendEmail = prefService.GetPrefValue(pref, typeof(bool));

            return sendEmail;  
        }      

        public void SendActivityEmail(ActivityBase data)
        {
            UserService service  = new UserService(AppSession);
            string assignedToEmail = service.GetEmail(data.AssignedToRef.Id);

            // The detail link is built from the site URL and template with the activity id and the
            // numeric BaseType.
            string url = string.Format(SystemVariables.SiteUrl + SystemConsts.ActvityDetailUrlTemplate, data.Id, (int)data.BaseType);

            if (!String.IsNullOrEmpty(assignedToEmail))
            {
                // qeue the email sending in parallel 
                SessionInfo def = AppSession;
                // Fully qualified because FenneNix defines its own Task class, which would
                // otherwise be picked here.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    EmailSender sender = new EmailSender(def);
                    string subject = string.Format(EmailMsgs.AssignedActivitySubject, data.Subject);

                    string body = string.Format(EmailMsgs.AssignedActivityBody, data.Subject, url);
                    sender.Send(assignedToEmail, subject, body);
                });
            }
        }

        #region Calendar Support

        /// <summary>
        /// Assumes that the dates are always non-converted
        /// </summary>
        /// <param name="id"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="isAllDay"></param>
        public void UpdateEvent(int id, DateTime start, DateTime end, bool isAllDay)
        {
            if (DB == null)
                DB = AppSession.GetDBContext();

            try
            {
                // Start and end are converted to storage time here, and the server time and user
                // name are passed to the procedure along with the all-day flag.
                string qry = string.Format(" sp_UpdateEventFromUI_ELVODEX {0},{1},{2},{3},{4},{5}", id,
                            DBFunc.FixDate(AppSession.GetSaveDateTime(start)), DBFunc.FixDate(AppSession.GetSaveDateTime(end)), 
                            DBFunc.FixBool(isAllDay), DBFunc.FixDate(AppSession.GetServerDateTime()), DBFunc.FixString(AppSession.UserName, false));

                // if past date events, closing them right away 

                qry += string.Format( ";EXEC sp_ClosePastEvents_AOW {0},{1}", DBFunc.FixDate(AppSession.GetServerDateTime()), id);


                // Both statements were joined with a semicolon, so one ExecNonQuery updates the
                // event and then closes it if it is now past.
                DB.ExecNonQuery(qry);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
        /// <summary>
        /// Saves master, invitee and recurrence
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public Activity SaveEvent(Activity activity)
        {
            // A fresh context is opened and a transaction started before this.Save. Save sees DB
            // as non-null and reuses it, so the master write joins the same transaction.
            DB = AppSession.GetDBContext();
            try
            {
                DB.OpenConnection();
                // starting a transaction because there are multiple save calls 
                DB.StartTransaction();
                activity = this.Save(activity);

                // Temporarily revert dates back to display. We'll convert them back 
                // to db format in individual save statements for Recurrence
                ConvertDatesToDisplay(activity);

                // Invitees must be saved before recurrence, because SaveRecurrence lists the
                // invitee copies and creates a recurrence copy for each of them as well.
                SaveInvitees(activity);
                SaveRecurrence(activity);

                if (DB.HasTransaction)
                    DB.CommitTransaction();
            }
            catch
            {
                if (DB.HasTransaction)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return activity;
        }

        public bool checkIfClosed(int activityId)
        {
            DB = AppSession.GetDBContext(); 
            using (DB.Connection)
            {
                // Returns false when no row matches; otherwise any nonzero IsClosed value counts
                // as closed.
                string qry = " select top 1 IsClosed from Activity where Id = " + activityId;
                object val  = DB.ExecScalar(qry);
                if (val == null)
                    return false;

                return (Convert.ToInt16(val) != 0);
            }
        }

        /// <summary>
        /// Keeps one copy of the master per invitee, linked through InviteeMasterId. Copies for
        /// people no longer invited are deleted, and the rest are created or updated.
        /// </summary>
        private void SaveInvitees(Activity master)
        {
            // if no invitees, then delete all records 
            string usedInviteesIds = string.Empty;
            if (master.Invitees != null && master.Invitees.Count() > 0)
            {
                // remove owner of the activity 
                master.Invitees.RemoveAll(x => x.id == master.AssignedToRef.Id);

                // Invitees 3 and 7 produce "3,7" for the NOT IN clause below.
                usedInviteesIds = string.Join(",", master.Invitees.Select(i => i.id));
            }

            // delete all nonused invitee records from activities table. Unused delete cascades down to cal
            string qry = string.Format(" Delete from {0} where InviteeMasterId = {1}", TableName, master.Id);
            // With a null or empty invitee list no exclusion is added, so every invitee copy of
            // this master is deleted.
            if (usedInviteesIds.Length > 0)
                qry += string.Format(" and AssignedToId not in ({0})", usedInviteesIds);

            DB.ExecNonQuery(qry);

            // A null list stops after the delete; an empty list continues but the loop has nothing
            // to process.
            if (master.Invitees == null)
                return;

            // create/update master duplicate records for each invitee 
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, FilterValueArray = master.Id.ToString(), PropertyName = "InviteeMasterId",
                Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt});

            // The IsNull operator keeps recurrence copies out, so only direct invitee copies are
            // matched.
            filters.Add(new FilterField { IsHidden = true, FilterValueArray = master.Id.ToString(), PropertyName = "RecurrenceMasterId",
                Operator = FilterOpEnum.ncIsNull, FieldType = DataTypeEnum.ncInt});

            var existing = this.List(filters);

            // Left-joins each invitee to existing copies on assignee id. An invitee without a copy
            // yields one item with A null; one with several copies yields one item per copy.
            var updateSet = master.Invitees.GroupJoin(existing, i => i.id, a => a.AssignedToRef.Id, (i, gj) => new { I = i, A = gj }).SelectMany(a => a.A.DefaultIfEmpty(), (a, sub) => new { I = a.I, A = (sub == null ? null : sub) });

            foreach (var item in updateSet)
            {
                // create an activity data record for each invitee  
                // if necessary, too 
                Activity inviteeData = new Activity();

                int assignedTo = item.I.id;
                int activityId = 0;
                // An existing copy's id is reused so the save updates it. Otherwise the id stays
                // 0, the same value SaveRecurrence uses for the rows it creates.
                if (item.A != null)
                    activityId = item.A.Id;       // set it to any activity 

                // copy common properties 
                ReflectionHelper.CopyCommonProperties(master, inviteeData);

                inviteeData.Id = activityId;
                // The copy is detached from any recurrence and keeps only the link to its master
                // and its own assignee.
                inviteeData.RecurrenceMasterId = null;
                inviteeData.InviteeMasterId = master.Id;
                inviteeData.AssignedToRef = new EntityRef { Id = assignedTo };
                inviteeData.RecurrenceSettingsJson = string.Empty;
                inviteeData.IsRecurring = false;

                // SaveEvent turned the master's dates back to display form, and the copy inherited
                // them, so they are converted to storage form again before saving.
                ConvertDatesToDB(inviteeData);

                // save the activity: SAVE CAN'T HAVE TRANSACTION 
                base.Save(inviteeData);
            }
        }

        /// <summary>
        /// Rebuilds the future occurrences of a recurring event for the owner and for every invitee
        /// copy. Each occurrence keeps the master's time of day, reminder offset and duration.
        /// </summary>
        private void SaveRecurrence(Activity activity)
        {
            // use this to save dates because we're setting the time manually 
            bool computerReminder = activity.IsAlarmed;
            TimeSpan reminderSpan = new TimeSpan();
            if (computerReminder)
                reminderSpan = activity.ReminderDateTime.Value - activity.DueDate;

            // Requires EndDate to have a value. A 09:00 to 10:00 event gives a one-hour duration
            // that is reapplied to each occurrence.
            TimeSpan eventDuration = activity.EndDate.Value - activity.DueDate;

            //first, delete existing subsequent dated recurrence records 
            string qry = string.Format(" Delete from {0} where RecurrenceMasterId = {1} AND DueDateTime > {2}", TableName, activity.Id,
                DBFunc.FixDate(AppSession.GetServerDateTime()));

            // Runs even when the activity is not recurring, so switching recurrence off removes
            // the future copies. Copies dated at or before the server time are kept.
            DB.ExecNonQuery(qry);

            if (activity.IsRecurring && activity.RecurrenceSettings != null)
            {

                List<Activity> masterTable = new List<Activity>();

                // just add master record
                Activity master = new Activity();
                ReflectionHelper.CopyCommonProperties(activity, master);
                // The template gets Id 0 so it does not clash with the master; the master itself
                // is not saved again here.
                master.Id = 0;
                masterTable.Add(master);


                // Invitee or recurrence records don't need recurrence records
                List<FilterField> filters = new List<FilterField>();
                filters.Add(new FilterField
                {
                    IsHidden = true,
                    FilterValueArray = activity.Id.ToString(),
                    PropertyName = "InviteeMasterId",
                    Operator = FilterOpEnum.ncEqualTo,
                    FieldType = DataTypeEnum.ncInt
                });

                filters.Add(new FilterField
                {
                    IsHidden = true,
                    FilterValueArray = activity.Id.ToString(),
                    PropertyName = "RecurrenceMasterId",
                    Operator = FilterOpEnum.ncIsNull,
                    FieldType = DataTypeEnum.ncInt
                });

                // Invitee copies are added as extra templates, so each recurring date gets one row
                // per owner and per invitee, each keeping its own assignee.
                masterTable.AddRange(this.List(filters));

                // Dates are generated from the user's current time, while the delete above used
                // the server time.
                List<DateTime> recurringDates = activity.RecurrenceSettings.GetRecurringDates(AppSession.GetUserCurrentDateTime());
                
                // now save each recurrence record
                foreach (DateTime date in recurringDates)
                {
                    foreach (Activity masterRecord in masterTable)
                    {
                        Activity recordToSave = new Activity();
                        ReflectionHelper.CopyCommonProperties(masterRecord, recordToSave);
                        // copy dates, because recurrence succeeding dates are calculated 
                        recordToSave.DueDate = date.Date + masterRecord.DueDate.TimeOfDay;

                        if (computerReminder)
                            recordToSave.ReminderDateTime = recordToSave.DueDate + reminderSpan;

                        recordToSave.EndDate = recordToSave.DueDate + eventDuration;
                        recordToSave.IsClosed = false;
                        // All copies point to the top-level activity, including those made from
                        // invitee templates, so GetEditableActivity and Delete find them through
                        // that id.
                        recordToSave.RecurrenceMasterId = activity.Id;
                        recordToSave.RecurrenceSettingsJson = String.Empty;
                        recordToSave.IsRecurring = false;
                        recordToSave.Id = 0;

                        // Okay! now convert the dates and save them, 
                        ConvertDatesToDB(recordToSave);
                        base.Save(recordToSave);

                    }
                }
            }
        }
        #endregion

        internal override void ApplyDataConversion(object data)
        {

            // Callers can set IgnoreDataConversion to read dates exactly as stored.
            if (IgnoreDataConversion) return;
            // Probably not in GetAll clause 
            ConvertDatesToDisplay((Activity)data); 
        }

        private void ConvertDatesToDB(Activity data)
        {
            ActivityBaseHelper.ConvertDatesToDB(data, AppSession);
        }
        private void ConvertDatesToDisplay(Activity activity)
        {
            ActivityBaseHelper.ConvertDatesToDisplay(activity, AppSession);
        }
    }

}
