/*
 * Fills a report data source's column list from the data services of its record types, without
 * adding duplicate column keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class ReportDataSourceHelper
    {
        private SessionInfo _session;

        public ReportDataSourceHelper(SessionInfo session)
        {
            _session = session;
        }

        /// <summary>
        /// Skips None types, then gets the service for each remaining type, sets TableName and
        /// appends only columns whose Key is not already present. The first type to supply a key
        /// therefore wins, and TableName ends as the last type's table.
        /// </summary>
        public void BuildColumns(ReportDataSource source, CacheDataEnum cachedData)
        {
            foreach(var t in source.Types.Where(i => i != RecordTypeEnum.None).ToList())
            {
                var service = DataServiceHelper.GetService(t, _session);
                
                source.TableName = service.TableName;

                var columns = ((List<DataSourceColumn>)service.BuildDataSourceColumns(cachedData)).Where(
                    c => !source.Columns.Select(l => l.Key).Contains(c.Key)
                    );

                source.Columns.AddRange(columns);
            }

        }
    }
}
