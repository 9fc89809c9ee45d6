/*
 * Wires StructureMap into ASP.NET MVC. IoC.Initialize configures the global ObjectFactory by
 * scanning this assembly with default conventions and returns its container. SmDependencyResolver
 * adapts a container to MVC's IDependencyResolver, returning null instead of throwing for single
 * services, as MVC expects when it should fall back to its own defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ExchangeCloudConnector.Factories;
using StructureMap;

[assembly: System.Web.PreApplicationStartMethod(typeof(ExchangeCloudConnector.App_Start.StructuremapMvc), "Start")]

namespace ExchangeCloudConnector
{
    public static class IoC
    {
        public static IContainer Initialize()
        {
            ObjectFactory.Initialize(x =>
            {
                x.Scan(scan =>
                           {
                               scan.TheCallingAssembly();
                               // Default conventions pair an interface IName with a concrete class
                               // Name; concrete classes need no registration and are built from
                               // their constructors.
                               scan.WithDefaultConventions();
                           });
            });
            // The container returned here is the static ObjectFactory one, so every user of
            // ObjectFactory shares this configuration.
            return ObjectFactory.Container;
        }
    }
    public class SmDependencyResolver : IDependencyResolver
    {
        readonly IContainer _container;

        public SmDependencyResolver(IContainer container)
        {
            _container = container;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                return null;
            }

            try
            {
                // TryGetInstance returns null for an abstract type or interface that has no
                // registration; a concrete type is always attempted with GetInstance, which can
                // build it unregistered.
                return serviceType.IsAbstract || serviceType.IsInterface
                    ? _container.TryGetInstance(serviceType)
                    : _container.GetInstance(serviceType);
            }
            catch
            {
                // Any failure to build, including a constructor that throws, is reported as null,
                // which MVC treats as "not provided".
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            // Unlike GetService, errors here are not caught, and an unregistered type yields an
            // empty sequence rather than null.
            return _container.GetAllInstances(serviceType).Cast<object>();
        }
    }
}
