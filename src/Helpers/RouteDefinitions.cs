/*
 * Registers the application's routes. Every API command shares the path api and is told apart by
 * its command request parameter through UrlParameterRoute, while the admin and error pages use
 * ordinary MVC routes.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace ExchangeCloudConnector.Helpers
{
    public static class RouteDefinitions
    {
        /// <summary>
        /// Converts the anonymous defaults object into a RouteValueDictionary so its controller and
        /// action properties become route values.
        /// </summary>
        public static void MapUrlParameterRoute(this RouteCollection routes, string url, string urlParameter, string urlValue, object routeDef)
        {
            routes.Add(new UrlParameterRoute(url, urlParameter, urlValue) { Defaults = new RouteValueDictionary(routeDef) });
        }

        public static void AddRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapUrlParameterRoute("api", "command", "about_connector", new { controller = "Api", action = "About" });
            routes.MapUrlParameterRoute("api", "command", "get_bookings", new { controller = "Api", action = "Bookings" });
            routes.MapUrlParameterRoute("api", "command", "add_booking", new { controller = "Api", action = "AddBooking" });
            routes.MapUrlParameterRoute("api", "command", "edit_booking", new { controller = "Api", action = "EditBooking" });
            routes.MapUrlParameterRoute("api", "command", "delete_booking", new { controller = "Api", action = "DeleteBooking" });
            // With * any command value, even a missing one, matches on the api path, so
            // command=foo lands on ApiError.NotFound. Routes are tried in order, so this line must
            // stay after the specific commands or it would capture them.
            routes.MapUrlParameterRoute("api", "command", "*", new { controller = "ApiError", action = "NotFound" });
            routes.MapRoute("Administration", "admin", new { controller = "Admin", action = "Configuration" });
            routes.MapRoute("NotFound", "Error/NotFound", new { controller = "ApiError", action = "NotFound", id = UrlParameter.Optional });
            // The site root and any unmatched controller path fall back to the admin configuration
            // page.
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Admin", action = "Configuration", id = UrlParameter.Optional });
        }
    }
}
