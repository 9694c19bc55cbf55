/*
 * Converts loosely typed values, such as reader columns, into primitives, Guid, DateTime,
 * TimeSpan, bool and BaudRate without throwing on bad input. Most methods turn the value into text
 * with ToString and parse it, returning the given default when the value is null or the parse
 * fails. DBNull.Value prints as an empty string, so it also falls back to the default. AsGuid,
 * AsDateTimeNullable and AsBool depart from that pattern as noted on each.
 */
using System;
using System.Collections.Generic;
using TimeClockServiceManager.Model;

namespace TimeClockServiceManager.Data
{
    public static class Extentions

    {
        /// <summary>
        /// Uses int.TryParse on the text, so "12" gives 12 while "12.5", "abc" or "3000000000" give
        /// defaultInt.
        /// </summary>
        public static int AsInt(this object item, int defaultInt = 0)
        {
            if (item == null)
            {
                return defaultInt;
            }
            int i;
            if (!int.TryParse(item.ToString(), out i))
            {
                return defaultInt;
            }

            return i;
        }

        public static int? AsIntNullable(this object item, int? defaultInt = null)
        {
            if (item == null)
            {
                return defaultInt;
            }
            int i;
            if (!int.TryParse(item.ToString(), out i))
            {
                return defaultInt;
            }

            return i;
        }

        public static ushort AsUShort(this object item, ushort defaultUShort = 0)
        {
            if (item == null)
            {
                return defaultUShort;
            }
            ushort i;
            if (!ushort.TryParse(item.ToString(), out i))
            {
                return defaultUShort;
            }

            return i;
        }

        /// <summary>
        /// Values outside 0 to 255, such as "256", fail to parse and give defaultByte.
        /// </summary>
        public static byte AsByte(this object item, byte defaultByte = 0)
        {
            if (item == null)
            {
                return defaultByte;
            }
            byte i;
            if (!byte.TryParse(item.ToString(), out i))
            {
                return defaultByte;
            }

            return i;
        }
        public static long AsLong(this object item, long defaultLong = 0)
        {
            if (item == null)
            {
                return defaultLong;
            }
            long i;
            if (!long.TryParse(item.ToString(), out i))
            {
                return defaultLong;
            }

            return i;
        }
        public static long? AsLongNullable(this object item, long? defaultLong = null)
        {
            if (item == null)
            {
                return defaultLong;
            }
            long i;
            if (!long.TryParse(item.ToString(), out i))
            {
                return defaultLong;
            }

            return i;
        }

        /// <summary>
        /// Only null and DBNull fall back to the default; any other text that is not a valid Guid
        /// makes the constructor throw FormatException.
        /// </summary>
        public static Guid AsGuid(this object item, Guid defaultGuid = new Guid())
        {
            if (item == null || Equals(item, DBNull.Value))
            {
                return defaultGuid;
            }

            return new Guid(item.ToString().Trim());

        }

        public static string AsString(this object item, string defaultString = null)
        {
            if (item == null || Equals(item, DBNull.Value))
            {
                return defaultString;
            }

            // Text is trimmed, so " abc " gives "abc", and a string of spaces gives an empty
            // string rather than the default.
            return item.ToString().Trim();
        }

        public static DateTime AsDateTime(this object item, DateTime defaultDateTime = new DateTime())
        {
            if (item == null || string.IsNullOrEmpty(item.ToString()))
            {
                return defaultDateTime;
            }
            DateTime i;
            if (!DateTime.TryParse(item.ToString(), out i))
            {
                return defaultDateTime;
            }

            return i;
        }
        public static DateTime? AsDateTimeNullable(this object item, DateTime? defaultDateTime = null)
        {
            if (item == null || string.IsNullOrEmpty(item.ToString()))
            {
                // Null or empty input gives null whatever defaultDateTime is; only text that fails
                // to parse returns defaultDateTime.
                return null;
            }
            DateTime i;
            if (!DateTime.TryParse(item.ToString(), out i))
            {
                return defaultDateTime;
            }

            return i;
        }

        public static TimeSpan AsTimeSpan(this object item, TimeSpan defaultTimeSpan = new TimeSpan())
        {
            if (item == null || string.IsNullOrEmpty(item.ToString()))
            {
                return defaultTimeSpan;
            }
            TimeSpan i;
            if (!TimeSpan.TryParse(item.ToString(), out i))
            {
                return defaultTimeSpan;
            }

            return i;
        }

        public static bool AsBool(this object item, bool defaultBool = false)
        {
            if (item == null || Equals(item, DBNull.Value))
            {
                return defaultBool;
            }

            // Only yes, y, true and 1, in any case, give true. Any other non-null value gives
            // false even when defaultBool is true, and the text is not trimmed, so " yes" is
            // false.
            return new List<string> { "yes", "y", "true", "1" }
                .Contains(item.ToString().ToLower());
        }

        public static BaudRate? AsBaudRateNullable(this object item, BaudRate? defaultBaudRate = null)
        {
            if (item == null )
            {
                return defaultBaudRate;
            }

            BaudRate i;
            // Enum.TryParse accepts member names and numeric strings, and a numeric string parses
            // even when no BaudRate member has that value.
            if (!Enum.TryParse<BaudRate>(item.ToString(), out i))
            {
                return defaultBaudRate;
            }

            return i;
        }
    }
}
