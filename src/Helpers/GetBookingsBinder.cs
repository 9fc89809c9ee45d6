/*
 * An MVC model binder that builds a GetBookingsRequest from the range start and end dates and
 * times, the time zone and the room id. It converts each date and time pair to a local DateTime
 * through DateHelper and then validates the request through the ApiController.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using System;

namespace ExchangeCloudConnector.Helpers
{
    public class GetBookingsBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var valueProvider = bindingContext.ValueProvider;

            var startDate = valueProvider.SafelyGetValue("range_start_date");
            var startTime = valueProvider.SafelyGetValue("range_start_time");
            var endDate = valueProvider.SafelyGetValue("range_end_date");
            var endTime = valueProvider.SafelyGetValue("range_end_time");
            var timeZone = valueProvider.SafelyGetValue("time_zone");
            var roomId = valueProvider.SafelyGetValue("room_id");

            var request = new GetBookingsRequest
            {
                StartTime = DateHelper.ConvertFromRoomWizard(startDate, startTime, timeZone),
                EndTime = DateHelper.ConvertFromRoomWizard(endDate, endTime, timeZone),
                TimeZone = timeZone,
                RoomId = roomId
            };

            ((Controllers.ApiController)controllerContext.Controller).TryValidateModel(request);
            // Validation errors land in the controller's ModelState, and the request is returned
            // either way.
            return request;
        }

    }
}
