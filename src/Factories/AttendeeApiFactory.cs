/*
 * Turns the attendees of an Exchange appointment into API attendee records for the booking
 * response. BuildAttendees chooses whether to read attendees from the organizer's copy or from the
 * given appointment, then converts each attendee through BuildApiAttendee. That step resolves the
 * address to an Exchange user for the display name and business phone, and falls back to bare
 * details when the user cannot be found. Roles are decided by comparing addresses with the given
 * appointment's organizer, and response types become status strings through ResponseMap. When no
 * attendee is found at all, a single host record is made up from the host name or the organizer's
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;
using Attendee = Microsoft.Exchange.WebServices.Data.Attendee;

namespace ExchangeCloudConnector.Factories
{
    public class AttendeeApiFactory
    {
    	private readonly ExchangeNameResolver exchangeNameResolver;

    	private const string ATTENDEE = "attendee";
		private const string HOST = "host";
		/// <summary>
		/// Organizer and Unknown responses are reported as "noresponse", the same as no reply, so
		/// only accept, decline and tentative have distinct strings.
		/// </summary>
		private static readonly Dictionary<MeetingResponseType, string> ResponseMap = new Dictionary
			<MeetingResponseType, string>
								{
									{MeetingResponseType.Accept, "accepted"},
									{MeetingResponseType.Decline, "declined"},
									{MeetingResponseType.Tentative, "tentative"},
									{MeetingResponseType.NoResponseReceived, "noresponse"},
									{MeetingResponseType.Organizer, "noresponse"},
									{MeetingResponseType.Unknown, "noresponse"}
								};

    	public AttendeeApiFactory(ExchangeNameResolver exchangeNameResolver)
    	{
    		this.exchangeNameResolver = exchangeNameResolver;
    	}

    	public virtual AttendeesCollection BuildAttendees(AppointmentWrapper appointment, AppointmentWrapper organizersAppointment)
    	{
			var attendees = new List<Attendee>();

    		// With the organizer's copy, its optional and required attendees are listed, then any
    		// required attendee on this appointment whose address equals that organizer's; no
    		// duplicates are removed.
    		if (organizersAppointment != null)
    		{
				attendees.AddRange(organizersAppointment.OptionalAttendees);

				attendees.AddRange(organizersAppointment.RequiredAttendees);

				attendees.AddRange(appointment.RequiredAttendees.Where(a => a.Address == organizersAppointment.Organizer.Address));
    		}
    		else
    		{
				attendees.AddRange(appointment.OptionalAttendees);

				attendees.AddRange(appointment.RequiredAttendees);
    		}

    		// Roles are always judged against this appointment's organizer, even when the attendee
    		// list came from the organizer's copy.
    		var apiAttendees = new List<ApiModels.Attendee>(attendees.Map(x => BuildApiAttendee(x, appointment.Organizer)));

			// An empty list still yields one host: the HostName property if set, otherwise the
			// organizer's display name, resolved through LookupOrganizer.
			if (apiAttendees.Count == 0)
			{
				string name = appointment.HostName ?? appointment.Organizer.Name;

				apiAttendees.Add(LookupOrganizer(name));
			}

    		return new AttendeesCollection
				   {
					   Attendees = apiAttendees,
				   };
    	}

    	/// <summary>
    	/// The host record is always marked accepted; if the name cannot be resolved, it keeps the
    	/// raw name and leaves email and phone unset.
    	/// </summary>
    	private ApiModels.Attendee LookupOrganizer(string name)
    	{		    		
    		try
    		{
				var exchangeUser = exchangeNameResolver.ResolveName(name);

				var phone = LookupPhoneNumber(exchangeUser);

    			return new ApiModels.Attendee
				{
					Role = HOST,
					Email = exchangeUser.Mailbox.Address,
					Name = exchangeUser.Contact.DisplayName,
					Phone = phone,
					Status = ResponseMap[MeetingResponseType.Accept],
				};

    		}
    		catch (ExchangeUserNotFoundException)
    		{
				return new ApiModels.Attendee
				{
					Role = HOST,					
					Name = name,
					Status = ResponseMap[MeetingResponseType.Accept],
				};
    		}
    	}

		/// <summary>
		/// Because an out argument is always assigned by the callee, the "" starting value is
		/// replaced; with no business phone the result is whatever TryGetValue assigns on a miss.
		/// </summary>
		private static string LookupPhoneNumber( ExchangeUser exchangeUser)
		{
			string phone = "";

			exchangeUser.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessPhone, out phone);

			return phone;
		}

    	/// <summary>
    	/// An unresolved address still yields role, email and status, but no name or phone.
    	/// </summary>
    	private ApiModels.Attendee BuildApiAttendee(Attendee attendee, EmailAddress organizer)
    	{
			try
			{
				var exchangeUser = exchangeNameResolver.ResolveName(attendee.Address);

				var phone = LookupPhoneNumber(exchangeUser);

				return new ApiModels.Attendee
				{
					Role = DetermineRole(attendee, organizer),
					Email = attendee.Address,
					Name = exchangeUser.Contact.DisplayName,
					Phone = phone,
					Status = MapResponseType(attendee),
				};

			}
			catch (ExchangeUserNotFoundException)
			{
				return new ApiModels.Attendee
				{
					Role = DetermineRole(attendee, organizer),
					Email = attendee.Address,
					Status = MapResponseType(attendee),
				};
			}
    	}

		/// <summary>
		/// String == compares ordinally and case-sensitively, so organizer "a@x" and attendee "A@x"
		/// give "attendee".
		/// </summary>
		private static string DetermineRole(Attendee attendee, EmailAddress organizer)
		{
			return organizer.Address == attendee.Address ? HOST : ATTENDEE;
		}

		private static string MapResponseType(Attendee attendee)
		{
			// A missing response type is reported as "noresponse".
			return attendee.ResponseType.HasValue ? ResponseMap[attendee.ResponseType.Value] : ResponseMap[MeetingResponseType.NoResponseReceived];
		}
    }
}
