// Stand-in for StructureMap 2's static ObjectFactory: hands each call on to one StructureMap 4 Container.
using System;

namespace StructureMap
{
    public static class ObjectFactory
    {
        private static IContainer container = new Container();

        public static IContainer Container
        {
            get { return container; }
        }

        public static void Initialize(Action<ConfigurationExpression> action)
        {
            container = new Container(action);
        }

        public static void Configure(Action<ConfigurationExpression> action)
        {
            container.Configure(action);
        }

        public static T GetInstance<T>()
        {
            return container.GetInstance<T>();
        }

        public static object GetInstance(Type pluginType)
        {
            return container.GetInstance(pluginType);
        }
    }
}
