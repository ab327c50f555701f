/*
 * Turns handler names written in markup into delegates. It walks up from a component through its
 * parent links until it finds an object implementing IEventContainer, falling back to the
 * application's App.Current, and then binds the named public method to that container. The app
 * container is found once by reflection over the entry assembly and then cached.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace WpfLayout.Blazor
{
    public static class EventTools
    {
        public static bool EnableLog = false;

        [Conditional("DEBUG")]
        private static void Log(string message)
        {
            if (EnableLog)
                Console.WriteLine($"Event Tools - {message}");
        }

        /// <summary>
        /// An empty name gives null without any lookup; otherwise a missing container, a missing
        /// method or a method whose signature doesn't fit T each end in an exception rather than
        /// null.
        /// </summary>
        public static T? ResolveHandler<T>(object? parent, string handlerName) where T: Delegate
        {
            T? result = null;
            if (handlerName.Length > 0)
            {
                var container = TryFindEventContainer(parent) ?? throw new MissingMemberException($"{parent} has no ancestor with event handlers.");
                var type = container.GetType();
                result = (type.GetMethod(handlerName) ?? throw new MissingMemberException($"Event handler {handlerName} not found in {type}")).CreateDelegate<T>(container) ?? throw new MissingMemberException($"Event handler {handlerName} is not a valid avent handler in {type}");
            }

            return result;
        }

        /// <summary>
        /// Checks run in order, so an object that is both a DependencyObject and an IEventContainer
        /// is passed over in favour of its parent. A null parent or a data template host goes
        /// straight to the app container, and any other type gives null, which makes ResolveHandler
        /// throw.
        /// </summary>
        private static IEventContainer? TryFindEventContainer(object? parent)
        {
            if (parent is null)
                return FindAppEventContainer();

            if (parent is DependencyObject dp)
                return TryFindEventContainer(dp.Parent);

            if (parent is IItemsControlContent ic)
                return TryFindEventContainer(ic.ParentControl);

            if (parent is IPanelContent ip)
                return TryFindEventContainer(ip.ParentPanel);

            if (parent is PopupPart pp)
                return TryFindEventContainer(pp.ParentPopupButton);

            if (parent is IEventContainer ec)
                return ec;

            if (parent is ILayout layout)
                return TryFindEventContainer(layout.Parent);

            if (parent is IDataTemplateHost)
                return FindAppEventContainer();

            return null;
        }

        public static IEventContainer? FindAppEventContainer()
        {
            if (AppEventContainer is null)
                AppEventContainer = InitAppEventContainer();

            return AppEventContainer;
        }

        private static IEventContainer? AppEventContainer = null;

        /// <summary>
        /// Only the first type named App is examined: if its public static Current isn't of its own
        /// type or doesn't implement IEventContainer, the loop stops and MissingMemberException is
        /// thrown, so a failed search is never cached.
        /// </summary>
        private static IEventContainer InitAppEventContainer()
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

                        var currentApp = currentProperty.GetValue(null) as IEventContainer;
                        if (currentApp is null)
                            break;

                        return currentApp;
                    }
                }
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            }

            throw new System.MissingMemberException("Unable to find App class.");
        }
    }
}
