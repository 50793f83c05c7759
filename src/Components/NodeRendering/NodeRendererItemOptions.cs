/*
 * Finds, once when the type initialises, every concrete type in the loaded assemblies that
 * implements INodeRendererItem. It maps each type to its display name and to a factory that makes
 * fresh instances. The name comes from one throwaway instance built through the parameterless
 * constructor. Types that can't be built that way are logged and left out. Callers then create new
 * items through the stored factory.
 */
using H5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Mosaik.Components.NodeRendering
{
    public static class NodeRendererItemOptions
    {
        public static IReadOnlyDictionary<Type, (string name, Func<INodeRendererItem> createNew)> AllItemOptions { get; } =
            GetAvailableNodeRendererItemTypesByType();

        private static IReadOnlyDictionary<Type, (string name, Func<INodeRendererItem> createNew)> GetAvailableNodeRendererItemTypesByType()
        {
            var availableTypes = new Dictionary<Type, (string name, Func<INodeRendererItem> createNew)>();

            foreach (var thisAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var nodeRendererType in thisAssembly.GetTypes().Where(mytype =>
                    mytype.GetInterfaces().Contains(typeof(INodeRendererItem)) && !mytype.IsAbstract))
                {
                    // we don't want to keep details about the type just yet; let's box that up and call it later on
                    Func<INodeRendererItem> createNew = () => (INodeRendererItem)Activator.CreateInstance(nodeRendererType);

                    try
                    {
                        // This runs the constructor once per type during discovery. Any exception
                        // from it, or from reading Name, lands in the catch and leaves that type
                        // out of the options.
                        var instance = (INodeRendererItem)createNew();
                        availableTypes.Add(nodeRendererType, (instance.Name, createNew));
                    }
                    catch
                    {
                        H5.Core.dom.console.log($"Encountered an implementation of {nameof(INodeRendererItem)} that does not have an accessible parameter-less constructor - this means that it can not be used as we need to know what its uninitialised state should looked like: {nodeRendererType.FullName}");
                    }
                }
            }

            return availableTypes;
        }
    }
}
