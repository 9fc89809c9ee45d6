/*
 * Defines the XML shape of a booking list: a bookings element with a room_id attribute, holding
 * booking elements that each carry identifiers, text fields, preformatted date and time strings,
 * attendees and two flags. Booking supplies value equality over its serialized text fields and
 * attendees, so two separately built bookings with the same content compare equal; the two flags
 * take no part in it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    [XmlRoot(ElementName = "result", Namespace = RESULT_NAMESPACE_URI)]
    public class GetBookingsResult : ResultBase
    {
        /// <summary>
        /// IsNullable makes the serializer write an element marked xsi:nil when Bookings is null,
        /// rather than leaving the element out.
        /// </summary>
        [XmlElement(ElementName = "bookings", Namespace = BOOKING_NAMESPACE_URI, IsNullable = true)]
        public BookingsCollection Bookings { get; set; }
    }

    public class BookingsCollection
    {
        [XmlAttribute(AttributeName = "room_id")]
        public string RoomId { get; set; }

        /// <summary>
        /// With XmlElement on a list, each booking is written directly under bookings, with no
        /// extra wrapper element.
        /// </summary>
        [XmlElement(ElementName = "booking")]
        public List<Booking> Bookings { get; set; }
    }

    /// <summary>
    /// All dates and times are held as already-formatted strings, so formatting happens before a
    /// Booking is built, and equality compares that text.
    /// </summary>
    public class Booking : IEquatable<Booking>
    {
        [XmlAttribute(AttributeName = "booking_id")]
        public string BookingId { get; set; }

        [XmlAttribute(AttributeName = "confidential")]
        public string Confidential { get; set; }

        [XmlAttribute(AttributeName = "password_protected")]
        public string PasswordProtected { get; set; }

        /// <summary>
        /// Purpose and notes are emitted as nil elements when null, rather than being omitted.
        /// </summary>
        [XmlElement(ElementName = "purpose", IsNullable = true)]
        public string Purpose { get; set; }

        [XmlElement(ElementName = "notes", IsNullable = true)]
        public string Notes { get; set; }

        [XmlElement(ElementName = "repetition")]
        public string Repetition { get; set; }

        [XmlElement(ElementName = "start_time")]
        public string StartTime { get; set; }

        [XmlElement(ElementName = "start_date")]
        public string StartDate { get; set; }

        [XmlElement(ElementName = "end_time")]
        public string EndTime { get; set; }

        [XmlElement(ElementName = "end_date")]
        public string EndDate { get; set; }

        [XmlElement(ElementName = "booking_creation_time")]
        public string BookingCreationTime { get; set; }

        [XmlElement(ElementName = "booking_creation_date")]
        public string BookingCreationDate { get; set; }

        [XmlElement(ElementName = "booking_modification_time", IsNullable = true)]
        public string BookingModificationTime { get; set; }

        [XmlElement(ElementName = "booking_modification_date", IsNullable = true)]
        public string BookingModificationDate { get; set; }

        [XmlElement(ElementName = "attendees", IsNullable = true)]
        public AttendeesCollection Attendees { get; set; }

        /// <summary>
        /// MeetingStarted and Impromptu are serialized but left out of Equals and GetHashCode, so
        /// two bookings that differ only in these flags compare equal.
        /// </summary>
        [XmlElement(ElementName = "is_meetingstarted")]
        public ApiFlag MeetingStarted { get; set; }

        [XmlElement(ElementName = "is_impromptu")]
        public ApiFlag Impromptu { get; set; }

        public bool Equals(Booking other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Attendees is compared with object.Equals. AttendeesCollection does not override
            // Equals, so this is a reference comparison, and equal bookings must share the same
            // attendees instance or both have none.
            return Equals(other.BookingId, BookingId) &&
                   Equals(other.Confidential, Confidential) &&
                   Equals(other.PasswordProtected, PasswordProtected) &&
                   Equals(other.Purpose, Purpose) &&
                   Equals(other.Notes, Notes) &&
                   Equals(other.Repetition, Repetition) &&
                   Equals(other.StartTime, StartTime) &&
                   Equals(other.StartDate, StartDate) &&
                   Equals(other.EndTime, EndTime) &&
                   Equals(other.EndDate, EndDate) &&
                   Equals(other.BookingCreationTime, BookingCreationTime) &&
                   Equals(other.BookingCreationDate, BookingCreationDate) &&
                   Equals(other.BookingModificationTime, BookingModificationTime) &&
                   Equals(other.BookingModificationDate, BookingModificationDate) &&
                   Equals(other.Attendees, Attendees);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps subclasses from comparing equal to a base Booking.
            if (obj.GetType() != typeof (Booking)) return false;
            return Equals((Booking) obj);
        }

        public override int GetHashCode()
        {
            // The unchecked block lets the repeated multiply by 397 wrap around rather than throw
            // when overflow checking is on for the build.
            unchecked
            {
                // Hashes the same fields that Equals compares, in the same order, with null as 0,
                // so equal bookings always produce equal hashes.
                int result = BookingId != null ? BookingId.GetHashCode() : 0;
                result = (result*397) ^ (Confidential != null ? Confidential.GetHashCode() : 0);
                result = (result*397) ^ (PasswordProtected != null ? PasswordProtected.GetHashCode() : 0);
                result = (result*397) ^ (Purpose != null ? Purpose.GetHashCode() : 0);
                result = (result*397) ^ (Notes != null ? Notes.GetHashCode() : 0);
                result = (result*397) ^ (Repetition != null ? Repetition.GetHashCode() : 0);
                result = (result*397) ^ (StartTime != null ? StartTime.GetHashCode() : 0);
                result = (result*397) ^ (StartDate != null ? StartDate.GetHashCode() : 0);
                result = (result*397) ^ (EndTime != null ? EndTime.GetHashCode() : 0);
                result = (result*397) ^ (EndDate != null ? EndDate.GetHashCode() : 0);
                result = (result*397) ^ (BookingCreationTime != null ? BookingCreationTime.GetHashCode() : 0);
                result = (result*397) ^ (BookingCreationDate != null ? BookingCreationDate.GetHashCode() : 0);
                result = (result*397) ^ (BookingModificationTime != null ? BookingModificationTime.GetHashCode() : 0);
                result = (result*397) ^ (BookingModificationDate != null ? BookingModificationDate.GetHashCode() : 0);
                result = (result*397) ^ (Attendees != null ? Attendees.GetHashCode() : 0);
                return result;
            }
        }

        public static bool operator ==(Booking left, Booking right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Booking left, Booking right)
        {
            return !Equals(left, right);
        }
    }

    /// <summary>
    /// A wrapper, so the attendee elements sit inside a single attendees element.
    /// </summary>
    public class AttendeesCollection
    {
        [XmlElement(ElementName = "attendee")]
        public List<Attendee> Attendees { get; set; }
    }

    /// <summary>
    /// Role and status are written as attributes; name and phone become nil elements when null.
    /// </summary>
    public class Attendee
    {
        [XmlAttribute(AttributeName = "role")]
        public string Role { get; set; }

        [XmlAttribute(AttributeName = "status")]
        public string Status { get; set; }

        [XmlElement(ElementName = "name", IsNullable = true)]
        public string Name { get; set; }

        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "phone", IsNullable = true)]
        public string Phone { get; set; }
    }
}
