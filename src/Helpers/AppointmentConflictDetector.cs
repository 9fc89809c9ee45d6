/*
 * Checks whether moving a booking would collide with other bookings in the same room. It searches
 * the room over the proposed time range and ignores the booking being edited.
 */
using System;
using System.Linq;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Models;

namespace ExchangeCloudConnector.Helpers
{
    public class AppointmentConflictDetector
    {
        private readonly ExchangeDatasource exchangeDatasource;

        public AppointmentConflictDetector(ExchangeDatasource exchangeDatasource)
        {
            this.exchangeDatasource = exchangeDatasource;
        }

        /// <summary>
        /// A null new start or end keeps the appointment's current value. For example, moving only
        /// the end to 12:00 searches from the current start (plus one second) to 12:00.
        /// </summary>
        public virtual bool ChangeWouldCauseConflict(AppointmentWrapper appointment, EditBookingRequest request)
        {
            var start = request.NewStartTime ?? appointment.Start;
            var end = request.NewEndTime ?? appointment.End;

            // make it one second after the start time to allow instantaneous meeting boundaries
            start = start.AddSeconds(1);

            var findBookingsRequest = new GetBookingsRequest
                                          {
                                              RoomId = request.RoomId,
                                              StartTime = start,
                                              EndTime = end
                                          };
            // BookingId must already be the decoded UniqueId, as EditBookingBinder supplies it, so
            // the booking's own entry is filtered out. Any remaining match counts as a conflict.
            var numberOfOverlappingBookings = exchangeDatasource.FindBookings(findBookingsRequest)
                .Where(x => x.Id.UniqueId != request.BookingId)
                .Count();
            return numberOfOverlappingBookings != 0;
        }
    }
}
