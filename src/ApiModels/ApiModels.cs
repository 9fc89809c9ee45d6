/*
 * Enums whose XmlEnum attributes set the text used when their values are XML-serialized. Status
 * codes become digit strings, flags become N or Y, and room-booking errors become their numeric
 * values.
 */
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    public enum ApiStatusCode
    {
        [XmlEnum(Name = "0")]
        Ok = 0,

        [XmlEnum(Name = "1")]
        UnknownError = 1,

        [XmlEnum(Name = "2")]
        ApplicationError = 2,

        [XmlEnum(Name = "3")]
        UnsupportedCharSet = 3
    }

    public enum ApiFlag
    {
        [XmlEnum(Name = "N")]
        No = 0,

        [XmlEnum(Name = "Y")]
        Yes = 1
    }

    public enum RoomBookingError
    {
        [XmlEnum(Name = "100")]
        CommandNotFound = 100,

        [XmlEnum(Name = "101")]
        MissingParameter = 101,

        [XmlEnum(Name = "102")]
        IncorrectParameter = 102,

        [XmlEnum(Name = "103")]
        FailedToOpenCalendar = 103,

        /// <summary>
        /// Booking-specific codes start at 1100. Each member's serialized text equals its integer
        /// value.
        /// </summary>
        [XmlEnum(Name = "1100")]
        IncorrectDate = 1100,

        [XmlEnum(Name = "1200")]
        Conflict = 1200,

        [XmlEnum(Name = "1300")]
        UnknownBooking = 1300
    }
}
