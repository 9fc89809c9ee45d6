/*
 * Translates booking API requests into Exchange Web Services appointments.
 * BuildFromAddBookingRequest creates a new appointment on the injected ExchangeService, adds the
 * room as a resource, and stores host, email, phone and the impromptu flag as string extended
 * properties in the Appointment property set. CopyUpdatesFromEditBookingRequest changes an
 * existing wrapped appointment in place and writes the same property names through
 * SetStringProperty, so an edit overwrites the values an add stored. Neither method saves
 * anything; the caller persists the appointment afterwards.
 */
using System;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Factories
{
    public class AppointmentFactory
    {
    	private readonly ExchangeService exchangeService;

    	public AppointmentFactory(ExchangeService exchangeService)
    	{
    		this.exchangeService = exchangeService;
    	}

    	public virtual AppointmentWrapper BuildFromAddBookingRequest(AddBookingRequest addBookingRequest)
    	{
            // Binding the appointment to the injected service is what lets the datasource save it
            // later; Notes always become a plain-text body.
            var appointment = new Appointment(exchangeService)
            {
                Subject = addBookingRequest.Purpose, 
                Body = new MessageBody(BodyType.Text, addBookingRequest.Notes),
            };

            // The room mailbox is added as a resource attendee, and that invitation is what books
            // the room.
            appointment.Resources.Add(addBookingRequest.RoomEmail.Address);
            // Value throws InvalidOperationException when the time is null, so both times must be
            // present; the controller's ModelState check runs before this.
            appointment.Start = addBookingRequest.StartTime.Value;
            appointment.End = addBookingRequest.EndTime.Value;

            // Add skips both null and empty strings, whereas edit writes an empty string; for
            // example an edit with NewHost "" stores an empty HostName, while null leaves it
            // unchanged.
            if (!string.IsNullOrEmpty(addBookingRequest.Host))
            {
                appointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "HostName",
                                                   MapiPropertyType.String), addBookingRequest.Host);
            }

            if (!string.IsNullOrEmpty(addBookingRequest.Email))
            {
                appointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "Email",
                                                   MapiPropertyType.String), addBookingRequest.Email);
            }

            if (!string.IsNullOrEmpty(addBookingRequest.Phone))
            {
                appointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "Phone",
                                                   MapiPropertyType.String), addBookingRequest.Phone);
            }

            // Impromptu is written on every add, whatever its value, as the string ToXmlString
            // produces.
            appointment.SetExtendedProperty(
                new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "Impromptu",
                                               MapiPropertyType.String), addBookingRequest.Impromptu.ToXmlString());

            return new AppointmentWrapper
            {
                ConcreteAppointment = appointment
            };
    	}

        /// <summary>
        /// Sets each given New* value on the wrapped appointment, the only object that Update
        /// saves; the flags are always written, as BuildFromAddBookingRequest writes Impromptu.
        /// </summary>
        public virtual void CopyUpdatesFromEditBookingRequest(AppointmentWrapper appointmentWrapper, EditBookingRequest editBookingRequest)
        {
            var appointment = appointmentWrapper.ConcreteAppointment;

            // Each update is applied only when supplied: a null time, purpose or notes leaves the
            // stored value as it was.
            if (editBookingRequest.NewStartTime.HasValue)
            {
                appointment.Start = editBookingRequest.NewStartTime.Value;
            }

            if (editBookingRequest.NewEndTime.HasValue)
            {
                appointment.End = editBookingRequest.NewEndTime.Value;
            }

            if (editBookingRequest.NewPurpose != null)
            {
                appointment.Subject = editBookingRequest.NewPurpose;
            }

            // An empty NewNotes replaces the body with empty text; only null keeps the existing
            // body.
            if (editBookingRequest.NewNotes != null)
            {
                appointment.Body = new MessageBody(BodyType.Text, editBookingRequest.NewNotes);
            }

            SetStringProperty(appointment, "HostName", editBookingRequest.NewHost);
            SetStringProperty(appointment, "Email", editBookingRequest.NewEmail);
            SetStringProperty(appointment, "Phone", editBookingRequest.NewPhone);
            SetStringProperty(appointment, "Impromptu", editBookingRequest.Impromptu.ToXmlString());
            // MeetingStarted is set only during edits; a new booking never receives this property.
            SetStringProperty(appointment, "MeetingStarted", editBookingRequest.MeetingStarted.ToXmlString());
        }

        /// <summary>
        /// Each call builds a new string property definition from the Appointment set and the name,
        /// so the same name always addresses the same stored property; null means keep the current
        /// value.
        /// </summary>
        private static void SetStringProperty(Appointment appointment, string name, string value)
        {
            if (value != null)
            {
                appointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, name,
                                                   MapiPropertyType.String), value);
            }
        }
    }
}
