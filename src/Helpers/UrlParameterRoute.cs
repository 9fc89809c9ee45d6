/*
 * Route that matches an exact path plus one request parameter value instead of URL segments, so
 * several routes can share one path. GetRouteData strips the leading slash, compares the result
 * with url, then compares the parameter with urlValue (where * accepts anything). On a match it
 * copies Defaults into the route values.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ExchangeCloudConnector.Helpers
{
    public class UrlParameterRoute : Route
    {
        private readonly string url;
        private readonly string urlKey;
        private readonly string urlValue;
        public string UrlKey
        { 
            get { return urlKey; } 
        }

        public string UrlValue 
        { 
            get { return urlValue; } 
        }

        public UrlParameterRoute(string url, string urlKey, string urlValue) : this(url, urlKey, urlValue, new MvcRouteHandler())
        {
        }

        public UrlParameterRoute(string url, string urlKey, string urlValue, IRouteHandler routeHandler) : base(url, null, routeHandler)
        {
            this.url = url;
            this.urlKey = urlKey;
            this.urlValue = urlValue;
        }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            // Request.Params also covers form, cookie and server values, so a posted command
            // parameter matches as well.
            var queryValue = httpContext.Request.Params[urlKey];
            var requestPath = httpContext.Request.Path;
            if (requestPath != null)
            {
                // For example, /api becomes api, and a bare / becomes an empty string.
                requestPath = requestPath.Length == 1 ? string.Empty : requestPath.Substring(1, requestPath.Length - 1);
            }
            RouteData routeData = null;
            if (url == requestPath)
            {
                if (queryValue == urlValue || urlValue == "*")
                {
                    routeData = new RouteData(this, RouteHandler);
                    if (Defaults != null)
                    {
                        foreach (var def in Defaults)
                        {
                            routeData.Values[def.Key] = def.Value;
                        }
                    }
                }
            }
            // A null result makes routing move on to the next registered route.
            return routeData;
        }
    }
}
