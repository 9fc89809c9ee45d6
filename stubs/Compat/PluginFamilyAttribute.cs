// Stand-in for StructureMap 2's PluginFamilyAttribute: with IsSingleton, StructureMap 4 keeps one instance of the type.
using StructureMap.Pipeline;

namespace StructureMap
{
    public class PluginFamilyAttribute : StructureMapAttribute
    {
        public bool IsSingleton { get; set; }

        public override void Alter(IConfiguredInstance instance)
        {
            if (IsSingleton)
            {
                instance.SetLifecycleTo(new SingletonLifecycle());
            }
        }
    }
}
