/*
 * The booking query for one room over a time range. Value equality covers all four fields, so two
 * requests with the same room, range and zone compare equal and hash alike, which suits use as a
 * dictionary or cache key.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ExchangeCloudConnector.ApiModels
{
    public class GetBookingsRequest : IEquatable<GetBookingsRequest>
    {
        [Required]
        public DateTime? StartTime { get; set; }

        [Required]
        public DateTime? EndTime { get; set; }

        public string TimeZone { get; set; }

        [Required]
        public string RoomId { get; set; }

        public bool Equals(GetBookingsRequest other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Nullable DateTime equality treats two nulls as equal; the strings compare ordinally
            // and case-sensitively through object.Equals.
            return other.StartTime.Equals(StartTime)
                && other.EndTime.Equals(EndTime)
                && Equals(other.TimeZone, TimeZone)
                && Equals(other.RoomId, RoomId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a subclass is never equal to a base
            // instance, which keeps the equality symmetric.
            if (obj.GetType() != typeof (GetBookingsRequest)) return false;
            return Equals((GetBookingsRequest) obj);
        }

        public override int GetHashCode()
        {
            // Each field is folded in by multiplying the running value by 397 and XORing the next
            // hash, with null counting as 0. For example, a request with every field null hashes
            // to 0.
            int result = StartTime.HasValue ? StartTime.Value.GetHashCode() : 0;
            result = (result*397) ^ (EndTime.HasValue ? EndTime.Value.GetHashCode() : 0);
            result = (result*397) ^ (TimeZone != null ? TimeZone.GetHashCode() : 0);
            result = (result*397) ^ (RoomId != null ? RoomId.GetHashCode() : 0);
            return result;
        }

        public static bool operator ==(GetBookingsRequest left, GetBookingsRequest right)
        {
            // The static object.Equals handles null on either side before calling the override, so
            // == works on null references without throwing.
            return Equals(left, right);
        }

        public static bool operator !=(GetBookingsRequest left, GetBookingsRequest right)
        {
            return !Equals(left, right);
        }
    }
}
