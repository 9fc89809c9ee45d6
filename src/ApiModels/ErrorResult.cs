/*
 * The error reply: the common result fields plus an optional booking error code and debug block,
 * stamped with the current date and time when it is constructed.
 */
using System;
using System.Xml.Serialization;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.ApiModels
{
	[XmlRoot(ElementName = "result", Namespace = RESULT_NAMESPACE_URI)]
	public class ErrorResult : ResultBase
	{
		[XmlElement(ElementName = "result_code", Namespace = BOOKING_NAMESPACE_URI)]
		public RoomBookingError? BookingError { get; set; }

		[XmlElement(ElementName = "debug")]
		public DebugInfo DebugInfo { get; set; }

        /// <summary>
        /// The date and time are filled in here from a single clock reading, with no time zone
        /// passed, so every error result carries a timestamp even if the caller sets nothing else.
        /// </summary>
        public ErrorResult()
        {
            var date = DateTime.Now;
            Date = DateHelper.RoomWizardDate(date, null);
            Time = DateHelper.RoomWizardTime(date, null);
        }
	}
}
