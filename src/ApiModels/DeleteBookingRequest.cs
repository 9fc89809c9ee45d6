/*
 * Carries the room and booking identifiers for a delete call; unlike the other request models,
 * neither field is marked Required.
 */
namespace ExchangeCloudConnector.ApiModels
{
	public class DeleteBookingRequest
	{
		public string RoomId { get; set; }

		public string BookingId { get; set; }
	}
}
