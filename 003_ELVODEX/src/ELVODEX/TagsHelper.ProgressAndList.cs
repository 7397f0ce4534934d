/*
 * Builds pieces of MVC markup: a progress widget, a titled list of strings, and the reminder
 * countdown text. DataProgressDiv asks GetProgress for a percentage. For import jobs that
 * percentage comes from record counts. For reorder analyses and fulfillment batches it is an
 * estimate from elapsed time, kept by the static watch field and a session key that together
 * record when timing began.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    public partial class TagsHelper
    {
        /// <summary>
        /// Joins the non-zero day, hour and minute parts as absolute values, e.g. -1 day 2 hours
        /// gives "1 Day 2 Hrs " plus the overdue text. Seconds are ignored, and a span under one
        /// minute yields only the overdue text or an empty string.
        /// </summary>
        private static string GetReminderDateFormatted(TimeSpan timeDiff)
        {
            string strDaysLeft = string.Empty;
            // Sign is taken from the whole span, since the parts below are reported without sign.
            bool isOverdue = timeDiff.TotalMilliseconds < 0;
            if (timeDiff.Days != 0)
            {
                var days = Math.Abs(timeDiff.Days);
                strDaysLeft += String.Format("{0} Day{1} ", days, days == 1 ? "" : "s");
            }
            if (timeDiff.Hours != 0)
            {
                var hours = Math.Abs(timeDiff.Hours);
                strDaysLeft += String.Format("{0} Hr{1} ", hours, hours == 1 ? "" : "s");
            }
            if (timeDiff.Minutes != 0)
            {
                var min = Math.Abs(timeDiff.Minutes);
                strDaysLeft += String.Format("{0} Min ", min);
            }

            if (isOverdue)
            {
                strDaysLeft += Resources.UIMsgs.Overdue;
            }
            return strDaysLeft;
        }
        public static TagBuilder DataProgressDiv(object data, string propertyName)
        {
            var div = new TagBuilder("div");
            div.Attributes.Add(new KeyValuePair<string, string>("id", "progress"));
            div.Attributes.Add(new KeyValuePair<string, string>("name", propertyName));
            // The same percent value drives both the label and the bar width, so they stay in
            // step.
            decimal percent = GetProgress(data);
            TagBuilder span = new TagBuilder("span");
            span.Attributes.Add(new KeyValuePair<string, string>("id", "percent"));
            span.SetInnerText(percent + "%");
            div.InnerHtml += span;

            TagBuilder barDiv = new TagBuilder("div");
            barDiv.Attributes.Add(new KeyValuePair<string, string>("id", "bar"));
            barDiv.Attributes.Add(new KeyValuePair<string, string>("style", "width:" + percent + "%"));
            div.InnerHtml += barDiv;

            return div;
        }

        private static decimal GetProgress(object data)
        {
            decimal completeness = new decimal();
            // Stays 0 when nothing is processed or the record total is zero, which also prevents
            // division by zero.
            if (data is ImportJob)
            {
                ImportJob ji = (ImportJob)data;
                if (ji != null)
                {
                    var total = ji.Records;
                    var completed = ji.Errors + ji.Inserts + ji.Updates;
                    if (completed > 0 && total > 0)
                    {
                        // Example: 50 records with errors, inserts and updates summing to 25 gives
                        // 25*100/50 = 50.
                        completeness = completed * 100 / total;
                    }
                }
            }
            else if (data is ReorderAnalysis || data is FulfillmentBatch)
            {
                ReorderAnalysis roa = null;
                FulfillmentBatch fb = null;
                if (data is ReorderAnalysis)
                {
                    roa = (ReorderAnalysis)data;
                }
                else
                {
                    fb = (FulfillmentBatch)data;
                }
                if (roa != null || fb != null)
                {
                    // The first call in a session, when the key is absent, restarts the shared
                    // stopwatch. Later calls only store its elapsed milliseconds.
                    if (HttpContext.Current.Session["roa_thread_timetoexc"] != null)
                    {
                        HttpContext.Current.Session["roa_thread_timetoexc"] = watch.ElapsedMilliseconds;
                    }
                    else
                    {
                        watch = Stopwatch.StartNew();
                        HttpContext.Current.Session["roa_thread_timetoexc"] = watch.ElapsedMilliseconds;
                    }
                    if (watch.IsRunning)
                    {
                        long completed = 0;
                        // Each 600 ms counts as one percent, so 30000 ms gives 50. Beyond 59994 ms
                        // the value is held at 99 rather than reaching 100.
                        if (watch.ElapsedMilliseconds > (100 * 600 - 6))
                        {
                            completed = 99;
                        }
                        else
                        {
                            completed = watch.ElapsedMilliseconds / 600;
                        }

                        completeness = Convert.ToDecimal(completed);
                    }
                }
            }
            return completeness;
        }

        public static TagBuilder DataList(object data, string propertyName)
        {
            TagBuilder builder = null;
            builder = new TagBuilder("ul");
            TagBuilder strong = new TagBuilder("strong");
            strong.SetInnerText(propertyName);
            builder.InnerHtml += strong;
            // Data must be a List<string>. Any other type fails the cast. Each item becomes a
            // text-encoded li after the strong heading.
            foreach (string str in ((List<string>)data))
            {
                TagBuilder li = new TagBuilder("li");
                li.SetInnerText(str);
                builder.InnerHtml += li;
            }
            return builder;
        }
    }
}
