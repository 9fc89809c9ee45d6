/*
 * Binds the delete form's room id and booking id. It decodes the booking id from the base-64 form
 * that bookings are listed with.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Controllers;

namespace ExchangeCloudConnector.Helpers
{
    public class DeleteBookingBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var valueProvider = bindingContext.ValueProvider;
            var request = new DeleteBookingRequest
            {
                RoomId = valueProvider.SafelyGetValue("room_id"),
                BookingId = valueProvider.SafelyGetValue("booking_id").DecodeBase64String()
            };
            ((ApiController)controllerContext.Controller).TryValidateModel(request);
            return request;
        }
    }
}
