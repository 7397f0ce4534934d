using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace FenneNix
{
    public static class ReflectionHelper
    {
        /// <summary>Public instance members; ignoreCase also matches names in any case (GetProperty by name).</summary>
        public static BindingFlags GetFlags(bool ignoreCase = false)
        {
            var flags = BindingFlags.Public | BindingFlags.Instance;
            return ignoreCase ? flags | BindingFlags.IgnoreCase : flags;
        }

        /// <summary>Copies every readable property of source to the writable property of the same name and a compatible type on target, except the excluded names.</summary>
        public static B CopyCommonProperties<A, B>(this A source, B target, string[] excludeProperties = null)
        {
            if (source == null || target == null)
                return target;
            foreach (PropertyInfo sp in source.GetType().GetProperties(GetFlags()))
            {
                if (!sp.CanRead || sp.GetIndexParameters().Length > 0 || (excludeProperties != null && excludeProperties.Contains(sp.Name)))
                    continue;
                PropertyInfo tp = target.GetType().GetProperty(sp.Name, GetFlags());
                if (tp == null || !tp.CanWrite || tp.GetSetMethod() == null || tp.GetIndexParameters().Length > 0)
                    continue;
                if (!tp.PropertyType.IsAssignableFrom(sp.PropertyType))
                    continue;
                tp.SetValue(target, sp.GetValue(source, null), null);
            }
            return target;
        }

        public static Type GetUnderlyingType(Type t)
        {
            return Nullable.GetUnderlyingType(t) ?? t;
        }

        /// <summary>The text of key in a generated resource class (its static ResourceManager); the key itself when absent.</summary>
        public static string GetResourceString(string key, Type resourceType)
        {
            return ResourceHelper.GetResourceString(key, resourceType);
        }

        /// <summary>A string converted to the type (nullable, enum by name or number, Guid, bool, numbers in invariant culture).</summary>
        public static dynamic GetPropertyValueFromString(string value, Type type)
        {
            Type t = GetUnderlyingType(type);
            if (string.IsNullOrEmpty(value))
                return t != type || !t.IsValueType ? null : Activator.CreateInstance(t);
            if (t == typeof(string)) return value;
            if (t.IsEnum) return Enum.Parse(t, value, true);
            if (t == typeof(Guid)) return new Guid(value);
            if (t == typeof(bool))
            {
                if (value == "1") return true;
                if (value == "0") return false;
                return bool.Parse(value);
            }
            if (t == typeof(DateTime)) return DateTime.Parse(value, CultureInfo.CurrentCulture);
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }

        public static dynamic GetPropertyValueFromString(Type owner, string value, Type type)
        {
            return GetPropertyValueFromString(value, type);
        }

        /// <summary>Sets a property of the object from a posted string, converted to the property's type (the callers' spelling).</summary>
        public static void PopluateObjectValue(object obj, string propertyName, string value)
        {
            PropertyInfo p = obj.GetType().GetProperty(propertyName, GetFlags());
            p.SetValue(obj, (object)GetPropertyValueFromString(value, p.PropertyType), null);
        }

        public static bool IsProperty(object obj, string propertyName)
        {
            return obj != null && obj.GetType().GetProperty(propertyName, GetFlags()) != null;
        }

        public static bool IsNumber(string value)
        {
            decimal d;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d);
        }

        public static bool IsDate(string value)
        {
            DateTime d;
            return DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out d);
        }

        /// <summary>The CLR type that holds a value of a custom field's data type.</summary>
        public static Type GetTypeFromEnum(DataTypeEnum dataType)
        {
            switch (dataType)
            {
                case DataTypeEnum.ncDate:
                case DataTypeEnum.ncDatetime:
                    return typeof(DateTime);
                case DataTypeEnum.ncInt:
                case DataTypeEnum.ncSelect:
                    return typeof(int);
                case DataTypeEnum.ncCost:
                case DataTypeEnum.ncQuantity:
                case DataTypeEnum.ncPrice:
                case DataTypeEnum.ncAmount:
                case DataTypeEnum.ncPercent:
                    return typeof(decimal);
                case DataTypeEnum.ncYesNo:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }

        /// <summary>The [Display(Order)] of a property; properties without one come last.</summary>
        public static int GetOrderBy(PropertyInfo p)
        {
            var d = p.GetCustomAttributes(typeof(DisplayAttribute), true).OfType<DisplayAttribute>().FirstOrDefault();
            int? order = d == null ? null : d.GetOrder();
            return order ?? int.MaxValue;
        }

        /// <summary>Two-letter language of the current UI culture.</summary>
        public static string GetSupportedLanguage()
        {
            return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public static bool HasCustomAttribute(PropertyInfo p, Type attributeType)
        {
            return p.GetCustomAttributes(attributeType, true).Length > 0;
        }

        /// <summary>True for class types other than string (a nested object), false for values and strings.</summary>
        public static bool IsObject(Type t)
        {
            t = GetUnderlyingType(t);
            return !(t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid));
        }
    }

    public static class ResourceHelper
    {
        public static string GetResourceString(string key, Type resourceType)
        {
            if (string.IsNullOrEmpty(key) || resourceType == null)
                return key;
            var rmProp = resourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            var rm = rmProp == null ? null : rmProp.GetValue(null, null) as ResourceManager;
            string text = rm == null ? null : rm.GetString(key, Thread.CurrentThread.CurrentUICulture);
            return text ?? key;
        }

        /// <summary>The [Display] name of an enum value (from its resource), else the value's name.</summary>
        public static string GetEnumDisplayValue(Enum value)
        {
            FieldInfo f = value.GetType().GetField(value.ToString());
            var d = f == null ? null : f.GetCustomAttributes(typeof(DisplayAttribute), false).OfType<DisplayAttribute>().FirstOrDefault();
            if (d == null)
                return value.ToString();
            if (d.ResourceType != null)
                return GetResourceString(d.Name ?? value.ToString(), d.ResourceType);
            return d.Name ?? value.ToString();
        }
    }

    /// <summary>VB-style string helpers (positions are 0-based).</summary>
    public static class StringExtensions
    {
        public static string Mid(this string s, int start, int length)
        {
            if (string.IsNullOrEmpty(s) || start >= s.Length) return string.Empty;
            return s.Substring(start, Math.Min(length, s.Length - start));
        }

        public static string Left(this string s, int length)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            return s.Substring(0, Math.Min(Math.Max(length, 0), s.Length));
        }

        public static string Right(this string s, int length)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            length = Math.Min(Math.Max(length, 0), s.Length);
            return s.Substring(s.Length - length);
        }

        /// <summary>All but the last visible characters replaced by the mask character (card numbers).</summary>
        public static string MaskInput(this string s, int visible, char mask = 'X')
        {
            if (string.IsNullOrEmpty(s) || s.Length <= visible) return s;
            return new string(mask, s.Length - visible) + s.Substring(s.Length - visible);
        }

        public static int Asc(char c)
        {
            return c;
        }

        public static string Chr(int code)
        {
            return ((char)code).ToString();
        }

        public static string Hex(int value)
        {
            return value.ToString("X");
        }
    }

    public static class XmlHelper
    {
        public static T DeserializeObject<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return default(T);
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }

    /// <summary>Salted password hash: SHA-256 of the password's UTF-8 bytes followed by the 4 bytes of the salt, Base64.</summary>
    public class Password
    {
        public string EncryptedPassword { get; private set; }
        public int Salt { get; private set; }

        public string ComputeSaltedHash(string password, int salt)
        {
            byte[] pwd = Encoding.UTF8.GetBytes(password ?? string.Empty);
            byte[] saltBytes = BitConverter.GetBytes(salt);
            byte[] all = new byte[pwd.Length + saltBytes.Length];
            Buffer.BlockCopy(pwd, 0, all, 0, pwd.Length);
            Buffer.BlockCopy(saltBytes, 0, all, pwd.Length, saltBytes.Length);
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(all));
        }

        /// <summary>Draws a new random salt and hashes the password with it.</summary>
        public void GenerateEncrptedPassword(string password)
        {
            byte[] b = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(b);
            Salt = BitConverter.ToInt32(b, 0);
            EncryptedPassword = ComputeSaltedHash(password, Salt);
        }
    }

    public static class DateTimeHelper
    {
        public static DateTime BeginningOfWeek(DateTime d)
        {
            int diff = (7 + (d.DayOfWeek - CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)) % 7;
            return d.Date.AddDays(-diff);
        }

        public static DateTime EndOfWeek(DateTime d)
        {
            return BeginningOfWeek(d).AddDays(6);
        }

        public static DateTime BeginningOfMonth(DateTime d)
        {
            return new DateTime(d.Year, d.Month, 1);
        }

        public static DateTime EndOfMonth(DateTime d)
        {
            return BeginningOfMonth(d).AddMonths(1).AddDays(-1);
        }

        public static DateTime BeginningOfQuarter(DateTime d)
        {
            return new DateTime(d.Year, (d.Month - 1) / 3 * 3 + 1, 1);
        }

        public static DateTime EndOfQuarter(DateTime d)
        {
            return BeginningOfQuarter(d).AddMonths(3).AddDays(-1);
        }

        public static DateTime BeginningOfYear(DateTime d)
        {
            return new DateTime(d.Year, 1, 1);
        }

        public static DateTime EndOfYear(DateTime d)
        {
            return new DateTime(d.Year, 12, 31);
        }

        /// <summary>The first day of the interval (day, week, month, quarter, year) d falls in; ThisMonthEnd: the end of d's month.</summary>
        public static DateTime GetBeginingOfPeriod(DateTime d, DisplayDateIntervalEnum interval)
        {
            switch (interval)
            {
                case DisplayDateIntervalEnum.week: return BeginningOfWeek(d);
                case DisplayDateIntervalEnum.month: return BeginningOfMonth(d);
                case DisplayDateIntervalEnum.quarter: return BeginningOfQuarter(d);
                case DisplayDateIntervalEnum.year: return BeginningOfYear(d);
                case DisplayDateIntervalEnum.ThisMonthEnd: return EndOfMonth(d);
                default: return d.Date;
            }
        }

        /// <summary>The time rounded up to the next whole interval (a time on a whole interval stays); null stays null.</summary>
        public static DateTime? RoundUp(DateTime? dt, TimeSpan interval)
        {
            if (dt == null) return null;
            return new DateTime((dt.Value.Ticks + interval.Ticks - 1) / interval.Ticks * interval.Ticks, dt.Value.Kind);
        }

        /// <summary>The first date from d on (d itself included) that falls on the weekday.</summary>
        public static DateTime GetNextWeekday(DateTime d, DayOfWeek day)
        {
            return d.AddDays(((int)day - (int)d.DayOfWeek + 7) % 7);
        }

        /// <summary>1..n</summary>
        public static int[] GetNumberSequence(int count)
        {
            return Enumerable.Range(1, Math.Max(count, 0)).ToArray();
        }

        public static int MonthDifference(DateTime to, DateTime from)
        {
            return (to.Year - from.Year) * 12 + to.Month - from.Month;
        }

        public static int QuarterDifference(DateTime to, DateTime from)
        {
            return (to.Year - from.Year) * 4 + (to.Month - 1) / 3 - (from.Month - 1) / 3;
        }

        public static int YearDifference(DateTime to, DateTime from)
        {
            return to.Year - from.Year;
        }

        public static int WeekDifference(DateTime to, DateTime from)
        {
            return (int)Math.Floor((BeginningOfWeek(to) - BeginningOfWeek(from)).TotalDays / 7);
        }

        /// <summary>How many days between from and to (both included) fall on the weekday.</summary>
        public static int CountDays(DayOfWeek day, DateTime from, DateTime to)
        {
            int count = 0;
            for (var d = from.Date; d <= to.Date; d = d.AddDays(1))
                if (d.DayOfWeek == day) count++;
            return count;
        }

        /// <summary>Number of (partial) weeks the month of d spans.</summary>
        public static int WeeksInMonth(DateTime d)
        {
            var first = BeginningOfMonth(d);
            int offset = (7 + (first.DayOfWeek - CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)) % 7;
            return (int)Math.Ceiling((offset + DateTime.DaysInMonth(d.Year, d.Month)) / 7.0);
        }
    }
}
