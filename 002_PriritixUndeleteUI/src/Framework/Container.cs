using System;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// The program's MEF container. Every [Export] of this assembly is one shared instance, so
    /// each Get of the same contract returns the same object.
    /// </summary>
    public static class Container
    {
        private static CompositionContainer _container;

        public static void InitializeWithMef()
        {
            _container = new CompositionContainer(new AssemblyCatalog(Assembly.GetExecutingAssembly()));
        }

        public static T Get<T>()
        {
            if (_container == null)
            {
                throw new InvalidOperationException("Container.InitializeWithMef has not run.");
            }
            return _container.GetExportedValue<T>();
        }
    }
}
