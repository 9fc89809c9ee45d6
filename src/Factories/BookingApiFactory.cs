/*
 * Turns an Exchange appointment into the booking record the API returns, and wraps a set of
 * bookings into a timestamped result for one room. BuildBooking also fetches the organizer's copy
 * of the same meeting. That copy feeds both the confidentiality flag and the attendee list. All
 * dates and times are rendered through DateHelper in the caller's time zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Factories
{
    public class BookingApiFactory
    {
        private readonly AttendeeApiFactory attendeeApiFactory;
        private readonly ExchangeDatasource exchangeDatasource;
        private readonly LoggerWrapper logger;

        public BookingApiFactory(AttendeeApiFactory attendeeApiFactory, ExchangeDatasource exchangeDatasource, LoggerWrapper logger)
        {
            this.attendeeApiFactory = attendeeApiFactory;
            this.exchangeDatasource = exchangeDatasource;
            this.logger = logger;
        }

        /// <summary>
        /// If looking up the organizer's copy throws, the error is only logged and the booking is
        /// still built with a null organizer appointment. Attendee building then receives that
        /// null.
        /// </summary>
        public virtual Booking BuildBooking(AppointmentWrapper appointment, string timeZone = null)
        {
            AppointmentWrapper organizersAppointment = null;
            try
            {
                organizersAppointment = exchangeDatasource.FindRelatedAppointment(appointment, appointment.Organizer.Address);
            }
            catch (Exception e)
            {
                logger.Error("Couldn't load the organizer's appointment", e);
            }
            // The booking is confidential when either the room's copy or the organizer's copy is
            // marked Confidential or Private. For example, a Normal room copy with a Private
            // organizer copy gives "yes".
            var isConfidential = new [] { Sensitivity.Confidential, Sensitivity.Private }.Any(x => x == appointment.Sensitivity || (organizersAppointment != null && x == organizersAppointment.Sensitivity));

            // BookingId is the Exchange UniqueId in base-64 form. The edit and delete binders
            // decode booking_id back to the raw id. Notes become empty when the appointment has no
            // body.
            return new Booking
                              {
                                  Purpose = appointment.Subject,
                                  StartDate = DateHelper.RoomWizardDate(appointment.Start, timeZone),
                                  StartTime = DateHelper.RoomWizardTime(appointment.Start, timeZone),
                                  EndDate = DateHelper.RoomWizardDate(appointment.End, timeZone),
                                  EndTime = DateHelper.RoomWizardTime(appointment.End, timeZone),
                                  BookingCreationDate = DateHelper.RoomWizardDate(appointment.DateTimeCreated, timeZone),
                                  BookingCreationTime = DateHelper.RoomWizardTime(appointment.DateTimeCreated, timeZone),
                                  BookingModificationDate = DateHelper.RoomWizardDate(appointment.LastModifiedTime, timeZone),
                                  BookingModificationTime = DateHelper.RoomWizardTime(appointment.LastModifiedTime, timeZone),
                                  BookingId = appointment.Id.UniqueId.EncodeBase64String(),
                                  Confidential = isConfidential ? "yes" : "no",
                                  PasswordProtected = "no",
                                  Notes = appointment.Body != null ? appointment.Body.Text : string.Empty,
                                  Repetition = appointment.IsRecurring ? "Y" : "N",
                                  Attendees = attendeeApiFactory.BuildAttendees(appointment, organizersAppointment),
                                  Impromptu = ApiFlagExtensions.TryParse(appointment.Impromptu),
                                  MeetingStarted = ApiFlagExtensions.TryParse(appointment.MeetingStarted)
                              };
        }

        /// <summary>
        /// The Date and Time fields record when the result was built: the server's current local
        /// time, formatted for the given time zone.
        /// </summary>
        public virtual GetBookingsResult BuildBookingsResult(string roomId, string timeZone, IEnumerable<Booking> bookings)
        {
            var now = DateTime.Now;
            // Copying into a new List walks the supplied sequence once, right here. Any lazy query
            // behind it runs at this point.
            return new GetBookingsResult
                {
                    Date = DateHelper.RoomWizardDate(now, timeZone),
                    Time = DateHelper.RoomWizardTime(now, timeZone),
                    ResultCode = ApiStatusCode.Ok,
                    Bookings = new BookingsCollection { Bookings = new List<Booking>(bookings), RoomId = roomId }
                };
        }
    }
}
