using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>Display names, parsing and select lists for enums.</summary>
    public static class EnumHelper<T> where T : struct
    {
        /// <summary>The text shown for a value: its [Display] name, else the resource "{Enum}_{Member}" (or "{Member}")
        /// of the [Display] resource type or of EnumStrings, else the member name.</summary>
        public static string GetDisplayValue(T value)
        {
            return GetDisplayValue(value, null);
        }

        public static T ParseInt(int value)
        {
            return (T)Enum.ToObject(typeof(T), value);
        }

        public static T ParseInt(string value)
        {
            return ParseInt(Convert.ToInt32(value));
        }

        /// <summary>The member of a stored number (as ParseInt).</summary>
        public static T GetType(int value)
        {
            return ParseInt(value);
        }

        public static T Parse(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static IList<T> GetValues()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        /// <summary>One item per value (a member named twice, RunAlertAfterEnum.RecordAdd = Create, once): Value = the number, Text =
        /// the display name (looked up in resourceType first when given).</summary>
        public static List<SelectListItem> GetSelectList(Type resourceType = null)
        {
            return GetValues().Distinct().Select(v => new SelectListItem
            {
                Value = Convert.ToInt64(v).ToString(),
                Text = GetDisplayValue(v, resourceType)
            }).ToList();
        }

        private static string GetDisplayValue(T value, Type resourceType)
        {
            string name = value.ToString();
            FieldInfo field = typeof(T).GetField(name);
            var display = field == null ? null : field.GetCustomAttribute<DisplayAttribute>();
            if (display != null && !string.IsNullOrEmpty(display.Name))
                return display.GetName();
            string text = Lookup(resourceType, name)
                          ?? Lookup(display != null ? display.ResourceType : null, name)
                          ?? Lookup(typeof(global::Resources.EnumStrings), name);
            return string.IsNullOrEmpty(text) ? name : text;
        }

        private static string Lookup(Type resourceType, string member)
        {
            if (resourceType == null)
                return null;
            string[] keys = { typeof(T).Name + "_" + member, member };
            foreach (string key in keys)
            {
                PropertyInfo p = resourceType.GetProperty(key, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                try
                {
                    if (p != null && p.PropertyType == typeof(string))
                        return (string)p.GetValue(null);
                    var rm = resourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                    string text = rm == null ? null : ((ResourceManager)rm.GetValue(null)).GetString(key);
                    if (text != null)
                        return text;
                }
                catch (Exception)
                {
                    // resources not loadable outside the web host (no App_GlobalResources assembly): fall back to the member name
                    return null;
                }
            }
            return null;
        }
    }
}
