using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// Empty component class that holds no state or markup.
    /// </summary>
    public class _Imports : ComponentBase
    {
    }
}
namespace WpfLayout.Blazor
{
    public enum HorizontalAlignment
    {
        /// <summary>
        /// Default is distinct from Stretch. The panel content wrappers treat every value except
        /// Stretch, Default included, as needing a re-render when visibility changes.
        /// </summary>
        Default,
        Left,
        Center,
        Right,
        Stretch
    }
}
namespace WpfLayout.Blazor
{
    /// <summary>
    /// Reader and Writer are documented as never null, so callers invoke them without a null check.
    /// </summary>
    public interface IBinding
    {
        PropertyPath PropertyPath { get; }

        string Converter { get; }

        string ConverterParameter { get; }

        object DataContext { get; }

        int Mode { get; }

        string TargetName { get; }

        /// <summary>
        /// Gets binding reader. Cannot be null.
        /// </summary>
        Action Reader { get; }

        /// <summary>
        /// Gets binding writer. Cannot be null.
        /// </summary>
        Action Writer { get; }

        bool GetNext(object source, out IBinding nextBinding, out object nextSource);
    }
}
namespace WpfLayout.Blazor
{
    public interface ICollectionItem
    {
        /// <summary>
        /// Gets the item binding value.
        /// </summary>
        object Value { get; }
    }
}
namespace WpfLayout.Blazor
{
    /// <summary>
    /// CommandBindings receives an implementation of this as its cascading Parent.
    /// </summary>
    public interface ICommandBindingContainer
    {
        void AddCommandBinding(CommandBinding commandBinding);

        List<CommandBinding> CommandBindingList { get; }
    }
}
namespace WpfLayout.Blazor
{
    public interface IControlTemplateHost
    {
        /// <summary>
        /// the host element's parent
        /// </summary>
        IControlTemplateParent Parent { get; }

        /// <summary>
        /// the host element's DataContext
        /// </summary>
        object DataContext { get; }

        object Content { get; set; }

        void SetIsEnabled(bool value);

        FrameworkElement Root { get; }
    }
}
namespace WpfLayout.Blazor
{
    public interface IControlTemplateParent
    {
        void NotifyTemplateLoaded(IControlTemplateHost controlTemplateHost);
    }
}
namespace WpfLayout.Blazor
{
    public interface IDataTemplateHost
    {
        /// <summary>
        /// the host element's parent
        /// </summary>
        IDataTemplateParent Parent { get; }

        /// <summary>
        /// the host element's DataContext
        /// </summary>
        object DataContext { get; }

        /// <summary>
        /// the component's reference where the item belongs to
        /// </summary>
        object HostReference { get; }

        int HostIndex { get; }

        FrameworkElement Root { get; }
    }
}
namespace WpfLayout.Blazor
{
    public interface IDataTemplateParent
    {
        void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost);
    }
}
namespace WpfLayout.Blazor
{
    /// <summary>
    /// StackPanelContent and WrapPanelContent keep only the last child passed to AddChild and
    /// forward it to their panel. Passing force to NotifyChildVisibilityChanged makes the re-render
    /// unconditional.
    /// </summary>
    public interface IFrameworkElementParent
    {
        void AddChild(FrameworkElement child);
        void NotifyChildVisibilityChanged(FrameworkElement child, bool force);
        void NotifyChildLoaded(FrameworkElement child);
    }
}
namespace WpfLayout.Blazor
{
    /// <summary>
    /// Marks the class whose public methods handle events named in markup (*Event="Method").
    /// </summary>
    public interface IEventContainer
    {
    }
}
namespace WpfLayout.Blazor
{
    public interface IItemContainerCollection : IList<IItemContainer>
    {
    }
}
namespace WpfLayout.Blazor
{
    public interface IItemContainer
    {
        /// <summary>
        /// Gets the data object for the item.
        /// </summary>
        object Item { get; }

        /// <summary>
        /// Gets the index of the item.
        /// </summary>
        int Index { get; }

        Dictionary<string, object> ParameterDictionary { get; }

        /// <summary>
        /// template used to display the item
        /// </summary>
        System.Windows.DataTemplate Template { get; set; }
    }
}
namespace WpfLayout.Blazor
{
    public interface IItemsControlContent
    {
        FrameworkElement ParentControl { get; }
    }
}
