/*
 * Binds the add-booking form fields into an AddBookingRequest. Start and end date/time pairs are
 * converted from the caller's time zone, and the room id is resolved to its Exchange mailbox. The
 * request is then validated on the controller and returned.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Controllers;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    public class AddBookingBinder : IModelBinder
    {
        private readonly ExchangeNameResolver exchangeNameResolver;
        private readonly ExchangeAuthenticator exchangeAuthenticator;

        public AddBookingBinder(ExchangeNameResolver exchangeNameResolver, ExchangeAuthenticator exchangeAuthenticator)
        {
            this.exchangeNameResolver = exchangeNameResolver;
            this.exchangeAuthenticator = exchangeAuthenticator;
        }

        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            // The Exchange connection is set up before the name resolution below runs, since this
            // binder executes ahead of any action filter.
            exchangeAuthenticator.EnsureAuthenticated();

            var valueProvider = bindingContext.ValueProvider;

            string startDate = valueProvider.SafelyGetValue("start_date");
            string startTime = valueProvider.SafelyGetValue("start_time");
            string endDate = valueProvider.SafelyGetValue("end_date");
            string endTime = valueProvider.SafelyGetValue("end_time");
            string impromptu = valueProvider.SafelyGetValue("impromptu");
            string timeZone = valueProvider.SafelyGetValue("time_zone");

            EmailAddress roomEmail = null;
            string roomId = valueProvider.SafelyGetValue("room_id");
            // The room is only resolved when room_id is present. With no room id, RoomEmail stays
            // null and validation is left to judge the request.
            if (!string.IsNullOrEmpty(roomId))
            {
                roomEmail = exchangeNameResolver.ResolveName(roomId).Mailbox;
            }

            var request = new AddBookingRequest
                              {
                                  StartTime = DateHelper.ConvertFromRoomWizard(startDate, startTime, timeZone),
                                  EndTime = DateHelper.ConvertFromRoomWizard(endDate, endTime, timeZone),
                                  TimeZone = timeZone,
                                  RoomId = valueProvider.SafelyGetValue("room_id"),
                                  Purpose = valueProvider.SafelyGetValue("purpose"),
                                  Notes = valueProvider.SafelyGetValue("notes"),
                                  Host = valueProvider.SafelyGetValue("host"),
                                  Email = valueProvider.SafelyGetValue("email"),
                                  Phone = valueProvider.SafelyGetValue("phone"),
                                  RoomEmail = roomEmail,
                                  Impromptu = impromptu.TryParse()
                              };
            ((ApiController)controllerContext.Controller).TryValidateModel(request);
            return request;
        }
    }
}
