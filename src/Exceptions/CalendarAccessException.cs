/*
 * Base exception for failures reaching a calendar; ApiErrorResponseFactory maps it and every
 * subclass to FailedToOpenCalendar.
 */
using System;

namespace ExchangeCloudConnector.Exceptions
{
    public class CalendarAccessException : ApplicationException
    {
        public CalendarAccessException(string message) : base(message)
        {
        }

        public CalendarAccessException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}
