using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// ListBoxContent class defines a custom Blazor control that stands for the Content part that
    /// can be declared for a non-editable ListBox. Its implementation is driven by the existing Xaml-based
    /// implementation of ListBox, but its visual appearance observes Blazor rules.
    /// ListBoxContent uses ItemContainer instances while attaching to data templates.
    /// </summary>
    /// <typeparam name="TItem">Generic item type</typeparam>
    public class ListBoxContent<TItem> : DependencyObject, IItemsControlContent, IDataTemplateParent
        where TItem : class
    {
        /// <summary>
        /// Parent is a native property used to identify the parent context.
        /// Here, it is used as a cascading property.
        /// </summary>
        [CascadingParameter]
        public override IFrameworkElementParent Parent { get; set; }

        /// <summary>
        /// ParentControl is used to match the cascading parameter
        /// with the corresponding ListBox reference (used here by default as an IFrameworkElementParent)
        /// </summary>
        [CascadingParameter(Name = "ParentControl")]
        public ListBox ParentControl { get; set; }

        #region Internal Events Subscription/Dissocitation

        /// <summary>
        /// OnParametersSetAsync starts a sequence that ultimately will enable triggering OnAfterRender
        /// through rendering tree triggering. OnAfterRender is asynchronousely called at the end of
        /// rendering tree evaluation.
        /// 
        /// Asynchronousness is used to evaluate simple or more complex templates used by ListBoxContent,
        /// in particular by subscribing/dissociating events to or from DataTemplateHost, which is the
        /// core of composite template evaluation and location in visual tree.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Templates are resolved and the generator events are subscribed before the base call,
            // so that existing items already hold their containers and templates when rendering
            // starts.
            await InitItemTemplate();
            await base.OnParametersSetAsync();

            // The following ensures that the Container is always created,
            // even without an embedded template:
            if (!IsContainerSet)
            {
                // The flag is set before SetContainer so that later parameter updates never
                // register this content with the list box a second time.
                IsContainerSet = true;
                ParentListBox.SetContainer(this);
            }
        }
        private bool IsContainerSet = false;

        /// <summary>
        /// OnAfterRender is asynchronously triggered at the end of rendering tree evaluation by Blazor.
        /// 
        /// The initial purpose here is to identify when any included data template is actually loaded
        /// and sync with data template attachment.
        /// </summary>
        /// <param name="firstRender"></param>
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);

            // Only the first completed render counts, so the rendered state flips once and later
            // renders never repeat the check.
            if (!IsRendered)
            {
                IsRendered = true;
                NotifyWhenLoaded();
            }
        }
        private bool IsRendered = false;

        public void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost)
        {
            // A host that does not belong to an ItemContainer of this item type has no slot in the
            // table, so it fails loudly instead of being counted.
            ItemContainer<TItem> container = 
                (dataTemplateHost.HostReference as ItemContainer<TItem>)
                    ?? throw new NullReferenceException($"Expected container for template {dataTemplateHost} (ListBox.Id={ParentListBox.Id}).");
            
            // A template that reloads for the same container replaces its entry, so the count
            // stays at one entry per container and cannot exceed the container count.
            if (!AttachedTemplateTable.ContainsKey(container))
            {
                AttachedTemplateTable.Add(container, dataTemplateHost);
            }
            else
            {
                AttachedTemplateTable[container] = dataTemplateHost;
            }

            NotifyWhenLoaded();
        }
        Dictionary<ItemContainer<TItem>, IDataTemplateHost> AttachedTemplateTable = new Dictionary<ItemContainer<TItem>, IDataTemplateHost>();

        /// <summary>
        /// NotifyWhenLoaded enables enventually notifing the parent list box with the fact that
        /// the list is fully loaded. This method is invoked at the bottom of OnAfterRender and
        /// of NotifyTemplateLoaded.
        /// This method is responsible of finishing the rendering sequence of ListBoxContent.
        /// </summary>
        private void NotifyWhenLoaded()
        {
            // Loading completes only when the first render is done and every container that has a
            // template has reported it, for example 3 attached out of 3 such containers; containers
            // without a template are not counted. NotifyContentLoaded is raised at most once for
            // the lifetime of this component.
            if (!IsLoaded && IsRendered && AttachedTemplateTable.Count == ItemContainerList.FindAll(container => container.HasTemplate).Count)
            {
                IsLoaded = true;
                ParentListBox.NotifyContentLoaded();
            }
        }
        private bool IsLoaded = false;

        #endregion Internal Events Subscription/Dissocitation

        #region External Properties

        [Parameter]
        public CssAlignment HorizontalAlignment { get; set; } = CssAlignment.Center;

        [Parameter]
        public CssAlignment VerticalAlignment { get; set; } = CssAlignment.Center;

        #endregion External Properties

        #region CSS Support

        /// <summary>
        /// A default flexbox style always created within the rendering tree element
        /// </summary>
        public string PanelStyle
        {
            get
            {
                // Horizontal orientation lays items out in a row; any other orientation stacks
                // them in a column.
                string style = (ParentListBox.PanelOrientation == WpfLayout.Blazor.Orientation.Horizontal)?
                    "row":
                    "column";

                return $"flex-direction: {style}; flex-wrap: nowrap;";
            }
        }

        /// <summary>
        /// Returns default CSS class wich is affected to a simple item depending on whether
        /// it is the selected one
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string ItemClass(int index)
        {
            
            // A SelectedIndex that matches no item, such as -1, leaves every item unselected.
            return (index == ParentListBox.SelectedIndex)? "listbox-item-selected": "listbox-item-unselected";
        }

        #endregion CSS Support

        #region Item Containers and DataTemplate Support

        /// <summary>
        /// The cascaded ListBox must be the generic ListBoxElement of the same TItem; any other
        /// parent throws on first access.
        /// </summary>
        private ListBoxElement<TItem> ParentListBox => ParentControl as ListBoxElement<TItem> ?? throw new InvalidOperationException($"ParentControl {ParentControl} inconsistent with its expected parent ListBox.");

        public ICollection Items => ParentListBox.Items;

        public ItemContainerGenerator<TItem> ItemContainerGenerator => ParentListBox.ItemContainerGenerator;

        public ItemContainerCollection<TItem> ItemContainerList => this.ItemContainerGenerator.ItemContainerList;

        /// <summary>
        /// FindChildByName allows ControlTemplate search for a child control by its x:Name property
        /// from an element which must be part of a ControlTemplate of the caller.
        /// </summary>
        /// <param name="name">Control given its x:Name property</param>
        /// <param name="child"></param>
        /// <returns></returns>
        public bool FindChildByName(string name, out FrameworkElement child)
        {
            // The search follows the order of the table and returns the first match, so a name
            // repeated in several item templates resolves to a single one of them.
            foreach (var container in AttachedTemplateTable)
            {
                if (SelectorTools.FindChildByName(container.Value.Root, name, out child))
                    return true;
            }

            child = null;
            return false;
        }

        /// <summary>
        /// An explicit ItemTemplateKey takes precedence over ItemTemplateSelectorKey when both are
        /// set.
        /// </summary>
        public bool HasTemplate => ParentListBox.ItemTemplateKey.Length > 0;
        public bool HasTemplateSelector => ParentListBox.ItemTemplateSelectorKey.Length > 0;

        DataTemplate ResolvedItemTemplate;
        TemplateSelector ResolvedTemplateSelector;
        private async Task InitItemTemplate()
        {
            // Resolution and event subscription run only once, since OnParametersSetAsync can be
            // called many times and repeating the subscription would add every item again.
            if (IsTemplateInitialized) return;
            // Else:
            IsTemplateInitialized = true;

            if (HasTemplate)
            {
                string errorKey = ParentListBox.ItemTemplateKey;
                // An unknown key throws at this point, before any item is created, instead of
                // later in rendering.
                ResolvedItemTemplate = (ResourceTree.FindResource(ParentListBox, errorKey)
                    as DataTemplate) ?? throw new NullReferenceException($"Invalid data template resource key {errorKey}.");
            }
            else if (HasTemplateSelector)
            {
                string errorKey = ParentListBox.ItemTemplateSelectorKey;
                ResolvedTemplateSelector = (ResourceTree.FindResource(ParentListBox, errorKey)
                    as TemplateSelector) ?? throw new NullReferenceException($"Invalid template selector resource key {errorKey}.");

                // The selector is initialised with the list box DataContext before items are
                // reported, so GetSelectedTemplate can rely on that state.
                await ResolvedTemplateSelector.Init(ParentListBox.DataContext);
            }

            ItemContainerGenerator.ItemAdded += OnItemAdded;
            ItemContainerGenerator.ItemRemoved += OnItemRemoved;
            ItemContainerGenerator.CollectionReset += OnCollectionReset;
            // Items that existed before the subscription are replayed through OnItemAdded, so they
            // receive templates just as new items do.
            ItemContainerGenerator.NotifyExistingItems();
        }
        private bool IsTemplateInitialized = false;

        private void OnItemAdded(ItemContainer<TItem> itemContainer)
        {
            TItem item = itemContainer.Item;
            DataTemplate itemTemplate;

            // Templates are resolved in this order: fixed template, selector, plain text for
            // strings, then a template looked up by the runtime type of the item.
            if (HasTemplate)
            {
                itemTemplate = ResolvedItemTemplate;
            }
            else if (HasTemplateSelector)
            {
                itemTemplate = ResolvedTemplateSelector?.GetSelectedTemplate(item as object, this)
                    ?? throw new NullReferenceException($"Expected selector for item {item} (ListBox.Id={ParentListBox.Id}).");
            }
            else if (item is string)
            {
                // A null template makes the container render the string as text inside a span.
                itemTemplate = null;
            }
            else
            {
                Type itemType = item.GetType();

                // A non-string item without a template for its runtime type throws, because there
                // is no way to display it.
                itemTemplate =
                    (ResourceTree.FindResourceByType(ParentControl, itemType) as DataTemplate)
                     ?? throw new NullReferenceException($"Data template for type {itemType} not found.");
            }

            itemContainer.Template = itemTemplate;
            // The container receives this content as its template parent, so the template host
            // reports back through NotifyTemplateLoaded.
            itemContainer.SetParent(this);
        }

        private void OnItemRemoved(ItemContainer<TItem> itemContainer)
        {
        }

        private void OnCollectionReset()
        {
        }
        #endregion Item Containers and DataTemplate Support

        #region Rendering

        /// <summary>
        /// Renders a flexbox panel holding one selectable element per item, either through
        /// its data template or as plain text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The absolute positioning fills the parent at full width, and the panel style adds
            // the flex direction.
            builder.AddAttribute(1, "style", "position: absolute; top: 0; left: 0; width: 100%; display: flex; " + PanelStyle);

            if (Items != null)
            {
                int index = 0;

                foreach (ItemContainer<TItem> container in ItemContainerList)
                {
                    builder.OpenElement(2, "div");
                    // The position in ItemContainerList is used as the selection index, so the
                    // container order has to match SelectedIndex.
                    builder.AddAttribute(3, "class", ItemClass(index));
                    builder.AddAttribute(4, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, container.OnMouseDown));

                    if (container.HasTemplate)
                    {
                        builder.OpenComponent<DynamicComponent>(5);
                        builder.AddAttribute(6, "Type", container.HostType);
                        builder.AddAttribute(7, "Parameters", container.ParameterDictionary);
                        // Keying on the container keeps each template instance attached to its own
                        // item when the list changes, and avoids reusing it by position.
                        builder.SetKey(container);
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenElement(8, "span");
                        builder.AddContent(9, container.Item);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    index++;
                }
            }

            builder.CloseElement();
        }

        #endregion Rendering

        FrameworkElement? IItemsControlContent.ParentControl => ParentControl;
    }

}
