/*
 * Converts between DateTime values and the compact date and time strings used by Room Wizard
 * requests, optionally shifting between the server's local zone and a named zone. Zone names are
 * looked up among the English Zone entries of Resources\Languages.xml to get a system time zone
 * id. The shift is the difference between the local and the target UTC offsets at the given
 * instant. ConvertFromRoomWizard parses a date and time pair and moves it into local time, while
 * RoomWizardDate and RoomWizardTime move a local value into the named zone before formatting.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Xml.XPath;

namespace ExchangeCloudConnector.Helpers
{
    /// <summary>
    /// Handles Room Wizard date/time to DateTime and DateTime to RoomWizard date/time conversion.
    /// </summary>
    /// <remarks>
    /// Note: To ensure that the parsing algorithm methods are consistent, all date/time input
    /// arguments should be assumed to be in current time zone. (timezone is no longer checked)
    /// Likewise, the DateTime objects returned should be all converted to current timezone.
    /// </remarks>
    public static class DateHelper
    {
        /// <summary>
        /// Eight digits, year first; it is joined with the time format to give the fourteen-digit
        /// pattern that ConvertFromRoomWizard parses.
        /// </summary>
        public const string  RoomWizardDateFormat = "yyyyMMdd";
        /// <summary>
        /// Uses a 24-hour clock with no separators, so 2:05:09 PM formats as "140509".
        /// </summary>
        public const string RoomWizardTimeFormat = "HHmmss";
        /// <summary>
        /// Holds the parsed Languages.xml, loaded on the first GetTimeZoneStandardName call and
        /// reused by every later call for the life of the process.
        /// </summary>
        private static XPathNavigator navigator;

        /// <summary>
        /// With no zone the value is formatted as given; otherwise it is first moved from local
        /// time into the named zone, which can roll it onto a different calendar day.
        /// </summary>
        public static string RoomWizardDate(DateTime dateTime, string timeZone = null)
        {
            if (!string.IsNullOrEmpty(timeZone))
            {
                return AdjustToTimeZone(dateTime, timeZone).ToString(RoomWizardDateFormat);
            }
            return dateTime.ToString(RoomWizardDateFormat);
        }

        public static string RoomWizardTime(DateTime dateTime, string timeZone = null)
        {
            if (!string.IsNullOrEmpty(timeZone))
            {
                return AdjustToTimeZone(dateTime, timeZone).ToString(RoomWizardTimeFormat);
            }
            return dateTime.ToString(RoomWizardTimeFormat);
        }

        /// <summary>
        /// Returns null when either part is null; other unparseable text raises
        /// DateFormatException, and an unknown zone raises InvalidTimeZoneException.
        /// </summary>
        public static DateTime? ConvertFromRoomWizard(string date, string time, string timeZone = null)
        {
            if (date == null || time == null) return null;

            // The "today" and "now" keywords are rendered in the target zone, so the final shift
            // back to local time yields the current local moment.
            if (date == "today") date = RoomWizardDate(DateTime.Now, timeZone);
            if (time == "now") time = RoomWizardTime(DateTime.Now, timeZone);
            string roomWizardDateTime = string.Format("{0}{1}", date, time);
            string format = string.Format("{0}{1}", RoomWizardDateFormat, RoomWizardTimeFormat);

            DateTime dt;
            try
            {
                // With invariant culture and an exact pattern, only fourteen digits in
                // yyyyMMddHHmmss order are accepted.
                dt = DateTime.ParseExact(roomWizardDateTime, format, CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException ex)
            {
                throw new DateFormatException("No string given for date conversion", ex);
            }
            catch (FormatException ex)
            {
                throw new DateFormatException("Invalid string given for date conversion", ex);
            }
            // The parsed value is treated as wall-clock time in the named zone and converted to
            // local time.
            if (!string.IsNullOrEmpty(timeZone))
            {
                dt = AdjustFromTimeZone(dt, timeZone);
            }
            return dt;
        }

        public static DateTime AdjustFromTimeZone(DateTime dateTime, string timeZoneName)
        {
            TimeSpan fromTzUtcOffset = TimeZoneInfo.FindSystemTimeZoneById(GetTimeZoneStandardName(timeZoneName)).GetUtcOffset(dateTime);
            // The shift is the local offset minus the zone's offset: with local UTC+1 and zone
            // UTC-5 it is six hours, so 06:00 in the zone becomes 12:00 local.
            TimeSpan shiftUtcOffset = TimeZoneInfo.Local.GetUtcOffset(dateTime) - fromTzUtcOffset;
            return dateTime.Add(shiftUtcOffset);
        }
        
        public static DateTime AdjustToTimeZone(DateTime dateTime, string timeZoneName)
        {
            // This is the inverse of AdjustFromTimeZone: the same six-hour shift is subtracted,
            // turning 12:00 local into 06:00 in the zone. Both offsets are read at dateTime
            // itself, so daylight saving rules for that instant apply.
            TimeSpan fromTzUtcOffset = TimeZoneInfo.FindSystemTimeZoneById(GetTimeZoneStandardName(timeZoneName)).GetUtcOffset(dateTime);
            TimeSpan shiftUtcOffset = TimeZoneInfo.Local.GetUtcOffset(dateTime) - fromTzUtcOffset;
            return dateTime.Subtract(shiftUtcOffset);
        }


        public static string GetTimeZoneStandardName(string timeZoneName)
        {
            // An empty name skips the lookup and yields "UTC".
            var timeZoneId = "UTC";
            try
            {
                // If loading fails the navigator stays null, so the next call tries to load the
                // file again.
                if (navigator == null)
                {
                    string languagesXmlPath = AppDomain.CurrentDomain.BaseDirectory + @"\Resources\Languages.xml";
                    var xPathDocument = new XPathDocument(languagesXmlPath);
                    navigator = xPathDocument.CreateNavigator();
                }
                // A null name passes this test but can never match, since GetAttribute returns an
                // empty string for an absent attribute, so it ends in InvalidTimeZoneException.
                if (timeZoneName != string.Empty)
                {
                    XPathNavigator matchingZone = null;
                    foreach (XPathNavigator zone in navigator.Select("Languages/Language[@Name='English']/TimeZones/Zone"))
                    {
                        if (zone.GetAttribute("Name", "") == timeZoneName)
                        {
                            // Clone is needed because the navigator yielded by the iterator moves
                            // on as iteration continues; the copy keeps pointing at the matching
                            // node.
                            matchingZone = zone.Clone();
                            break;
                        }
                    }
                    // When no zone matches, matchingZone is null and this throws, which the catch
                    // turns into InvalidTimeZoneException.
                    timeZoneId = matchingZone.GetAttribute("Std", "");
                }
            }
            catch (Exception ex)
            {
                // A missing or malformed file and an unknown name both surface here, carrying the
                // requested name.
                throw new InvalidTimeZoneException("Invalid time zone given: " + timeZoneName, ex);
            }
            // Both adjust methods pass this Std value to TimeZoneInfo.FindSystemTimeZoneById.
            return timeZoneId;
        }
    }

    #region DateTimeException

    public class DateFormatException : Exception
    {
        public DateFormatException(string message)
            : base(message)
        {
        }

        public DateFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    #endregion
}
