/*
 * Reads and writes room-calendar appointments through IExchangeService, wrapping each one in
 * AppointmentWrapper. FindBookings turns an API request into a folder and calendar view via
 * ExchangeRequestBuilder, keeps only accepted or organized meetings, and loads them. Saves and
 * updates reload the item with three custom extended properties plus the conflicting meeting
 * count. FindRelatedAppointment finds the copy of a meeting in another mailbox by matching a
 * binary meeting property against the base64 form of the iCal UID, and lookup misses return null
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;


namespace ExchangeCloudConnector.Helpers
{
    public class ExchangeDatasource
    {
        private IExchangeService exchangeService;
        private readonly ExchangeRequestBuilder exchangeRequestBuilder;
        private readonly IEnumerable<PropertyDefinitionBase> additionalProperties;
        /// <summary>
        /// Custom appointment properties stored as string arrays; they are read back only because
        /// they are listed in additionalProperties.
        /// </summary>
        public static ExtendedPropertyDefinition ExtendedHostNameProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "HostName", MapiPropertyType.StringArray);
        public static ExtendedPropertyDefinition ExtendedMeetingStartedProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "MeetingStarted", MapiPropertyType.StringArray);
        public static ExtendedPropertyDefinition ExtendedImpromptuProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "Impromptu", MapiPropertyType.StringArray);

        public ExchangeDatasource(IExchangeService exchangeService, ExchangeRequestBuilder exchangeRequestBuilder)
        {
            additionalProperties = new PropertyDefinitionBase[] {
                AppointmentSchema.ConflictingMeetingCount,
                ExtendedHostNameProperty,
                ExtendedMeetingStartedProperty,
                ExtendedImpromptuProperty};

            this.exchangeService = exchangeService;
            this.exchangeRequestBuilder = exchangeRequestBuilder;
        }

        /// <summary>
        /// Each enumerates immediately, so every matching appointment is loaded, with no additional
        /// properties, before this method returns.
        /// </summary>
        public virtual IEnumerable<AppointmentWrapper> FindBookings(GetBookingsRequest bookingsRequest)
        {
            ExchangeRequest exchangeRequest = exchangeRequestBuilder.BuildAppointmentsRequest(bookingsRequest);
            
            return exchangeService.FindAppointments(exchangeRequest.FolderId, exchangeRequest.CalendarView)
                                  .Where(x => x.MyResponseType == MeetingResponseType.Accept || x.MyResponseType == MeetingResponseType.Organizer)
                                  .ToCachingEnumerable()
                                  .Each(a => exchangeService.LoadAppointment(a, null));
        }

        public virtual void UpdateAndLoad(AppointmentWrapper appointmentWrapper)
        {
            // Conflicts are resolved automatically and updates go to all attendees; the reload
            // afterwards refreshes the wrapper from the server.
            appointmentWrapper.Update(ConflictResolutionMode.AutoResolve, SendInvitationsOrCancellationsMode.SendOnlyToAll);
            exchangeService.LoadAppointment(appointmentWrapper, additionalProperties);
        }

        public virtual void SaveAndLoad(AppointmentWrapper appointmentWrapper, string roomEmail)
        {
            // The appointment goes into the room mailbox's Calendar folder, not the connecting
            // account's.
            var folderId = new FolderId(WellKnownFolderName.Calendar, new Mailbox(roomEmail));
            appointmentWrapper.Save(folderId);
            exchangeService.LoadAppointment(appointmentWrapper, additionalProperties);
        }

        public virtual void DeleteAppointment(AppointmentWrapper appointment)
        {
            // HardDelete removes the item permanently instead of moving it to Deleted Items.
            appointment.Delete(DeleteMode.HardDelete);
        }

        public virtual AppointmentWrapper FindAppointment(string bookingId)
        {
            try
            {
                // Any EWS remote error, including an id that matches no item, yields null.
                return exchangeService.BindAppointment(new ItemId(bookingId));
            }
            catch (ServiceRemoteException)
            {
                return null;
            }
        }

        public virtual AppointmentWrapper FindRelatedAppointment(AppointmentWrapper appointmentWrapper, string mailbox)
        {
            string bookingUID = GetObjectIdStringFromUid(appointmentWrapper.ICalUid);

            var filter = new SearchFilter.IsEqualTo()
            {
                PropertyDefinition = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting,
                                                                       3, MapiPropertyType.Binary),
                Value = bookingUID

            };

            // Only the first match is requested.
            var propertiesView = new ItemView(1) { PropertySet = new PropertySet(BasePropertySet.FirstClassProperties) };
            
            try
            {
                // The wrapper rethrows EWS failures as CalendarAccessException, which is caught
                // below and treated the same as no match.
                AppointmentWrapper relatedAppointment = exchangeService.FindAppointments(new FolderId(WellKnownFolderName.Calendar, new Mailbox(mailbox)), propertiesView, filter).FirstOrDefault();

                if (relatedAppointment != null)
                {
                    exchangeService.LoadAppointment(relatedAppointment, additionalProperties);
                    relatedAppointment.LoadWrappedProperties();
                }
                return relatedAppointment;
            }
            catch (CalendarAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the string as hex pairs, so "0A1B" gives bytes 0x0A and 0x1B and the result
        /// "Chs=". An odd trailing character is dropped, and a non-hex pair throws FormatException.
        /// </summary>
        private static string GetObjectIdStringFromUid(string id)
        {
            byte[] bytes = new byte[id.Length / 2];
            for (int i = 0; i < id.Length / 2; i++)
            {
                bytes[i] = byte.Parse(id.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return Convert.ToBase64String(bytes);
        }

    }
}
