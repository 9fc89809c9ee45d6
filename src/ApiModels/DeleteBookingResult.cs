/*
 * The delete reply, which adds a booking-specific result_code to the common result fields.
 */
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
	[XmlRoot(ElementName = "result", Namespace = RESULT_NAMESPACE_URI)]
    public class DeleteBookingResult : ResultBase
    {
        /// <summary>
        /// This result_code is in the booking namespace, so it is a separate element from the base
        /// class's result_code. Being nullable, it is left out when unset.
        /// </summary>
        [XmlElement(ElementName = "result_code", Namespace = BOOKING_NAMESPACE_URI)]
		public RoomBookingError? BookingError { get; set; }
    }
}
