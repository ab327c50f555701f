using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Brush = System.Windows.Media.Brush;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// ListViewContent class defines a custom Blazor control that stands for the Content part that
    /// can be declared for a non-editable ListView, which is nothing else than an exotic ListBox where
    /// items are repeated across columns. Its implementation is driven by the existing Xaml-based
    /// implementation of ListView, but its visual appearance observes Blazor rules.
    /// ListViewContent uses ItemContainer instances while attaching to data templates.
    /// </summary>
    /// <typeparam name="TItem">Generic item type</typeparam>
    public class ListViewContent<TItem> : DependencyObject, IItemsControlContent, IDataTemplateParent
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
        /// with the corresponding ListView reference (used here by default as an IFrameworkElementParent)
        /// </summary>
        [CascadingParameter(Name = "ParentControl")]
        public ListView ParentControl { get; set; }

        #region Internal Events Subscription/Dissocitation

        /// <summary>
        /// OnParametersSetAsync starts a sequence that ultimately will enable triggering OnAfterRender
        /// through rendering tree triggering. OnAfterRender is asynchronousely called at the end of
        /// rendering tree evaluation.
        /// 
        /// Asynchronousness is used to evaluate simple or more complex templates used by ListViewContent,
        /// in particular by subscribing/dissociating events to or from DataTemplateHost, which is the
        /// core of composite template evaluation and location in visual tree.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Templates for each column are resolved, and the generator subscribed, before the
            // base call and before the first render.
            await InitItemTemplate();
            await base.OnParametersSetAsync();

            // The following ensures that the Container is always created,
            // even without an embedded template:
            if (!IsContainerSet)
            {
                IsContainerSet = true;
                // The flag is set first so the list view registers this content only once, however
                // often the parameters are set.
                ParentListView.SetContainer(this);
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

            if (!IsRendered)
            {
                IsRendered = true;
                NotifyWhenLoaded();
            }
        }
        private bool IsRendered = false;

        /// <summary>
        /// NotifyWhenLoaded enables enventually notifing the parent list view with the fact that
        /// the list is fully loaded. This method is invoked at the bottom of OnAfterRender and
        /// of NotifyTemplateLoaded.
        /// This method is responsible of finishing the rendering sequence of ListViewContent.
        /// </summary>
        private void NotifyWhenLoaded()
        {
            // The table holds one entry per container, whatever the number of columns, so loading
            // completes once each row with a templated cell has at least one loaded cell.
            if (!IsLoaded && IsRendered && AttachedTemplateTable.Count == ItemContainerList.FindAll(container => Enumerable.Range(0, ColumnList.Count).Any(container.HasCellTemplate)).Count)
            {
                IsLoaded = true;
                ParentListView.NotifyContentLoaded();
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
        public string PanelStyle => $"flex-direction: row; ";

        /// <summary>
        /// Returns default CSS class wich is affected to a simple item depending on whether
        /// it is the selected one
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string ItemClass(int index)
        {
            
            return (index == ParentListView.SelectedIndex)? "listview-item-selected": "listview-item-unselected";
        }

        /// <summary>
        /// HeaderBackgroundString returns a CSS rule similar to:
        ///   background: red; or
        ///   empty string
        /// </summary>
        protected virtual string HeaderBackgroundString
        {
            get
            {
                // A transparent header brush produces no background rule, so the table background
                // shows through.
                Brush headerBackground = ControlTools.DefaultListViewHeader;
                if (headerBackground == System.Windows.Media.Brushes.Transparent)
                    return string.Empty;
                else
                    return $"background: {headerBackground}; ";
            }
        }

        /// <summary>
        /// ColumnWidth returns a CSS rule similar to:
        ///  width: <value>px; or
        ///  empty string
        /// Here, the value is 100% only for the latest column to ensure that the subsequent GridViewColumns fit the whole available space.
        /// </summary>
        /// <param name="column">Column index</param>
        /// <returns>CSS value</returns>
        protected virtual string ColumnWidth(int column)
        {
            // Only the last column receives width 100%, which makes it take the remaining space.
            // For example, with 3 columns, columns 0 and 1 get no width rule and column 2 gets the
            // full width.
            if (column + 1 < ColumnList.Count)
            {
                return string.Empty;
            }

            return "width: 100%; ";
        }
        #endregion CSS Support

        #region Item Container and DataTemplates Support

        /// <summary>
        /// The cascaded ListView must be the ListViewElement of the same TItem; otherwise accessing
        /// it throws.
        /// </summary>
        private ListViewElement<TItem> ParentListView => ParentControl as ListViewElement<TItem> ?? throw new InvalidOperationException($"ParentControl {ParentControl} inconsistent with its expected parent ListView.");

        public ICollection Items => ParentListView.Items;

        public ItemContainerGenerator<TItem> ItemContainerGenerator => ParentListView.ItemContainerGenerator;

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
            foreach (var container in AttachedTemplateTable)
            {
                // The search goes through every loaded cell of every row and stops at the first
                // match.
                foreach (var column in container.Value)
                {
                    if (SelectorTools.FindChildByName(column.Value.Root, name, out child))
                        return true;
                }
            }

            child = null;
            return false;
        }

        public bool HasCellTemplates => ColumnList.Count > 0;

        List<DataTemplate> ResolvedItemTemplateList = new List<DataTemplate>();
        List<TemplateSelector> ResolvedTemplateSelectorList = new List<TemplateSelector>();

        public List<GridViewColumn> ColumnList => ParentListView.ColumnList;

        /// <summary>
        /// Both checks index ColumnList directly, so a column index outside its range throws.
        /// </summary>
        public bool HasTemplate(int column) => ParentListView.ColumnList[column].CellTemplateKey.Length > 0;
        public bool HasTemplateSelector(int column) => ParentListView.ColumnList[column].CellTemplateSelectorKey.Length > 0;

        private async Task InitItemTemplate()
        {
            if (IsTemplateInitialized) return;
            // Else:
            IsTemplateInitialized = true;

            int Column = 0;

            // Both resolved lists gain exactly one entry per column, null where the column has
            // neither a template nor a selector. This keeps them aligned with ColumnList indices.
            while (Column < ParentListView.ColumnList.Count)
            {
                DataTemplate? ResolvedItemTemplate = null;
                TemplateSelector? ResolvedTemplateSelector = null;

                if (HasTemplate(Column))
                {
                    string errorKey = ParentListView.ColumnList[Column].CellTemplateKey;
                    // A cell template key that cannot be resolved throws during initialisation,
                    // before any row is created.
                    ResolvedItemTemplate = (ResourceTree.FindResource(ParentListView, errorKey)
                        as DataTemplate) ?? throw new NullReferenceException($"Invalid data template resource key {errorKey}.");
                }
                else if (HasTemplateSelector(Column))
                {
                    string errorKey = ParentListView.ColumnList[Column].CellTemplateSelectorKey;
                    ResolvedTemplateSelector = (ResourceTree.FindResource(ParentListView, errorKey)
                        as TemplateSelector) ?? throw new NullReferenceException($"Invalid template selector resource key {errorKey}.");

                    // Each selector is initialised with the list view DataContext before any item
                    // is reported.
                    await ResolvedTemplateSelector.Init(ParentListView.DataContext);
                }

                ResolvedItemTemplateList.Add(ResolvedItemTemplate);
                ResolvedTemplateSelectorList.Add(ResolvedTemplateSelector);

                ResolvedItemTemplate = null;
                ResolvedTemplateSelector = null;

                Column++;
            }

            ItemContainerGenerator.ItemAdded += OnItemAdded;
            ItemContainerGenerator.ItemRemoved += OnItemRemoved;
            ItemContainerGenerator.CollectionReset += OnCollectionReset;
            // Items already present are replayed so that each one receives cell templates for
            // every column.
            ItemContainerGenerator.NotifyExistingItems();
        }
        private bool IsTemplateInitialized = false;

        private void OnItemAdded(ItemContainer<TItem> itemContainer)
        {
            TItem item = itemContainer.Item;

            // Every column applies the same order as the list box: fixed template, selector, plain
            // text for strings, then a template for the runtime type of the item.
            for (int c = 0; c < ParentListView.ColumnList.Count; c++)
            {
                DataTemplate itemCellTemplate;

                if (HasTemplate(c))
                {
                    // The template is read from the list filled at initialisation, which assumes
                    // the columns have not changed since.
                    itemCellTemplate = ResolvedItemTemplateList[c];
                }
                else if (HasTemplateSelector(c))
                {
                    itemCellTemplate = ResolvedTemplateSelectorList[c]?.GetSelectedTemplate(item as object, this)
                        ?? throw new NullReferenceException($"Expected selector for item {item} (ListBox.Id={ParentListView.Id}).");
                }
                else if (item is string)
                {
                    // A null cell template displays the string item as text in this column.
                    itemCellTemplate = null;
                }
                else
                {
                    Type itemType = item.GetType();

                    itemCellTemplate =
                        (ResourceTree.FindResourceByType(ParentControl, itemType) as DataTemplate)
                         ?? throw new NullReferenceException($"Data template for type {itemType} not found.");
                }

                itemContainer.SetCellTemplate(c, itemCellTemplate);
                // The cell parent is set so that each cell host reports back with its column as
                // HostIndex.
                itemContainer.SetCellParent(c, this);
            }
        }

        private void OnItemRemoved(ItemContainer<TItem> itemContainer)
        {
        }

        private void OnCollectionReset()
        {
        }

        public void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost)
        {
            ItemContainer<TItem> container = 
                (dataTemplateHost.HostReference as ItemContainer<TItem>)
                    ?? throw new NullReferenceException($"Expected container for template {dataTemplateHost} (ListView.Id={ParentListView.Id}).");
            
            // The inner dictionary is keyed by column, so a cell that reloads replaces its own
            // entry and leaves the other cells of the row untouched.
            if (!AttachedTemplateTable.ContainsKey(container))
            {
                AttachedTemplateTable.Add(container, new Dictionary<int, IDataTemplateHost>()
                    { { dataTemplateHost.HostIndex, dataTemplateHost } });
            }
            else if (!AttachedTemplateTable[container].ContainsKey(dataTemplateHost.HostIndex))
            {
                AttachedTemplateTable[container].Add(dataTemplateHost.HostIndex, dataTemplateHost);
            }
            else
            {
                AttachedTemplateTable[container][dataTemplateHost.HostIndex] = dataTemplateHost;
            }

            NotifyWhenLoaded();
        }
        Dictionary<ItemContainer<TItem>, Dictionary<int, IDataTemplateHost>> AttachedTemplateTable = new Dictionary<ItemContainer<TItem>, Dictionary<int, IDataTemplateHost>>();

        public async Task TriggerCommand(int column)
        {
            // The sender is the list view and the parameter comes from the clicked column.
            ExecutedRoutedEventArgs Args = new ExecutedRoutedEventArgs(ParentListView, ColumnList[column].CommandParameter);

            // The command runs on a thread-pool task, off the render callback, and the click
            // handler waits for it to finish.
            await Task.Run(() => CommandBindingTree.Trigger(Parent, ColumnList[column].CommandKey, Args));
        }

        #endregion Item Container and DataTemplates Support

        #region Rendering

        /// <summary>
        /// Renders a table with a header row (one clickable cell per column) followed by one row
        /// per item, each cell showing either its cell template or the item as plain text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "border: 1px solid black; border-collapse: collapse; " + PanelStyle);
            builder.OpenElement(2, "table");

            // Header row
            builder.OpenElement(3, "tr");
            for (int c = 0; c < ColumnList.Count; c++)
            {
                // The loop variable is copied so that each header click handler keeps its own
                // column index.
                int columnIndex = c;
                string header = ColumnList[columnIndex].Header;

                builder.OpenElement(4, "td");
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => TriggerCommand(columnIndex)));
                builder.AddAttribute(6, "style", HeaderBackgroundString + " " + ColumnWidth(columnIndex) + " text-align: center; cursor: default; user-select: none;");
                builder.AddContent(7, header);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Item rows
            if (Items != null)
            {
                int index = 0;

                foreach (ItemContainer<TItem> container in ItemContainerList)
                {
                    builder.OpenElement(8, "tr");

                    for (int c = 0; c < ColumnList.Count; c++)
                    {
                        builder.OpenElement(9, "td");
                        // Body cells share the same width rule as the header, so the last column
                        // stretches in every row.
                        builder.AddAttribute(10, "style", ColumnWidth(c));

                        builder.OpenElement(11, "div");
                        // The selection class and the mouse-down handler are repeated on nested
                        // divs, so a click anywhere in a cell selects the row through its
                        // container.
                        builder.AddAttribute(12, "class", ItemClass(index));
                        builder.AddAttribute(13, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, container.OnMouseDown));

                        if (container.HasCellTemplate(c))
                        {
                            builder.OpenElement(14, "div");
                            builder.AddAttribute(15, "class", ItemClass(index));
                            builder.AddAttribute(16, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, container.OnMouseDown));
                            builder.OpenComponent<DynamicComponent>(17);
                            builder.AddAttribute(18, "Type", container.GetCellHostType(c));
                            builder.AddAttribute(19, "Parameters", container.GetCellParameterDictionary(c));
                            // Every cell of a row uses the same container as its key.
                            builder.SetKey(container);
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(20, "div");
                            builder.AddAttribute(21, "class", ItemClass(index));
                            builder.AddAttribute(22, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, container.OnMouseDown));
                            builder.OpenElement(23, "span");
                            builder.AddContent(24, container.Item);
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    index++;
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion Rendering

        FrameworkElement? IItemsControlContent.ParentControl => ParentControl;
    }

}
