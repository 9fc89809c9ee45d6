/*
 * Exception filter for API actions. It turns any unhandled exception into the API's XML error
 * document, so the client never sees a server error page.
 */
using System;
using System.Web.Mvc;
using System.Web.Routing;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Models;
using MvcContrib.ActionResults;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    public class ApiExceptionFilterAttribute : FilterAttribute, IExceptionFilter
    {
        private readonly ApiErrorResponseFactory apiErrorResponseFactory;

        /// <summary>
        /// The parameterless constructor serves attribute usage, where no arguments can be
        /// injected. It pulls the factory from the StructureMap container instead.
        /// </summary>
        public ApiExceptionFilterAttribute()
        {
            apiErrorResponseFactory = ObjectFactory.GetInstance<ApiErrorResponseFactory>();
        }

        public ApiExceptionFilterAttribute(ApiErrorResponseFactory apiErrorResponseFactory)
        {
            this.apiErrorResponseFactory = apiErrorResponseFactory;
        }

        public void OnException(ExceptionContext filterContext)
        {
            // The route is passed as null when it is not a UrlParameterRoute, and the action name
            // comes from the route values.
            var route = filterContext.RouteData.Route as UrlParameterRoute;
            var errorResult = apiErrorResponseFactory.BuildExceptionResponse(filterContext.Exception, route, filterContext.RouteData.Values["action"] as string);
            filterContext.Result = new XmlResult(errorResult);
            // Marking the exception handled stops ASP.NET's default error handling. The status is
            // forced to 200, so callers must read the failure from the XML body rather than from
            // the HTTP status.
            filterContext.ExceptionHandled = true;
            filterContext.HttpContext.Response.StatusCode = 200;
        }
    }
}
