/*
 * Defines keyed resources and a container that stores them in an object-keyed dictionary while
 * looking them up by string name.
 */
using System.Collections.Generic;

namespace WpfLayout.Blazor
{
    public interface IResource
    {
        string Key { get; }

    }
}

namespace WpfLayout.Blazor
{
    public interface IResourceContainer
    {
        void AddResource(object key, IResource resource);

        IResource FindResource(string resourceName);

        Dictionary<object, IResource> ResourceList { get; }
    }
}
