/*
 * Returns XML error bodies for requests that fail outside the booking actions: Unknown gives an
 * UnknownError result, and NotFound gives an ApplicationError result with the CommandNotFound
 * booking error.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.Factories;
using MvcContrib.ActionResults;

namespace ExchangeCloudConnector.Controllers
{
    public class ApiErrorController : Controller
    {
    	private readonly ApiErrorResponseFactory apiErrorResponseFactory;

    	public ApiErrorController(ApiErrorResponseFactory apiErrorResponseFactory)
    	{
    		this.apiErrorResponseFactory = apiErrorResponseFactory;
    	}

        public ActionResult Unknown()
        {
            return new XmlResult(apiErrorResponseFactory.BuildUnknownErrorResponse());
        }

        public ActionResult NotFound()
        {
            return new XmlResult(apiErrorResponseFactory.BuildCommandNotFoundErrorResponse());
        }
    }
}
