/*
 * Stores per-record-type caption overrides in the CustomCaption table. Reads filter by record
 * type. Save matches rows on the record type and property key together, so callers never need the
 * row Id, and an empty caption removes the override instead of storing it. DeleteAll clears every
 * override of one record type with a single delete statement.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class CustomCaptionService : DataServiceAttributes<CustomCaption>
    {
        public CustomCaptionService(SessionInfo session) : base(session, "CustomCaption", "Id", RecordTypeEnum.None, true)
        {
        }

        public List<CustomCaption> GetCustomCaptions(RecordTypeEnum recordType)
        {
            List<FilterField> filters = new List<FilterField>();

            filters.Add(new FilterField
            {
                PropertyName = "RecordType",
                FieldType = DataTypeEnum.ncInt,
                FilterValueArray = ((int)recordType).ToString()
            });

            return this.List(filters, null);
        }

        /// <summary>
        /// Looks up an existing row with the same RecordType and PropertyKey. If one exists, it
        /// deletes that row when Caption is null or empty and saves otherwise. If none exists, only
        /// a non-empty caption is inserted. The data object is returned in every case, even when
        /// nothing was written.
        /// </summary>
        public override CustomCaption Save(CustomCaption data)
        {
            List<FilterField> filters = new List<FilterField>();

            filters.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = "RecordType",
                FieldType = DataTypeEnum.ncInt,
                FilterValueArray = ((int)data.RecordType).ToString()
            });

            filters.Add(new FilterField
            {
                 IsHidden = true,
                PropertyName = "PropertyKey",
                FieldType = DataTypeEnum.ncString,
                FilterValueArray = data.PropertyKey
            });

            CustomCaption existing = this.List(filters, null).FirstOrDefault();

            if (existing != null)
            {
                // Copying the existing Id makes the delete or save act on that row rather than
                // adding a duplicate.
                data.Id = existing.Id;
                if (string.IsNullOrEmpty(data.Caption))
                {
                    this.Delete(data.Id);
                }
                else
                {
                    base.Save(data);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(data.Caption))
                {
                    base.Save(data);
                }
            }

            return data;
        }

        public void DeleteAll(RecordTypeEnum rType)
        {
            DBConn cnn = AppSession.GetDBContext();
            using (cnn.Connection)
            {
                // The enum is cast to int before interpolation, so the statement holds a plain
                // number such as recordType = 3.
                string script = $"delete from CustomCaption where recordType = {(int)rType}";
                cnn.ExecNonQuery(script);
            }


        }

    }
}
