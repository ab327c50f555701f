/*
 * Looks up resources for components by walking the same parent chain that event handler lookup
 * uses until it reaches a resource container. It then searches that container's dictionary by
 * string key or by data-template type, and falls back to the application's resources. The app
 * dictionary is taken from App.Current by reflection on first use and kept in a static field.
 * Components register themselves through AddResource, and collection items are added through
 * AddCollectionItem.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace WpfLayout.Blazor
{
    public class ResourceTree
    {
        public static bool EnableLog = false;

        [Conditional("DEBUG")]
        private static void Log(string message)
        {
            if (EnableLog)
                Console.WriteLine($"Resource Tree - {message}");
        }

        /// <summary>
        /// Entries go into the owner's Parent, not the owner itself; a null owner or a null Parent
        /// quietly drops the resource.
        /// </summary>
        public static void AddResource(Resources? owner, object key, IResource resource)
        {
            if (owner is not null && owner.Parent is not null)
                owner.Parent.AddResource(key, resource);
        }

        /// <summary>
        /// Only the nearest IResourceContainer is searched; on a miss the lookup skips any
        /// containers further up and goes straight to the app resources. Objects of no recognized
        /// kind give InvalidResource.Instance rather than null.
        /// </summary>
        public static IResource? FindResource(object? parent, string key)
        {
            if (parent is null)
                return FindAppResource(key);

            if (parent is DependencyObject dp)
                return FindResource(dp.Parent, key);

            if (parent is IItemsControlContent ic)
                return FindResource(ic.ParentControl, key);

            if (parent is IPanelContent ip)
                return FindResource(ip.ParentPanel, key);

            if (parent is PopupPart pp)
                return FindResource(pp.ParentPopupButton, key);

            if (parent is IResourceContainer rc)
            {
                if (TryFindResource(key, rc.ResourceList, out IResource? r))
                    return r;

                return FindAppResource(key);
            }

            if (parent is ILayout layout)
                return FindResource(layout.Parent, key);

            if (parent is IDataTemplateHost host)
                return FindResource(host.Parent, key);

            return InvalidResource.Instance;
        }

        /// <summary>
        /// A linear scan in which only string keys count, compared by ordinal equality, so a key
        /// stored as a Type never matches; on a miss the out value is InvalidResource.Instance.
        /// </summary>
        private static bool TryFindResource(string key, Dictionary<object, IResource> resourceList, out IResource? resource)
        {
            resource = InvalidResource.Instance;

            foreach (var kvp in resourceList)
            {
                if (kvp.Key is string s && s == key)
                {
                    resource = kvp.Value;
                    return true;
                }
            }

            return false;
        }

        public static IResource? FindAppResource(string key)
        {
            // The result is cached even when it is the empty dictionary that InitAppResources
            // returns for a missing App, so later lookups don't repeat the reflection.
            if (AppResourceList is null)
                AppResourceList = InitAppResources();

            if (TryFindResource(key, AppResourceList, out IResource? r))
                return r;

            return InvalidResource.Instance;

        }

        /// <summary>
        /// Follows the same walk as FindResource, including stopping at the nearest container
        /// before falling back to the app resources.
        /// </summary>
        public static IResource? FindResourceByType(object? parent, Type type)
        {
            if (parent is null)
                return FindAppResourceByType(type);

            if (parent is DependencyObject dp)
                return FindResourceByType(dp.Parent, type);

            if (parent is IItemsControlContent ic)
                return FindResourceByType(ic.ParentControl, type);

            if (parent is IPanelContent ip)
                return FindResourceByType(ip.ParentPanel, type);

            if (parent is PopupPart pp)
                return FindResourceByType(pp.ParentPopupButton, type);

            if (parent is IResourceContainer rc)
            {
                if (TryFindResourceByType(type, rc.ResourceList, out IResource? r))
                    return r;

                return FindAppResourceByType(type);
            }

            if (parent is ILayout layout)
                return FindResourceByType(layout.Parent, type);

            if (parent is IDataTemplateHost host)
                return FindResourceByType(host.Parent, type);

            return InvalidResource.Instance;
        }

        /// <summary>
        /// An exact type match wins immediately; otherwise the first key the requested type is
        /// assignable to, in dictionary order, is used, and only data templates count.
        /// </summary>
        private static bool TryFindResourceByType(Type type, Dictionary<object, IResource> resourceList, out IResource? resource)
        {
            // For a request of type Derived with keys Base, Mid and Derived in that order, where
            // Derived inherits Mid and Mid inherits Base, Base becomes bestMatch and Mid is
            // ignored because a match is already held; Derived then replaces it and ends the loop.
            // Without the Derived key, the Base template is returned.
            resource = InvalidResource.Instance;

            DataTemplate? bestMatch = null;

            foreach (var kvp in resourceList)
            {
                if (kvp.Value is DataTemplate template)
                {
                    // A template keyed by a base type matches a request for a derived type, but
                    // not the reverse.
                    if (kvp.Key is Type resourceType && type.IsAssignableTo(resourceType))
                    {
                        if (resourceType == type)
                        {
                            bestMatch = template;
                            break;
                        }
                        else if (bestMatch is null)
                            bestMatch = template;
                    }
                }
            }

            if (bestMatch is not null)
            {
                resource = bestMatch;
                return true;
            }

            return false;
        }

        public static IResource? FindAppResourceByType(Type type)
        {
            if (AppResourceList is null)
                AppResourceList = InitAppResources();

            if (TryFindResourceByType(type, AppResourceList, out IResource? r))
                return r;

            return InvalidResource.Instance;

        }

        /// <summary>
        /// Shared by the string and type lookups; null until the first app-level search.
        /// </summary>
        private static Dictionary<object, IResource>? AppResourceList = null;

        /// <summary>
        /// Only the first type named App is tried; if its public static Current isn't of its own
        /// type or isn't an IResourceContainer, the search stops with an empty dictionary instead
        /// of throwing.
        /// </summary>
        private static Dictionary<object, IResource> InitAppResources()
        {
            var app = Assembly.GetEntryAssembly();
            if (app is not null)
            {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                foreach (var t in app.GetTypes())
                {
                    if (t.Name == "App")
                    {
                        var currentProperty = t.GetProperty("Current", BindingFlags.Static | BindingFlags.Public);
                        if (currentProperty?.PropertyType != t)
                            break;

                        var currentApp = currentProperty.GetValue(null) as IResourceContainer;
                        if (currentApp is null)
                            break;

                        return currentApp.ResourceList;
                    }
                }
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            }

            return new Dictionary<object, IResource>();
        }

        /// <summary>
        /// A null owner makes this do nothing.
        /// </summary>
        public static void AddCollectionItem(System.Windows.Data.CompositeCollection? owner, ICollectionItem collectionItem)
        {
            if (owner is not null)
                owner.AddItem(collectionItem);
        }
    }
}
