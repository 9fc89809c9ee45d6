/*
 * Binds a request to change an existing booking; only the room and booking identifiers are
 * required, and every other field is optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ExchangeCloudConnector.ApiModels
{
	public class EditBookingRequest
	{
		[Required]
		public string RoomId { get; set; }

		[Required]
		public string BookingId { get; set; }
	
		public DateTime? NewStartTime { get; set; }

		public DateTime? NewEndTime { get; set; }
		
		public string NewHost { get; set; }
		
		public string NewPurpose { get; set; }
		
		public string NewEmail { get; set; }
		
		public string NewPhone { get; set; }
		
		public string NewNotes { get; set; }

		public string TimeZone { get; set; }

		public string Operation { get; set; }

		/// <summary>
		/// Kept as raw text rather than a DateTime, unlike the new start and end times.
		/// </summary>
		public string OriginalEndTime { get; set; }

		public ApiFlag Impromptu { get; set; }

		public ApiFlag MeetingStarted { get; set; }
	}
}
