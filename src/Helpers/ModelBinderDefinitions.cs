/*
 * Registers the MVC model binders for the four booking request types. A second Add for the same
 * type would throw, so the configured flag on this shared singleton turns repeat calls into
 * no-ops.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    [PluginFamily(IsSingleton = true)]
    public class ModelBinderDefinitions
    {
        private bool configured;

        public void DefineBindings()
        {
            if (!configured)
            {
                ModelBinders.Binders.Add(typeof (GetBookingsRequest), new GetBookingsBinder());
                // The add, edit and delete binders come from the StructureMap container so their
                // dependencies are supplied; the get binder is created directly.
                ModelBinders.Binders.Add(typeof(AddBookingRequest), ObjectFactory.GetInstance<AddBookingBinder>());
                ModelBinders.Binders.Add(typeof(EditBookingRequest), ObjectFactory.GetInstance<EditBookingBinder>());
                ModelBinders.Binders.Add(typeof(DeleteBookingRequest), ObjectFactory.GetInstance<DeleteBookingBinder>());
                configured = true;
            }
        }
    }
}
