/*
 * Renders the items of a ComboBoxElement<TItem> as an HTML select with one option per item
 * container, and maps the select's value to and from the parent's SelectedIndex. On the first
 * parameter set, it resolves the item template or template selector, subscribes to the item
 * container generator and registers itself with the parent combo box. Each added item container
 * gets a template and this component as its parent, and template hosts later report back through
 * NotifyTemplateLoaded. Once the first render has happened and every templated container has
 * reported, the parent is told, a single time, that the content is loaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    public class ComboBoxContent<TItem> : DependencyObject, IItemsControlContent, IDataTemplateParent
        where TItem: class
    {
        [CascadingParameter]
        public override IFrameworkElementParent Parent { get; set; } = default!;

        [CascadingParameter(Name = "ParentControl")]
        public ComboBox ParentControl { get; set; } = default!;

        [Parameter]
        public CssAlignment HorizontalAlignment { get; set; } = CssAlignment.Center;

        [Parameter]
        public CssAlignment VerticalAlignment { get; set; } = CssAlignment.Center;

        /// <summary>
        /// The first option is hidden and has no value attribute, so its value is its empty text.
        /// When SelectedItem is "" because nothing is selected, the select therefore shows that
        /// blank option. Item options use their index as value, which SelectedItem turns back into
        /// SelectedIndex.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "position: absolute; top: 0; left: 0; width: 100%; display: grid; justify-items: stretch; align-items: stretch;");
            builder.OpenElement(2, "select");
            builder.AddAttribute(3, "id", ComboBoxId);
            builder.AddAttribute(4, "style", "white-space: nowrap; width: 100%; ");
            builder.AddAttribute(5, "value", BindConverter.FormatValue(SelectedItem));
            // The binder writes the chosen option's value into SelectedItem, and
            // SetUpdatesAttributeName tells the renderer that this handler updates "value".
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SelectedItem = value, SelectedItem));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(7, "option");
            builder.AddAttribute(8, "style", "display:none");
            builder.CloseElement();

            if (Items is not null)
            {
                int index = 0;
                // Sequence numbers stay fixed per source location, so the loop reuses 9 to 18 for
                // every item, as Blazor's diffing expects.
                foreach (var itemContainer in ItemContainerList)
                {
                    builder.OpenElement(9, "option");
                    builder.AddAttribute(10, "value", index);
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", ItemClass(index));
                    builder.AddAttribute(13, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, itemContainer.OnMouseDown));
                    if (itemContainer.HasTemplate)
                    {
                        // Templated items are rendered by DynamicComponent from the container's
                        // host type and parameters; keying it on the container keeps each
                        // component tied to its item across re-renders.
                        builder.OpenComponent<DynamicComponent>(14);
                        builder.AddAttribute(15, "Type", itemContainer.HostType);
                        builder.AddAttribute(16, "Parameters", itemContainer.ParameterDictionary);
                        builder.SetKey(itemContainer);
                        builder.CloseComponent();
                    }
                    else
                    {
                        // Items without a template show the item's text.
                        builder.OpenElement(17, "span");
                        builder.AddContent(18, itemContainer.Item);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    index++;
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private bool IsContainerSet = false;
        /// <summary>
        /// Template setup is awaited before the base call and before the one-time SetContainer
        /// registration with the parent.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await InitItemTemplate();
            await base.OnParametersSetAsync();

            if (!IsContainerSet)
            {
                IsContainerSet = true;
                ParentComboBox.SetContainer (this);
            }
        }

        private bool IsRendered = false;
        private bool IsLoaded = false;
        /// <summary>
        /// Only the first render counts; later renders do not notify again.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);

            if (!IsRendered)
            {
                IsRendered = true;
                NotifyWhenLoaded();
            }
        }

        private void NotifyWhenLoaded()
        {
            // Loaded only once every item container that has a template has reported it and the
            // first render has happened; the parent is notified once.
            if (!IsLoaded && IsRendered && (AttachedTemplateTable.Count == ItemContainerList.FindAll(container => container.HasTemplate).Count))
            {
                IsLoaded = true;
                ParentComboBox.NotifyChildLoaded();
            }
        }

        /// <summary>
        /// Gives the CSS class for the option at index by comparing it with the parent's
        /// SelectedIndex.
        /// </summary>
        public string ItemClass(int index)
        {
            if (index == ParentComboBox.SelectedIndex)
            {
                return "combobox-item-selected";
            }
            return "combobox-item-unselected";
        }

        /// <summary>
        /// Throws when the cascaded ParentControl is not a ComboBoxElement of the same item type.
        /// </summary>
        private ComboBoxElement<TItem> ParentComboBox
        {
            get
            {
                return (ParentControl as ComboBoxElement<TItem>) ?? throw new InvalidOperationException($"ParentControl {ParentControl} inconsistent with its expected parent ComboBox.");
            }
        }

        public ICollection? Items
        {
            get { return ParentComboBox.Items; }
        }

        public ItemContainerGenerator<TItem> ItemContainerGenerator
        {
            get
            {
                return ParentComboBox.ItemContainerGenerator;
            }
        }

        public ItemContainerCollection<TItem> ItemContainerList
        {
            get
            {
                return ItemContainerGenerator.ItemContainerList;
            }
        }

        public string ComboBoxId
        {
            get { return ParentComboBox.ComboBoxId; }
        }

        /// <summary>
        /// Searches the roots of the attached template hosts in dictionary order and stops at the
        /// first match; child is null when none matches.
        /// </summary>
        public bool FindChildByName(string name, out FrameworkElement? child)
        {
            foreach (var pair in AttachedTemplateTable)
            {
                if (SelectorTools.FindChildByName(pair.Value.Root, name, out child))
                {
                    return true;
                }
            }

            child = null;
            return false;
        }

        private string SelectedItemInternal = string.Empty;
        /// <summary>
        /// Text form of the parent's SelectedIndex for the select element: -1 becomes "" and 2
        /// becomes "2". Setting parses the text back, with any non-number giving -1, and assigns
        /// SelectedIndex only when it differs.
        /// </summary>
        public string SelectedItem
        {
            get
            {
                int index = ParentComboBox.SelectedIndex;
                string itemIndex = (index < 0) ?  string.Empty : index.ToString();
                return itemIndex;
            }

            set
            {
                if (!int.TryParse(value, out var index))
                {
                    index = -1;
                }

                if (ParentComboBox.SelectedIndex != index)
                {
                    ParentComboBox.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// True when the parent names an item template resource; that template then takes
        /// precedence over a template selector.
        /// </summary>
        public bool HasTemplate
        {
            get { return ParentComboBox.ItemTemplateKey.Length > 0; }
        }

        public bool HasTemplateSelector
        {
            get { return ParentComboBox.ItemTemplateSelectorKey.Length > 0; }
        }

        private bool IsTemplateInitialized = false;

        private DataTemplate? ResolvedItemTemplate = null;
        private TemplateSelector? ResolvedTemplateSelector = null;

        /// <summary>
        /// The flag is set before the first await, so a call that arrives during resource lookup or
        /// selector setup returns at once. A named template or selector that does not resolve
        /// throws NullReferenceException. Generator events are subscribed last, and
        /// NotifyExistingItems then asks the generator about the items it already holds.
        /// </summary>
        private async Task InitItemTemplate()
        {
            if (IsTemplateInitialized)
            {
                return;
            }
            IsTemplateInitialized = true;

            if (HasTemplate)
            {
                string templateKey = ParentComboBox.ItemTemplateKey;
                ResolvedItemTemplate = (ResourceTree.FindResource(ParentComboBox, templateKey) as DataTemplate) ?? throw new NullReferenceException($"Invalid data template resource key {templateKey}.");
            }
            else if (HasTemplateSelector)
            {
                string templateSelectorKey = ParentComboBox.ItemTemplateSelectorKey;
                ResolvedTemplateSelector = (ResourceTree.FindResource(ParentComboBox, templateSelectorKey) as TemplateSelector) ?? throw new NullReferenceException($"Invalid template selector resource key {templateSelectorKey}.");
                await ResolvedTemplateSelector.Init(ParentComboBox.DataContext);
            }

            ItemContainerGenerator.ItemAdded += OnItemAdded;
            ItemContainerGenerator.ItemRemoved += OnItemRemoved;
            ItemContainerGenerator.CollectionReset += OnCollectionReset;
            ItemContainerGenerator.NotifyExistingItems ();
        }

        /// <summary>
        /// Picks the template in order: the named template for every item, else the selector's pick
        /// for this item, else a DataTemplate resource found by the item's runtime type. A string
        /// item gets none and is rendered as text. A missing selector result or type template
        /// throws.
        /// </summary>
        private void OnItemAdded (ItemContainer<TItem> itemContainer)
        {
            DataTemplate? template;
            TItem item = itemContainer.Item;
            if (HasTemplate)
            {
                template = ResolvedItemTemplate!;
            }
            else if (HasTemplateSelector)
            {
                var selectedTemplate = ResolvedTemplateSelector?.GetSelectedTemplate(item, this);
                if (selectedTemplate is null)
                {
                    throw new NullReferenceException($"Expected selector for item {item} (ComboBox.Id={ParentComboBox.Id}).");
                }

                template = selectedTemplate;
            }
            else if (item is not string)
            {
                Type itemType = item!.GetType();
                template = (ResourceTree.FindResourceByType(ParentControl, itemType) as DataTemplate) ?? throw new NullReferenceException($"Data template for type {itemType} not found.");
            }
            else
            {
                template = null;
            }

            itemContainer.Template = template;
            itemContainer.SetParent(this);
        }

        private void OnItemRemoved (ItemContainer<TItem> itemContainer)
        {
        }

        private void OnCollectionReset ()
        {
        }

        FrameworkElement IItemsControlContent.ParentControl => ParentControl;

        /// <summary>
        /// One template host per item container, filled by NotifyTemplateLoaded and searched by
        /// FindChildByName.
        /// </summary>
        private Dictionary<ItemContainer<TItem>, IDataTemplateHost> AttachedTemplateTable = new Dictionary<ItemContainer<TItem>, IDataTemplateHost>();

        /// <summary>
        /// The host's HostReference must be an item container of this content. A host reported
        /// again for the same container replaces the earlier entry, so the count tested in
        /// NotifyWhenLoaded stays at one per container.
        /// </summary>
        public void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost)
        {
            var container = (dataTemplateHost.HostReference as ItemContainer<TItem>) ?? throw new NullReferenceException($"Expected container for template {dataTemplateHost} (ComboBox.Id={ParentComboBox.Id}).");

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
    }
}
