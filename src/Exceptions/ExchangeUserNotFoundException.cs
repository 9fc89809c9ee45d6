/*
 * A CalendarAccessException for an unresolved user; AttendeeApiFactory catches it around
 * ResolveName to fall back to partial attendee data.
 */
using System;

namespace ExchangeCloudConnector.Exceptions
{
    public class ExchangeUserNotFoundException : CalendarAccessException
    {
        public ExchangeUserNotFoundException(string message) : base(message)
        {
        }

        public ExchangeUserNotFoundException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}
