/*
 * Builds the Exchange calendar query for a bookings request. The room id is resolved to a mailbox
 * address, and a calendar view over the requested range is aimed at that room's Calendar folder.
 */
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Helpers;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Factories
{
    public class ExchangeRequestBuilder
    {
        private readonly ExchangeNameResolver exchangeNameResolver;

        public ExchangeRequestBuilder(ExchangeNameResolver exchangeNameResolver)
        {
            this.exchangeNameResolver = exchangeNameResolver;
        }

        /// <summary>
        /// StartTime and EndTime must both be set, because .Value on an empty nullable throws
        /// InvalidOperationException. The room id must also resolve, or .Mailbox is read from
        /// whatever ResolveName returns.
        /// </summary>
        public virtual ExchangeRequest BuildAppointmentsRequest(GetBookingsRequest bookingsRequest)
        {
            var roomEmail = exchangeNameResolver.ResolveName(bookingsRequest.RoomId)
                                                .Mailbox.Address;

            // The property set adds the three extended properties to the first-class ones, so each
            // item arrives with the host name, meeting-started and impromptu values already
            // loaded. Shallow traversal leaves out soft-deleted items.
            return new ExchangeRequest
                       {
                           CalendarView = new CalendarView(bookingsRequest.StartTime.Value, bookingsRequest.EndTime.Value) { Traversal = ItemTraversal.Shallow, PropertySet = new PropertySet(BasePropertySet.FirstClassProperties, ExchangeDatasource.ExtendedHostNameProperty, ExchangeDatasource.ExtendedMeetingStartedProperty, ExchangeDatasource.ExtendedImpromptuProperty) },
                           FolderId = new FolderId(WellKnownFolderName.Calendar, roomEmail)
                       };
        }
    }

    /// <summary>
    /// Holds the two pieces a calendar search needs: the folder to search and the view that limits
    /// it.
    /// </summary>
    public class ExchangeRequest
    {
        public FolderId FolderId { get; set; }
        public CalendarView CalendarView { get; set; }
    }
}
