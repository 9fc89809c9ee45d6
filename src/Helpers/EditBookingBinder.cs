/*
 * Binds the edit-booking form into an EditBookingRequest. Every "new_" field is optional. New
 * start and end times are converted from the caller's time zone, and the booking id is decoded
 * from base-64. Unlike the add binder, it neither connects to Exchange nor resolves the room.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Controllers;

namespace ExchangeCloudConnector.Helpers
{
    public class EditBookingBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var valueProvider = bindingContext.ValueProvider;

            var timeZone = valueProvider.SafelyGetValue("time_zone");
            var impromptu = valueProvider.SafelyGetValue("impromptu").TryParse();
            var meetingStarted = valueProvider.SafelyGetValue("meeting_started").TryParse();

            // Each date is converted together with its time and the request's time zone. The
            // conflict detector falls back to the appointment's current times when these come out
            // null.
            var newStartTime = DateHelper.ConvertFromRoomWizard(valueProvider.SafelyGetValue("new_start_date"), 
                valueProvider.SafelyGetValue("new_start_time"), timeZone);

            var newEndTime = DateHelper.ConvertFromRoomWizard(valueProvider.SafelyGetValue("new_end_date"), 
                valueProvider.SafelyGetValue("new_end_time"), timeZone);

            // Validation runs on the controller after this object is built. Errors go to
            // ModelState rather than stopping the bind.
            var request = new EditBookingRequest
                              {
                                  RoomId = valueProvider.SafelyGetValue("room_id"),
                                  BookingId = valueProvider.SafelyGetValue("booking_id").DecodeBase64String(),
                                  NewStartTime = newStartTime,
                                  NewEndTime = newEndTime,
                                  NewHost = valueProvider.SafelyGetValue("new_host"),
                                  NewPurpose = valueProvider.SafelyGetValue("new_purpose"),
                                  NewEmail = valueProvider.SafelyGetValue("new_email"),
                                  NewPhone = valueProvider.SafelyGetValue("new_phone"),
                                  NewNotes = valueProvider.SafelyGetValue("new_notes"),
                                  TimeZone = timeZone,
                                  Operation = valueProvider.SafelyGetValue("operation"),
                                  Impromptu = impromptu,
                                  MeetingStarted = meetingStarted
                              };
            ((ApiController)controllerContext.Controller).TryValidateModel(request);
            return request;
        }
    }
}
