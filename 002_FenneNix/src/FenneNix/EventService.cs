/*
 * Saves event activities to the "Activity" table, validating that the start does not come after
 * the end and forcing all-day events to span their whole day. After the base save it runs a stored
 * procedure with the server time and the saved record's Id, then closes the connection. Display
 * conversion and import preparation are handed to ActivityBaseHelper with the current session.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using FenneNix.Resources;

    public class EventService : DataServiceAttributes<Event>
    {
        public EventService(SessionInfo session)
            : base(session, "Activity", "Id", RecordTypeEnum.Event,true)
        {
        }

        public override Event Save(Event data)
        {
            // When EndDate is null the lifted comparison is false, so the check passes.
            if (data.DueDate > data.EndDate)
                throw new Exception(ValidationErrors.EndDateEqualOrGreaterThenStartDate);

            if (data.IsAllDay)
            {
                // Start Date = Date with Zero Time
                // End Date - Date with 23:59 Time
                data.DueDate = data.DueDate.Date;
                // Any end time is moved to 23:59 of its day; a null EndDate takes DueDate's day
                // instead.
                data.EndDate = (data.EndDate ?? data.DueDate).Date.AddMinutes(-1).AddDays(1);
            }

            ActivityBaseHelper.PreparForSave(data, this);

            // The context is obtained lazily, so the stored-procedure call below always has one.
            if (this.DB == null)
                this.DB = AppSession.GetDBContext();

            try
            {
                // The returned record supplies the Id passed to the procedure.
                data = base.Save(data);

                string sql = string.Format("EXEC sp_ClosePastEvents_AOW {0},{1}",
                    DBFunc.FixDate(AppSession.GetServerDateTime()),
                    data.Id);
                DB.ExecNonQuery(sql);
                return data;
            }
            finally
            {
                // Runs even when the save or procedure throws, so the connection is released
                // either way.
                DBFunc.HandleCloseConnection(DB);
            }
        }

        internal override void ApplyDataConversion(dynamic data)
        {
            // When the flag is set, dates stay in their stored form.
            if (IgnoreDataConversion)
                return;

            ActivityBaseHelper.ConvertDatesToDisplay(data, AppSession);
        }

        public override void PrepareDataBeforeSaveOnImport(Event data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            ActivityBaseHelper.PrepareDataBeforeSaveOnImport(data, AppSession);
        }

        public override void PrepareDataBeforeImport(Event data)
        {
            ActivityBaseHelper.ApplyRules(data, AppSession);
        }
    }
}
