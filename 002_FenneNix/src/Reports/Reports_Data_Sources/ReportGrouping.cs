/*
 * Assembles a report grouping's data sources. Each linked report source becomes a data source in
 * run order, and entity-reference columns pull in further data sources. The result is cached in
 * two layers. A system-level snapshot keyed by language, tenant and grouping is rebuilt only on a
 * miss and copied on every hit. Tenant columns are then added to that copy, and the finished group
 * is cached under a second key. GetPrimaryTypes reads, for each grouping, the record types of its
 * first-run source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{

    public class ReportGrouping : IAORecord
    {
        public ReportGrouping()
        {
            this.DataSources = new List<ReportDataSource>();
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public short DisplayOrder { get; set; }

        public string RoleGroup { get; set; }

        /// <summary>
        /// DataSources is left out of loading; BuildDataSources fills it.
        /// </summary>
        [NCExcludeFromLoad]
        public List<ReportDataSource> DataSources { get; set; }

        public bool IsActive { get; set; }
    }

    public class ReportGroupingPrimaryTypes
    {
        public int ReportGroupingId { get; set; }  
        public List<RecordTypeEnum> PrimaryTypes { get; set; }
    }

    public class ReportGroupingService : DataServiceNonFields<ReportGrouping>
    {
        public ReportGroupingService(SessionInfo session) : base(session, "refReportGrouping", "Id", false)
        {
        }

        public ReportGrouping BuildDataSources(int reportGroupId)
        {
            // look in cache for value

            string lang = ReflectionHelper.GetSupportedLanguage();
            // This key holds the finished group with tenant columns included, so a hit skips all
            // the work below.
            string cacheListKey = $"TentantReportGrouping-{AppSession.TenantId}-{reportGroupId}-{lang}";
            ReportGrouping cachedValue = (ReportGrouping)CacheManager.GetCache(cacheListKey);
            if(cachedValue != null)
            { return cachedValue; }

            ReportGrouping group = this.Load(reportGroupId);
            // The snapshot under this key is filled only with System columns; tenant columns are
            // always added afterwards to a copy.
            string cacheKey = string.Format("{0}-{1}-{2}-{3}", lang, AppSession.TenantId, RecordTypeEnum.ReportGrouping, group.Id);
            //look in cache for cacheData
            cachedValue = (ReportGrouping)CacheManager.GetCache(cacheKey);
            ReportDataSourceHelper helper = new ReportDataSourceHelper(AppSession);
            if (cachedValue == null)
            {            
                ReportSourceGroupingService reportSourceGroupingService = new ReportSourceGroupingService(AppSession);
                ReportSourceService reportSourceService = new ReportSourceService(AppSession);
                List<FilterField> filters = new List<FilterField>();
                filters.Add(new FilterField() { IsHidden = true, FieldName = "ReportGroupingId", FilterValueArray = group.Id.ToString() });

                //get the report sources
                var allSource = reportSourceGroupingService.List(filters);

                // Run order matters here: a source can join only to one added before it, because
                // the lookup below searches group.DataSources as built so far.
                foreach (ReportSourceGrouping sourceGroup in allSource.OrderBy(o => o.RunOrder))
                {

                    var source = reportSourceService.Load(sourceGroup.ReportSourceId);
                    // Display order is one past the current count, giving 1, 2, 3 in run order;
                    // the display name comes from the RS_{id} resource, for example RS_4 for
                    // source 4.
                    ReportDataSource datasource = new ReportDataSource()
                    {
                        SourceId = source.Id,
                        JoinSQL = sourceGroup.CustomJoin,
                        JoinToSourceId = sourceGroup.JoinToSourceId,
                        Types = source.Types,
                        PointerSQL = source.PointerSQL,
                        DisplayOrder = group.DataSources.Count + 1,
                        DisplayName = ResourceHelper.GetResourceString(string.Format("RS_{0}", source.Id), typeof(Resources.ClassNames)),
                        JoinType = sourceGroup.JoinType
                        
                    };

                    if (datasource.JoinToSourceId != 0)                      
                    {
                        // If the target is not present yet, no join entry is recorded. For
                        // example, RunOrder 1 = source 5 and RunOrder 2 = source 7 joining 5 gives
                        // a key of "5|" plus source 5's Key, with a null value.
                        IEnumerable<ReportDataSource> joinDs = group.DataSources.Where(s => s.SourceId == datasource.JoinToSourceId);

                        if (joinDs.Count() != 0)
                        {
                            datasource.Joins.Add($"{datasource.JoinToSourceId}|{joinDs.First().Key}", null);
                        }
                    }

                    group.DataSources.Add(datasource);
                    //  build the columns from the Types

                    
                    helper.BuildColumns(datasource, CacheDataEnum.System);
                }


                //check to see if there are any joins that reference other Types.
                List<ReportDataSource> newSourceList = new List<ReportDataSource>();
                 // Iterating a copy lets new data sources be added to group.DataSources inside the
                 // loop without breaking enumeration; sources added in this loop are not scanned
                 // themselves.
                 newSourceList.AddRange(group.DataSources);
                foreach (ReportDataSource ds in newSourceList)
                {
                    foreach (var col in ds.Columns.Where(c => c.ParentDataType == "EntityRef"))
                    {
                        NCJoinField ncJoin = (NCJoinField)col.NCJoin;

                        // This query is deferred and re-evaluated at Count and First, so a data
                        // source created for an earlier column is found by later columns of the
                        // same record type.
                        var source = group.DataSources.Where(d => d.HasType(ncJoin.RecordType));

                        // Columns whose join has no record type are only logged and skipped.
                        if (ncJoin.RecordType == RecordTypeEnum.NcNotDefined)
                        {
                            Loggers.ApplicationLogger.Debug(" No RecordType for {0} in {1}", col.ParentProperty, ds.TableName);
                        }
                        else
                        {
                            if (source.Count() == 0)
                            {
                                var newDS = new ReportDataSource();
                                newDS.Types.Add(ncJoin.RecordType);

                                // The new source's join key pairs the referencing property with
                                // the referencing source's Key, and its value is the join
                                // attribute.
                                newDS.Joins.Add($"{col.ParentProperty}|{ds.Key}", col.NCJoin);
                                newDS.DisplayOrder = group.DataSources.Count + 1;
                                newDS.DisplayName = ReflectionHelper.GetResourceString(ncJoin.RecordType.ToString(),typeof(Resources.ClassNames));
                                group.DataSources.Add(newDS);
                                helper.BuildColumns(newDS, CacheDataEnum.System);
                            }
                            else
                            {


                                // When several sources carry the type, only the first one gets the
                                // join.
                                source.First().Joins.Add(string.Format("{0}|{1}", col.ParentProperty, ds.Key), col.NCJoin);
                            }
                        }
                    }
                }

                //MAke the ReportGrouping cacheable ?
                cachedValue = new ReportGrouping() { DisplayOrder = group.DisplayOrder, Id = group.Id, Name = group.Name};
                // The snapshot copies each data source's fields and makes fresh column objects
                // through CopyCommonProperties, so tenant columns later added to the working group
                // do not land in the cached column lists.
                foreach (ReportDataSource ds in group.DataSources)
                {
                    //create a copy of the report data source with only requied data for cacheing
                    ReportDataSource newds = new ReportDataSource()
                    {
                        JoinSQL = ds.JoinSQL, SourceId = ds.SourceId, TableName = ds.TableName,
                        JoinToSourceId = ds.JoinToSourceId, Types = ds.Types, Joins = ds.Joins, JoinType = ds.JoinType, PointerSQL = ds.PointerSQL,
                        DisplayName = ds.DisplayName, DisplayOrder = ds.DisplayOrder
                        
                    };
                    foreach (DataSourceColumn dsc in ds.Columns)
                    {
                        DataSourceColumn fc = new DataSourceColumn();
                        ReflectionHelper.CopyCommonProperties(dsc , fc);
                        
                        newds.Columns.Add(fc);
                    }
                    cachedValue.DataSources.Add(newds);
                }

                // Only the system-level snapshot is stored here; the group itself is stored under
                // the other key at the end.
                CacheManager.SetCache(cacheKey, cachedValue);
            }
            else
            {
                // On a snapshot hit, each cached data source and column is copied into the freshly
                // loaded group, so the tenant pass below changes only the copies.
                foreach (ReportDataSource ds in cachedValue.DataSources)
                {
                    //create a copy of the report data source with only requied data for cacheing
                    ReportDataSource newds = new ReportDataSource()
                    {
                        JoinSQL = ds.JoinSQL,
                        SourceId = ds.SourceId,
                        TableName = ds.TableName,
                        JoinToSourceId = ds.JoinToSourceId,
                        Types = ds.Types,
                        Joins = ds.Joins,
                        PointerSQL = ds.PointerSQL,
                        JoinType = ds.JoinType,
                        DisplayName = ds.DisplayName,
                        DisplayOrder = ds.DisplayOrder
                        
                    };
                    foreach (DataSourceColumn dsc in ds.Columns)
                    {
                        DataSourceColumn fc = new DataSourceColumn();
                        ReflectionHelper.CopyCommonProperties(dsc, fc);

                        newds.Columns.Add(fc);
                    }
                    group.DataSources.Add(newds);
                }

            }

            //we need to rebuild the columns for any data sources that were pulled from cache
            //the tenant columns like NCAbrevValuer, Fields, outbound mails
            foreach (ReportDataSource ds in group.DataSources)
            {
                // Every data source, whether just built or copied from the snapshot, gets its
                // tenant columns here before the whole group is cached.
                helper.BuildColumns(ds, CacheDataEnum.Tenant);

            }

            CacheManager.SetCache(cacheListKey, group);
            return group;
        }

      /// <summary>
      /// For each grouping that has links, returns the IncludedTypes of its lowest-RunOrder source;
      /// a tie on that RunOrder yields one entry per tied source.
      /// </summary>
      public  List<ReportGroupingPrimaryTypes> GetPrimaryTypes()
        {
            List<ReportGroupingPrimaryTypes> found = new List<ReportGroupingPrimaryTypes>();
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
              string sql = @" select G.ReportGroupingId, [IncludedTypes] as PrimaryTypes from [dbo].[refReportSource] R 
                        inner join (select P.ReportGroupingId, [ReportSourceId] from  [refReportSourceGrouping] as P 
                                        inner join (SELECT ReportGroupingId, MIN(RunOrder) AS MinRunOrder FROM refReportSourceGrouping 
                                         GROUP BY ReportGroupingId ) C
                                        on P.ReportGroupingId = C.ReportGroupingId and P.RunOrder = C.MinRunOrder) G
                        on G.ReportSourceId = R.[Id] ";
                var rdr = DB.ExecReader(sql);
                while (rdr.Read())
                {
                    var rec = new ReportGroupingPrimaryTypes() { ReportGroupingId = DBFunc.DBInt32Value(rdr, "ReportGroupingId", 0) };
                    var prTypes = DBFunc.DBStringValue(rdr, "PrimaryTypes", "");
                    // Entries must be numeric. Empty pieces are removed, so "3,,7" gives two
                    // types, while a name instead of a number throws at Convert.ToInt16, unlike
                    // ReportSourceService.Load, which accepts names.
                    rec.PrimaryTypes = prTypes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => (RecordTypeEnum)Convert.ToInt16(x)).ToList();
                    found.Add(rec);
                }

                rdr.Close();
            }
            return found;
        }
    }
}
