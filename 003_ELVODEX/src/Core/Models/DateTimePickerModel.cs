/*
 * Holds settings for a date/time picker field: the property name, CSS class, date and time strings
 * and a raw DateTime. By default a container is built and the field is not required.
 */
using System;
using System.Web;
using FenneNix;
 
using System.Dynamic;

namespace ELVODEX
{
    public class DateTimePickerModel
    {
        #region constructor

        public DateTimePickerModel()
        {
            BuildContainer = true;
            Required = false;
        }

        #endregion

        public string PropertyName { get; set; }

        public string Class { get; set; }

        public string Date { get; set; }

        public string Time { get; set; }

        public bool BuildContainer { get; set; }

        public bool Required { get; set; }

        /// <summary>
        /// RawDate is separate from the Date and Time strings, and nothing here keeps them in step.
        /// </summary>
        public DateTime RawDate { get; set; }
    }
}
