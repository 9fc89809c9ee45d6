/*
 * Wires the container into MVC dependency resolution at startup.
 */
using System.Web.Mvc;

namespace ExchangeCloudConnector.App_Start
{
    public static class StructuremapMvc
    {
        public static void Start()
        {
            // The container from IoC.Initialize is wrapped by SmDependencyResolver and installed
            // as MVC's global resolver.
            var container = IoC.Initialize();
            DependencyResolver.SetResolver(new SmDependencyResolver(container));
        }
    }
}
