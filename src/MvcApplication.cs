/*
 * ASP.NET application start-up: registers areas, sets up the StructureMap container, adds the
 * global error filter, then defines routes, the controller factory and model binders.
 */
using System.Web.Mvc;
using System.Web.Routing;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Helpers;
using MvcContrib.ActionResults;
using StructureMap;

namespace ExchangeCloudConnector
{
    public class MvcApplication : System.Web.HttpApplication
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            RouteDefinitions.AddRoutes(routes);
            ControllerBuilder.Current.SetControllerFactory(new StructureMapControllerFactory());
            // This resolves from the container, so InjectionContextConfigurator.SetupContext must
            // already have run.
            ObjectFactory.GetInstance<ModelBinderDefinitions>().DefineBindings();
        }

        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            // Must come before RegisterRoutes, which uses the StructureMap controller factory and
            // container-built binder definitions.
            InjectionContextConfigurator.SetupContext();

            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);
        }

    }
}
