/*
 * Lets callers search, bind and load Exchange appointments through an interface that returns and
 * takes AppointmentWrapper rather than raw EWS Appointment objects. FindAppointments has two
 * overloads: one searches a calendar view and one searches an item view with a filter.
 * SetEwsServerUrl and AutoDiscoverUrl are the two shown ways to point the service at a server.
 */
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using ExchangeCloudConnector.Models;

namespace ExchangeCloudConnector.Helpers
{
    public interface IExchangeService
    {
        IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, CalendarView calendarView);

        IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, ItemView itemView, SearchFilter searchFilter);

        void LoadServiceObject(ServiceObject serviceObject, IEnumerable<PropertyDefinitionBase> additionalProperties = null);

        void AutoDiscoverUrl();

        NameResolutionCollection ResolveName(string name, ResolveNameSearchLocation resolveNameSearchLocation, bool returnContactDetails);

        void LoadAppointment(AppointmentWrapper appointmentWrapper, IEnumerable<PropertyDefinitionBase> additionalProperties = null);

        AppointmentWrapper BindAppointment(ItemId itemId);

        void SetEwsServerUrl(string ewsServerUrl);
    }
}
