/*
 * Creates MVC controllers through the container, so constructor dependencies are injected.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using StructureMap;

namespace ExchangeCloudConnector.Config
{
    public class StructureMapControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            // A null type means no controller matched the route, so the base factory handles it.
            if (controllerType == null)
                return base.GetControllerInstance(requestContext, controllerType);

            try
            {
                // The "as" cast returns null for a resolved type that is not a Controller.
                return ObjectFactory.GetInstance(controllerType) as Controller;
            }
            catch (StructureMapException)
            {
                throw;
            }
        }
    }
}
