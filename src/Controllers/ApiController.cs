/*
 * Serves the booking API as MVC actions whose replies, errors included, are XML bodies: an About
 * action with no filters, plus actions that list, add, edit and delete bookings behind license and
 * Exchange-access filters. Each booking action first returns a missing-parameter error if
 * ModelState is invalid. It then reads or writes appointments through ExchangeDatasource, converts
 * them with BookingApiFactory in the request's time zone, and wraps them in a bookings result.
 * Failures found along the way, such as an unknown ID or a time conflict, are answered with
 * ApiErrorResponseFactory results instead of exceptions.
 */
using System;
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using MvcContrib.ActionResults;

namespace ExchangeCloudConnector.Controllers
{
    [ApiExceptionFilter]
    public class ApiController : Controller
    {
    	private readonly BookingApiFactory bookingApiFactory;
        private readonly ExchangeDatasource exchangeDatasource;
    	private readonly ApiErrorResponseFactory apiErrorResponseFactory;
        private readonly AppointmentFactory appointmentFactory;
    	private readonly AppointmentConflictDetector appointmentConflictDetector;

		/// <summary>
		/// Every collaborator is stored once here and shared by all actions; none is null-checked,
		/// so each must be supplied by whatever constructs the controller.
		/// </summary>
		public ApiController(BookingApiFactory bookingApiFactory, ExchangeDatasource exchangeDatasource, ApiErrorResponseFactory apiErrorResponseFactory, AppointmentFactory appointmentFactory, AppointmentConflictDetector appointmentConflictDetector)
    	{
    		this.bookingApiFactory = bookingApiFactory;
    		this.exchangeDatasource = exchangeDatasource;
    		this.apiErrorResponseFactory = apiErrorResponseFactory;
    		this.appointmentFactory = appointmentFactory;
    		this.appointmentConflictDetector = appointmentConflictDetector;
    	}

    	/// <summary>
    	/// Makes the protected base validation callable and overridable from outside; the base
    	/// method's bool result is discarded, so callers read ModelState afterwards, where
    	/// validation records its errors.
    	/// </summary>
    	public virtual void TryValidateModel(object model)
		{
    		base.TryValidateModel(model);
		}

        /// <summary>
        /// Needs no license or Exchange access; the time zone string goes straight to
        /// AboutResult.Current without validation here.
        /// </summary>
        public ActionResult About(string time_zone)
        {
            var aboutResult = AboutResult.Current(time_zone);

            return new XmlResult(aboutResult);
        }

        /// <summary>
        /// The lower Order makes MVC run the license filter before the Exchange-access filter on
        /// every booking action.
        /// </summary>
        [RequireValidLicense(Order = 1)]
        [ExchangeAccess(Order = 2)]
        public ActionResult Bookings(GetBookingsRequest getBookingsRequest)
        {
            // ModelState carries the binding and validation errors for the bound request; the
            // three strings fill DebugInfo's Command, Method and Info.
            if (!ModelState.IsValid)
            {
            	return new XmlResult(apiErrorResponseFactory.BuildMissingParamResponse("get_bookings", "Bookings", "get_bookings"));
            }

			// Every found booking is converted with the same request time zone that is later
			// passed to BuildBookingsResult, so the bookings and the result header agree.
			var bookings = exchangeDatasource.FindBookings(getBookingsRequest).Map(b => bookingApiFactory.BuildBooking(b, getBookingsRequest.TimeZone)).ToCachingEnumerable();

        	var result = bookingApiFactory.BuildBookingsResult(getBookingsRequest.RoomId, getBookingsRequest.TimeZone, bookings);

        	return new XmlResult(result);
        }

        [RequireValidLicense(Order = 1)]
        [ExchangeAccess(Order = 2)]
        public ActionResult AddBooking(AddBookingRequest addBookingRequest)
        {
            if (!ModelState.IsValid)
            {
            	return new XmlResult(apiErrorResponseFactory.BuildMissingParamResponse("add_booking", "AddBooking", "add_booking"));
            }

            var appointment = appointmentFactory.BuildFromAddBookingRequest(addBookingRequest);

            // The appointment is saved into the room's mailbox and reloaded, and the conflict flag
            // below is read only after that save.
            exchangeDatasource.SaveAndLoad(appointment, addBookingRequest.RoomEmail.Address);

			if (appointment.HasConflictingMeetings)
            {
				// A conflicting booking therefore exists briefly and is removed again, so a
				// conflict leaves no appointment behind and the reply holds no booking.
				exchangeDatasource.DeleteAppointment(appointment);

                return new XmlResult(apiErrorResponseFactory.BuildBookingConflictResult("AddBooking"));
            }

            var booking = bookingApiFactory.BuildBooking(appointment, addBookingRequest.TimeZone);

            // A single booking is wrapped in a one-element array so adds and edits share the list
            // result shape of the Bookings action.
            var bookingResult = bookingApiFactory.BuildBookingsResult(addBookingRequest.RoomId, addBookingRequest.TimeZone, new[] { booking });

            return new XmlResult(bookingResult);
        }

        [RequireValidLicense(Order = 1)]
        [ExchangeAccess(Order = 2)]
        public ActionResult EditBooking(EditBookingRequest editBookingRequest)
        {
            if (!ModelState.IsValid)
            {
            	return new XmlResult(apiErrorResponseFactory.BuildMissingParamResponse("edit_booking", "EditBooking", "edit_booking"));
            }

            var appointment = exchangeDatasource.FindAppointment(editBookingRequest.BookingId);

            if (appointment == null)
            {
                return new XmlResult(apiErrorResponseFactory.BuildUnknownBookingResponse(editBookingRequest.BookingId));
            }

            // Conflicts are checked before any change is copied, so the detector compares the
            // stored appointment with the requested values, and a rejected edit leaves the
            // appointment neither modified nor saved.
            if (appointmentConflictDetector.ChangeWouldCauseConflict(appointment, editBookingRequest))
            {
                return new XmlResult(apiErrorResponseFactory.BuildBookingConflictResult("EditBooking"));
            }

            appointmentFactory.CopyUpdatesFromEditBookingRequest(appointment, editBookingRequest);

            // The response is built from the appointment after this update and reload, not from
            // the request values alone.
            exchangeDatasource.UpdateAndLoad(appointment);

            var booking = bookingApiFactory.BuildBooking(appointment, editBookingRequest.TimeZone);

            var bookingResult = bookingApiFactory.BuildBookingsResult(editBookingRequest.RoomId, editBookingRequest.TimeZone, new[] {booking});

            return new XmlResult(bookingResult);
        }

        [RequireValidLicense(Order = 1)]
        [ExchangeAccess(Order = 2)]
        public ActionResult DeleteBooking(DeleteBookingRequest deleteBookingRequest)
        {
            if (!ModelState.IsValid)
            {
            	return new XmlResult(apiErrorResponseFactory.BuildMissingParamResponse("delete_booking", "DeleteBooking", "delete_booking"));
            }

            var appointment = exchangeDatasource.FindAppointment(deleteBookingRequest.BookingId);

            if (appointment == null)
            {
                return new XmlResult(apiErrorResponseFactory.BuildUnknownBookingResponse(deleteBookingRequest.BookingId));
            }

            // Deletion runs only after the lookup succeeded; the success reply carries just the Ok
            // status code and no booking data.
            exchangeDatasource.DeleteAppointment(appointment);

            return new XmlResult(new DeleteBookingResult { ResultCode = ApiStatusCode.Ok});
        }

    }
}
