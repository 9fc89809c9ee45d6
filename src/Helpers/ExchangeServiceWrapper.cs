/*
 * Adapts the EWS ExchangeService to IExchangeService and is registered as a single shared
 * instance. Search results are wrapped in AppointmentWrapper, and loads request first-class
 * properties with text bodies. Autodiscovery accepts only HTTPS redirects and traces to the debug
 * log when the site configuration enables it. Loading an appointment fills the underlying EWS item
 * first and then copies its values into the wrapper.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using StructureMap;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Autodiscover;
using ExchangeCloudConnector.Exceptions;

namespace ExchangeCloudConnector.Helpers
{
    [PluginFamily(IsSingleton = true)]
    class ExchangeServiceWrapper: IExchangeService
    {
        private ExchangeService exchangeService;
        private SiteConfiguration siteConfiguration;

        public ExchangeServiceWrapper(ExchangeService exchangeService, SiteConfiguration siteConfiguration)
        {
            this.exchangeService = exchangeService;
            this.siteConfiguration = siteConfiguration;
        }

        /// <summary>
        /// Any EWS failure is rethrown as CalendarAccessException, which callers such as
        /// FindRelatedAppointment rely on.
        /// </summary>
        public IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, CalendarView calendarView)
        {
            try
            {
                // Map is lazy, so the wrappers are created when the caller enumerates, after this
                // try has been left.
                return exchangeService.FindAppointments(folderId, calendarView).Map(x => new AppointmentWrapper(x));

            }
            catch(Exception ex)
            {
                throw new CalendarAccessException(ex.Message,ex);
            }
               
        }

        public IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, ItemView itemView, SearchFilter filter)
        {
            try
            {
                // The cast to Appointment likewise runs during later enumeration, outside this
                // try.
                return exchangeService.FindItems(folderId, filter, itemView).Map(x => new AppointmentWrapper((Appointment)x));

            }
            catch (Exception ex)
            {
                throw new CalendarAccessException(ex.Message, ex);
            }
            
        }

        public void LoadServiceObject(ServiceObject serviceObject, IEnumerable<PropertyDefinitionBase> additionalProperties = null)
        {
            // Bodies are requested as plain text rather than HTML.
            serviceObject.Load(new PropertySet(BasePropertySet.FirstClassProperties, additionalProperties){RequestedBodyType = BodyType.Text});
        }

        public void AutoDiscoverUrl()
        {
            enableAutoDiscoverTracingIfConfigured();

            try
            {
                // The configured user name is the address autodiscovery starts from.
                exchangeService.AutodiscoverUrl(siteConfiguration.UserName, (string redirectionUrl) =>
                {
                    Uri redirectionUri;
                    // Redirects are followed only to absolute HTTPS URLs; anything else is
                    // refused.
                    return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri)
                           && redirectionUri.Scheme == Uri.UriSchemeHttps;
                });
            }
            finally
            {
                // Runs even when discovery throws, so tracing is off again once this call ends.
                disableAutoDiscoverTracing();
            }
        }

        private void enableAutoDiscoverTracingIfConfigured()
        {
            if (siteConfiguration.EnableExchangeAutoDiscoveryTracing)
            {
                exchangeService.TraceEnabled = true;
                exchangeService.TraceListener = new TraceListener();
            }
        }

        private void disableAutoDiscoverTracing()
        {
            // Turns tracing off whenever it is on, whether or not this class turned it on.
            if (exchangeService.TraceEnabled)
            {
                exchangeService.TraceEnabled = false;
                exchangeService.TraceListener = null;
            }
        }

        public NameResolutionCollection ResolveName(string name, ResolveNameSearchLocation resolveNameSearchLocation, bool returnContactDetails)
        {
            return exchangeService.ResolveName(name, resolveNameSearchLocation, returnContactDetails);
        }

        public void LoadAppointment(AppointmentWrapper appointmentWrapper, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            // The order matters: wrapped properties are copied only after the EWS item has been
            // loaded.
            LoadServiceObject(appointmentWrapper.ConcreteAppointment,additionalProperties);
            appointmentWrapper.LoadWrappedProperties();
        }

        public AppointmentWrapper BindAppointment(ItemId itemId)
        {
            // Bind fetches the item from the server at once, and its errors are not translated
            // here; FindAppointment catches ServiceRemoteException from this call.
            return new AppointmentWrapper(Appointment.Bind(exchangeService, itemId));
             
        }


        public virtual void SetEwsServerUrl(string ewsServerUrl)
        {
            // A malformed URL throws UriFormatException; no discovery runs when this is used.
            exchangeService.Url = new Uri(ewsServerUrl);
        }
    }
}
