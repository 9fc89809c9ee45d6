/*
 * Holds the fields bound from a request to create a booking in a room; the Required attributes
 * drive model validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.ApiModels
{
	public class AddBookingRequest
	{
		/// <summary>
		/// The times are nullable so that Required can detect a missing value. A plain DateTime
		/// would silently bind to its default instead.
		/// </summary>
		[Required]
		public DateTime? StartTime { get; set; }

		[Required]
		public DateTime? EndTime { get; set; }

		public string TimeZone { get; set; }

		[Required]
		public string RoomId { get; set; }

		public string Purpose { get; set; }

		public string Notes { get; set; }

		public string Host { get; set; }

		public string Email { get; set; }

		public string Phone { get; set; }

		/// <summary>
		/// Typed with the Exchange Web Services EmailAddress rather than a string.
		/// </summary>
		public EmailAddress RoomEmail { get; set; }

		public ApiFlag Impromptu { get; set; }
	}
}
