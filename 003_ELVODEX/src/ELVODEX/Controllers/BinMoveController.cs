/*
 * Serves JSON endpoints for a bin-move screen. They look up source and destination bins, the items
 * in a bin and their lots or serials, page and render a posted list of move lines, remove one
 * line, and create the move. Each data call builds a new BinMoveModel and logs any exception. On
 * failure an endpoint returns either null lists or a Notification in place of its result. The
 * posted list of move lines is echoed back as JSON with each paging or delete response.
 */
using FenneNix;
using static FenneNix.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;



namespace  ELVODEX.Controllers 
{

  public class binMoveController : RenderToStringController
  {
    public ActionResult Index()
	{
      return View();
  } 
    /// <summary>
    /// Both lists stay null if the model throws, so the client gets ListTo and ListFrom as null;
    /// the Notification built in the catch is not part of the response.
    /// </summary>
    public JsonResult GetMetheBins_From_To(int id)
	{
		List<dynamic> listTo = null;
		List<dynamic> listFrom = null;
		try
		{
			BinMoveModel model = new BinMoveModel();
			listTo = model.GetBinToList(id);
			listFrom = model.GetBinFromList(id);
		}
		catch (Exception e)
		{
			ApplicationLogger.Error(e, e.Message);
			Notification notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
			notification.Layout = LayoutEnum.None;
		}
		return Json(new
		{
			ListTo = listTo,
			ListFrom = listFrom
		}, JsonRequestBehavior.AllowGet);
	}
	/// <summary>
	/// Follows the same pattern: on failure ItemList is returned as null and the exception is only
	/// logged.
	/// </summary>
	public JsonResult GetMeTheItems(int binid, int locationid)
	{
		List<dynamic> itemList = null;
		try
		{
			BinMoveModel model = new BinMoveModel();
			itemList = model.GetListItem(binid, locationid);
		}
		catch (Exception e)
		{
			ApplicationLogger.Error(e, e.Message);
			Notification notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
			notification.Layout = LayoutEnum.None;
		}
		return Json(new
		{
			ItemList = itemList
		}, JsonRequestBehavior.AllowGet);
	}
	/// <summary>
	/// On failure lotSerialList comes back null, using the same log-and-continue handling as the
	/// other lookups.
	/// </summary>
	public JsonResult GetMeLotOrSerial(int itemid, int binid)
	{
		List<dynamic> LotSerialList = null;
		try
		{
			BinMoveModel model = new BinMoveModel();
			 LotSerialList = model.GetLotOrSerial(itemid, binid);
		}
		catch (Exception e)
		{
			ApplicationLogger.Error(e, e.Message);
			Notification notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
			notification.Layout = LayoutEnum.None;
		}
		return Json(new
		{
			lotSerialList = LotSerialList
		}, JsonRequestBehavior.AllowGet);
	}

	public JsonResult getDocHtml(NCListJson info, List<BinMoveDetail> list)
	{		
		dynamic record = null;
		Notification notification = null;
		BinMoveModel model = new BinMoveModel();
		
		try
		{
			try
			{
				record = ListModelHelper.GetListModel(info.Type, info);				
				record.ReloadListParameters();
				record.PrepareListForDisplay();
				// When GetLastLine is set, paging is adjusted first, so the following
				// GetListWithPaging call returns the page that holds the last line.
				if(info.GetLastLine) model.UpdatePagingForLastLine(record,info.Pagings,list, info.Filters);
				record.List = model.GetListWithPaging(record, info.Pagings, list, info.Filters);
			}
			catch (Exception e)
			{
				ApplicationLogger.Error(e, e.Message);
				notification = new Notification()
				{
					Message = e.Message,
					Layout = LayoutEnum.None
				};
			}
		}
		catch (Exception e)
		{
			ApplicationLogger.Error(e, e.Message);
			notification = new Notification()
			{
				Message = FenneNix.Resources.ValidationErrors.InvalidRecordType,
				Layout = LayoutEnum.None
			};
		}
		// Any notification ends the call before record is used, because record may still be null
		// at this point.
		if (notification != null) return Json(notification, JsonRequestBehavior.AllowGet);
		// A card layout renders one partial. Otherwise LoadTableDiv chooses between headers in
		// HTML plus columns in AditionalHTML, or columns alone.
		if (record.LayoutType == LayoutTypeEnum.CardList)
		{
			record.HTML = RenderPartialViewToString("~/Views/Shared/_cardListData.cshtml", record);
		}
		else if (info.LoadTableDiv)
		{
			record.HTML = RenderPartialViewToString("~/Views/Shared/_listHeaders.cshtml", record);
			record.AditionalHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", record);
		}
		else
		{
			record.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", record);
		}
		return Json(new
		{
			List = (object)record,
			Lines = JsonHelper.ToJSONAuto(list)
		}, JsonRequestBehavior.AllowGet);
	}

	public JsonResult DeleteLine(int ncid, List<BinMoveDetail> list, Paging paging)
	{
		Notification notification = null;
		try
		{
			// FirstOrDefault gives null when no line has the id; List.Remove(null) then returns
			// false and leaves the list unchanged, while TotalRecords below is reduced regardless.
			list.Remove((from i in list
						 where i.Id == ncid
						 select i into it
						 select it).ToList().FirstOrDefault());
			paging.TotalRecords -= 1;
			// If the deletion leaves fewer pages than the current page number, the page is moved
			// back to the last page, so a client whose final page was emptied is shown the page
			// before it.
			if (paging.NumberOfPages < paging.PageNumber)
			{
				paging.PageNumber = paging.NumberOfPages;
			}
		}
		catch (Exception e)
		{
			ApplicationLogger.Error(e, e.Message);
			notification = new Notification()
			{
				Message = e.Message,
				Layout = LayoutEnum.None
			};
		}
		if (notification != null)
		{
			return Json(notification, JsonRequestBehavior.AllowGet);
		}
		return Json(new
		{
			Paging = paging,
			Lines = JsonHelper.ToJSONAuto(list)
		}, JsonRequestBehavior.AllowGet);
	}

	public JsonResult CreateMoveBin(List<FenneNix.BinMoveDetail> items)
	{
		Notification notification = null;
		List<int> adjIDs = new List<int>();
		try
		{
			// A null list is reported with the no-adjustment message, through the same catch that
			// handles model failures.
			if (items == null)
				throw new Exception(Resources.UIMsgs.NoAdjCreated);
			BinMoveModel model = new BinMoveModel();
			adjIDs = model.CreateBinMove(items);
		}
		catch (Exception e)
		{
			ApplicationLogger.Error(e, e.Message);
			notification = new Notification()
			{
				Message = e.Message,
				Layout = LayoutEnum.None
			};
		}
		if (notification != null)
			return Json(notification, JsonRequestBehavior.AllowGet);
		// AdjIDs carries the ids returned by CreateBinMove; if anything failed, the client
		// received a Notification instead.
		return Json(new
		{
			AdjIDs = adjIDs
		}, JsonRequestBehavior.AllowGet);
	}
}
}
