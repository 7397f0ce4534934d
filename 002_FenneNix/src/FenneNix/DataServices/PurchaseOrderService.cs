/*
 * Data service for purchase orders stored in tblPO and keyed by POID. A hidden default filter
 * restricts records to this service's record type. Save wraps the base save with exchange-rate,
 * calculation and stored-procedure steps, then runs UpdateStatus, which picks a status row by
 * closed state, approval and current status. Delete refuses filled orders and clears dependency
 * and reorder-analysis references before deleting. It then runs alerts on a background task. Save
 * and UpdateStatus reuse a DB context the caller already set, while Delete, GetPOsToReceive,
 * GetAllPOFromVendor and IsDropShip always replace the shared DB field with a new one from the
 * session.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using FenneNix.Resources;

namespace FenneNix
{
   
   public class PurchaseOrderService:DataServiceAttributes<PurchaseOrder>
   {
      public PurchaseOrderService(SessionInfo session)	: base(session,"tblPO","POID",RecordTypeEnum.PurchaseOrder, false)
      {
         // The null check keeps any filters already present and only creates the list when there
         // is none.
         if (DefaultFilters == null)
         {
            DefaultFilters = new List<FilterField>();
         }
          // Adds a hidden equality filter on TranType, using the integer value of this service's
          // RecordType.
          DefaultFilters.Add(new FilterField {IsHidden = true, Operator = FilterOpEnum.ncEqualTo, PropertyName = "TranType" , FilterValueArray = ((int)RecordType).ToString(), FieldType = DataTypeEnum.ncInt});
      }

       public override bool Delete(int id)
       {
           // The order is loaded before anything is deleted so that the alert task still has the
           // full object afterwards.
           PurchaseOrder po = Load(id);

           FilledStatusEnum percentReceieved = FilledStatusEnum.None;
           DB = AppSession.GetDBContext();
           using (SqlConnection connection = DB.Connection)
           {
               string sql = string.Format(@"exec sp_GetPOFilledStatus_ELVODEX {0},{1}", id, ((int)RecordType));
               // The stored procedure result is converted to FilledStatusEnum. Any value other
               // than None stops the delete here, before any row has been touched.
               percentReceieved = (FilledStatusEnum)Convert.ToInt32(DB.ExecScalar(sql));
           }
           if (percentReceieved != FilledStatusEnum.None)
           {
               throw new Exception(ValidationErrors.POCannotDeleteWhenFilled);
           }

           // Rows in tblDependency whose source is this order are deleted.
           // ReorderAnalysisResultItem rows that point at it have their document fields set to
           // null, and both happen before the order itself is deleted.
           using (SqlConnection connection = DB.Connection)
           {
               DB.ExecNonQuery(string.Format(@"DELETE FROM [tblDependency]  " +
                                             @"WHERE [SourceID] = {0} " +
                                             @"AND [SourceTranType] = {1} ",
                                             id, (int)RecordType));
               DB.ExecNonQuery(string.Format(@" UPDATE ReorderAnalysisResultItem SET DocNo = null, TranType = null, LineNoId = null , DocQuantity = null" +
                                             @" WHERE [DocNo] = {0} " +
                                             @" AND [TranType] = {1} ",
                                             id, (int)RecordType));
           }

           var re = Delete(po, id, id);
           // The background task runs after this method returns, so it gets its own copy of the
           // session's common properties. The caller does not wait for the task, and exceptions
           // inside it are not passed back to the caller.
           var sessionClone = AppSession.CopyCommonProperties<SessionInfo, SessionInfo>(new SessionInfo());
           Task.Factory.StartNew(() =>
           {
               var svc = new AlertService(sessionClone);
               svc.ProcessAlert<PurchaseOrderBase>(po, RecordType, RunAlertAfterEnum.Delete);
           });

           return re;
       }

      /// <summary>
      /// usedDBProvided records whether the caller already set DB. RunAfterSaveProcs runs only when
      /// this method created the context itself.
      /// </summary>
      public override PurchaseOrder Save(PurchaseOrder data)
      {
         var usedDBProvided = false;
         // Captured before base.Save so RunAfterSaveProcs receives the state the document had
         // before saving.
         var isNew = data.IsNew;
         if (DB == null)
         {
            DB = AppSession.GetDBContext();
         }
         else
         {
            usedDBProvided = true;
         }

         try
         {
            data.UpdateExhcnageRateIfNecessary(DB);
            // Calculate runs before PrepareDocForSave and base.Save, and only in normal save mode.
            if (RunSaveSubFunc())
            {
               data.Calculate();
            }

            data.PrepareDocForSave();
            data = base.Save(data);

            data.UpdatePromiseDateIfNecessary(DB);
            data.UpdateItemsIsClearedIfNecessary(DB);

            if (RunSaveSubFunc())
            {
               // The stored procedure runs after the line-level updates. UpdateStatus is then
               // called with the forced flag, so it re-evaluates status and counts lines from the
               // database.
               DB.ExecNonQuery(String.Format("EXEC sp_UpdatePOVariables {0},{1}", data.DocNo, (int)data.TranType));

               UpdateStatus(data, true);
            }


            if (!usedDBProvided)
            {
                data.RunAfterSaveProcs(isNew);
            }
         }
         finally
         {
            // Runs on success and on failure, closing the connection and returning the document to
            // its display form.
            DB.HandleCloseConnection();
            data.PrepareDocForDisplay();
         }

         return data;
      }

       /// <summary>
       /// Sub-steps run only in SaveModeEnum.Normal, and functionName does not affect the result.
       /// </summary>
       internal override bool RunSaveSubFunc(string functionName = "")
       {
           return SaveMode == SaveModeEnum.Normal;
       }

      /// <summary>
      /// Re-evaluates status only when there is no status, the status type is at most Sent, or the
      /// update is forced. When forced, the line count comes from the database instead of the
      /// in-memory LineItems.
      /// </summary>
      public void UpdateStatus(PurchaseOrder data, bool updateAfterLinkedDocSaveOrDelete = false)
      {
         if (DB == null) DB = AppSession.GetDBContext();
         try
         {
            if ((data.StatusRef == null || data.StatusType <= StatusTypeEnum.Sent) || updateAfterLinkedDocSaveOrDelete)
            {
               var svc = new DocStatusService(AppSession);
               svc.DB = DB;
               var item_count = data.LineItems.Count;

               if (updateAfterLinkedDocSaveOrDelete)
               {
                  item_count = GetLineCount(data.DocNo);
               }

               // {0} is filled with the chosen StatusTypeEnum value. Among active matching rows,
               // the one with the lowest displayorder is used.
               var sql = "SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId=6 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
               var is_closed = false;

               if (item_count > 0)
               {
                  // Asked only when there are lines. A nonzero result means closed, while zero or
                  // null leaves is_closed false.
                  var r = DB.ExecScalar(String.Format(" sp_IsPurchaseOrderClosed_ELVODEX {0}, {1} ", data.DocNo, (int)data.TranType));
                  if (r != null)
                  {
                     is_closed = (Convert.ToInt32(r) == 0 ? false : true);
                  }
               }

               // A closed order gets the Closed status unless _ForceReopen is set.
               if ((((is_closed) && !(data._ForceReopen)))) /* Closed */
               {
                  sql = String.Format(sql, (int)StatusTypeEnum.Closed);

                  data.IsClosed = true;
               }
               else
               {
                  // Without a forced update, an order that already has a status and is not closed
                  // keeps that status. The method returns without resetting _ForceReopen.
                  if (data.StatusRef != null && (!data.IsClosed && !updateAfterLinkedDocSaveOrDelete))
                  {
                     return;
                  }

                  data.IsClosed = false;

                  // No lines gives OpenRecurring, and an approved order with no status or a type
                  // below Received gives Received. For example, on a forced update with 3 lines, a
                  // zero close result, approval and current type Closed, the result is Received
                  // and IsClosed becomes false.
                  if (item_count == 0) /* Unfilled */
                  {
                     sql = String.Format(sql, (int)StatusTypeEnum.OpenRecurring);
                  }
                  else
                  {
                     if (data.IsApproved && (data.StatusRef.IsNullOrZero() || data.StatusType < StatusTypeEnum.Received))
                     {
                        sql = String.Format(sql, (int)StatusTypeEnum.Received);
                     }
                     else
                     {
                        if (data.IsApproved && !data.StatusRef.IsNullOrZero() &&
                            data.StatusType == StatusTypeEnum.Closed)
                        {
                           sql = String.Format(sql, (int)StatusTypeEnum.Received);
                        }
                        else
                        {
                           // An unapproved order with no status gets OpenRecurring. Otherwise the
                           // existing status is kept.
                           if (data.StatusRef.IsNullOrZero())
                           {
                              sql = String.Format(sql, (int)StatusTypeEnum.OpenRecurring);
                           }
                           else
                           {
                              return;
                           }
                        }
                     }
                  }
               }
               data._ForceReopen = false;

               // An active status row for the chosen type must exist. With none, s is null and the
               // next line throws.
               var s = svc.List(sql).FirstOrDefault();
               data._statusRef = new EntityRef {Id = s.Id, Name = s.Name};
               data.StatusType = s.StatusType;

               // Writes StatusRef and IsClosed separately, setting only these two fields on the
               // stored row.
               UpdateSingle(data.DocNo, s.Id, "StatusRef");
               UpdateSingle(data.DocNo, data.IsClosed, "IsClosed");
            }
         }
         finally
         {
            // Also runs on the early returns above.
            DB.HandleCloseConnection();
         }
      }

      public override PurchaseOrder Load(int docNo)
      {
         return base.Load(docNo);
      }

      /// <summary>
      /// Loads the order and its items, then rebuilds ShipAddress. For a drop-ship order it copies
      /// the drop-ship address, and otherwise the address of the matching location. If no location
      /// matches, ShipAddress stays as loaded.
      /// </summary>
      public PurchaseOrder LoadAll(int docNo)
      {
         var data = Load(docNo);
         data.IsNew = false;
         data.AppSession = AppSession;
         data.LoadItems();

        if (data.IsDropShip)
        {
            data.DropShipAddress.CopyCommonProperties(data.ShipAddress);
        }
        else if (data.LocationRef != null)
        {
            var locService = new LocationService(AppSession);
            // Lists every location and filters the results in memory by id.
            var address = locService.List().Where(l => l.Id == data.LocationRef.Id).FirstOrDefault();
            if (address != null)
            {
                address.CopyCommonProperties(data.ShipAddress);
            }
        }
        return data;
      }

      internal int GetLineCount(int docNo)
      {
         // Uses whatever DB the caller has set and does not create one. Placeholder {0} is the
         // document number and {1} is the record type.
         return Convert.ToInt32(DB.ExecScalar(String.Format("SELECT COUNT(*) AS Expr1 FROM tblPOItem WHERE POITranID ={1} AND POIPOID = {0}",docNo.ToString(), ((int)RecordType).ToString())));
      }

      /// <summary>
      /// A missing vendor id, and a missing or empty PO array, are each passed to the procedure as
      /// SQL null. For example, POs [12, 15] become "12,15", which is passed through
      /// DBFunc.FixString.
      /// </summary>
      public List<OrderToFill> GetPOsToReceive(int? vendorid, int[] POs = null)
      {
          var result = new List<OrderToFill>();
          DB = AppSession.GetDBContext();
          using (SqlConnection connection = DB.Connection)
          {
              string clause = string.Empty;
              if (POs != null)
              {
                  clause = string.Join(",", POs);
              }
              string sql = string.Format(@"EXEC sp_GetPurchaseOrderToReceive_ELVODEX {0},{1}",
                                         vendorid.HasValue ? vendorid.Value.ToString() : "null",
                                         string.IsNullOrEmpty(clause)? "null" : DBFunc.FixString(clause));

              using (var dr = DB.ExecReader(sql))
              {
                  while (dr.Read())
                  {
                      result.Add(new OrderToFill
                      {
                          DocNo = dr.DBInt32Value("SOILSOID"),
                          TranType = (RecordTypeEnum)dr.DBInt32Value("SOILSOTranTypeID"),
                          PromiseDate = dr.DBDateValue("SOILSOIDShipDate", DateTime.MaxValue),
                          Date = dr.DBDateValue("POOrderDate", DateTime.MaxValue)
                                 
                      });
                  }
              }
          }

          return result;
      }

       public int[] GetAllPOFromVendor(int vendorId)
       {
           var list = new List<int>();

           // Matches on vendor only, with no transaction type condition, and returns ids in reader
           // order.
           string sql = string.Format(@"select poid from [tblPO] where {0} = povendorid", vendorId);
           DB = AppSession.GetDBContext();
           using (SqlConnection connection = DB.Connection)
           {


               using (var dr = DB.ExecReader(sql))
               {
                   while (dr.Read())
                   {
                       list.Add(dr.DBInt32Value("POID"));
                   }
               }
           }

           return list.ToArray();
       }

    /// <summary>
       /// Check if a purchase order is a Drop Ship order or not
       /// </summary>
       /// <param name="poNo">Purchase Order Number</param>
       /// <returns>True if it is a Drop Ship order, otherwise returns false</returns>
       public bool IsDropShip(int poNo)
       {
           DB = AppSession.GetDBContext();
           using (SqlConnection connection = DB.Connection)
           {
               // The order counts as drop ship when a matching row has a non-null POCustomerID. A
               // nonzero count returns true.
               string sql = string.Format(@"SELECT  count (*)  FROM [tblPO] WHERE POTranID = {0} and POID  = {1} and not POCustomerID is null", 6, poNo);
               return Convert.ToInt32(DB.ExecScalar(sql)) != 0;
           }
       }



   }
}
