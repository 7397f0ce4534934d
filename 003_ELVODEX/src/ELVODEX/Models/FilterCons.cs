/*
 * Turns a named predefined list view into the filter fields behind it, all marked as not saved.
 * Any name not handled by the switch yields an empty list. The three orders-due cases share one
 * open-order condition and differ only in the date macro on a hidden PromiseDate filter. The
 * linked PO and WO cases read a list of document numbers left in session state and remove it once
 * read.
 */
using FenneNix;

using System;
using System.Collections.Generic;
using System.Web;

namespace ELVODEX
{
    public class FilterConst
    {
        public static List<FilterField> GetConstsFilters(FilterConstEnum name)
        {
            var constlist = new List<FilterField>();
            switch (name)
            {
                case FilterConstEnum.OrdersPastDue:
                case FilterConstEnum.OrdersDueToday:
                case FilterConstEnum.OrdersDueThisWeek:
                    // All three due-date views share this open-order condition before the
                    // PromiseDate filter is added.
                    constlist.Add(new FilterField { IsSaved = false, PropertyName = "IsClosed", FilterValueArray = "0" });//false
                    var promisedatefilter = new FilterField { IsHidden = true, PropertyName = "PromiseDate", IsSaved = false, FieldType = DataTypeEnum.ncDate };
                    if (name == FilterConstEnum.OrdersDueThisWeek)
                    {
                        promisedatefilter.DateMacro = DateMacroEnum.week;
                    }
                    else if (name == FilterConstEnum.OrdersDueToday)
                    {
                        promisedatefilter.DateMacro = DateMacroEnum.today;
                    }
                    else
                    {
                        // Past due uses EarlierThan with nothing before the comma and yesterday's
                        // date after it, written in the current culture's short date format. If
                        // today is the 10th, the date given is the 9th.
                        promisedatefilter.DateMacro = DateMacroEnum.EarlierThan;
                        promisedatefilter.FilterValueArray = "," + DateTime.Now.Date.AddDays(-1).ToShortDateString();
                    }
                    constlist.Add(promisedatefilter);
                    break;
                case FilterConstEnum.OrdersPlacedToday:
                    constlist.Add(new FilterField { IsHidden = true, PropertyName = "Date", IsSaved = false, FieldType = DataTypeEnum.ncDate, DateMacro = DateMacroEnum.today });
                    break;
                case FilterConstEnum.UninvoicedShipDocs:
                    constlist.Add(new FilterField { IsSaved = false, PropertyName = "IsInvoiced", FilterValueArray = "0", IsHidden = true });//false
                    break;
                case FilterConstEnum.UnshippedShipDocs:
                    constlist.Add(new FilterField { IsSaved = false, PropertyName = "IsShipped", FilterValueArray = "0", IsHidden = true });//false;
                    break;
                case FilterConstEnum.LinkedPO:
                    // The session value is used once: it becomes an ncIn filter on DocNo and is
                    // then removed, so a second call returns an empty list until the value is set
                    // again.
                    if (HttpContext.Current.Session["LinkedPO"] != null)
                    {
                        constlist.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, FilterValueArray = HttpContext.Current.Session["LinkedPO"].ToString() });
                        HttpContext.Current.Session.Remove("LinkedPO");
                    }
                    break;
                case FilterConstEnum.LinkedWO:
                    // Same one-shot read of a session value as the linked PO case, under the
                    // LinkedWO key.
                    if (HttpContext.Current.Session["LinkedWO"] != null)
                    {
                        constlist.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, FilterValueArray = HttpContext.Current.Session["LinkedWO"].ToString() });
                        HttpContext.Current.Session.Remove("LinkedWO");
                    }
                    break;
            }

            return constlist;
        }
    }
}
