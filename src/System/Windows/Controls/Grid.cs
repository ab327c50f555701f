/*
 * Renders a CSS grid container whose column and row templates come from ColumnDefinition and
 * RowDefinition children, which reach this Grid through the cascaded value and register via
 * AddColumn and AddRow. Children placed in cells register their GridContent with AssociateChild.
 * The resulting ChildTable is the shared state behind the cell lookups, the width and height
 * accessors, the sibling queries and the overlap check. OnFirstInit resolves the background
 * binding and only then marks initialization complete, while the empty SetIsFirstInitCompleted
 * override makes any other call to it do nothing. Z-indexes are handed out per grid only when its
 * cells overlap, and the highest one issued by any grid is kept in a static counter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    public class Grid : Panel
    {
        /// <summary>
        /// Track sizes for grid-template-columns, filled in the order AddColumn is called, so the
        /// nth added definition describes column n.
        /// </summary>
        private readonly GridTemplateConverter _columns = new GridTemplateConverter();

        /// <summary>
        /// Track sizes for grid-template-rows, filled in the order AddRow is called.
        /// </summary>
        private readonly GridTemplateConverter _rows = new GridTemplateConverter();
        /// <summary>
        /// Last z-index handed out by NextZIndex; it starts at 1, so the first overlapping child
        /// gets 2.
        /// </summary>
        private int _zindex = 1;

        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }

        [Parameter]
        public RenderFragment ColumnDefinitions { get; set; }

        [Parameter]
        public RenderFragment RowDefinitions { get; set; }

        [Parameter]
        public RenderFragment Content { get; set; }

        /// <summary>
        /// Maps each registered cell placement to its element; lookups by element scan it linearly
        /// and return the first match.
        /// </summary>
        private Dictionary<GridContent, FrameworkElement> ChildTable = new Dictionary<GridContent, FrameworkElement>();
        private List<ColumnDefinition> ColumnDefinitionList = new List<ColumnDefinition>();
        private List<RowDefinition> RowDefinitionList = new List<RowDefinition>();

        /// <summary>
        /// Null until NextZIndex first runs CheckOverlappingCells, then holds that result for the
        /// life of the grid; children registered afterwards do not change it.
        /// </summary>
        private bool? HasOverlappingColumnsOrRow = null;

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            BackgroundBindingResolved = await BindingTree.ParsedBinding<Media.Brush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<Media.Brush>.OneWay, "Grid.Background");

            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Left empty so that initialization is only marked complete by the explicit base call at
        /// the end of OnFirstInit, after the background binding has been resolved.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        protected override string DisplayType => string.Empty;
                
        public override string RawStyle
        {
            get
            {
                // Combines the grid display with the templates; each template part is omitted when
                // no definitions were added, which leaves the browser's implicit tracks.
                return $"display: grid; {ColumnsString}{RowsString}" + base.RawStyle;
            }
        }

        protected string ColumnsString
        {
            get
            {
                if (!_columns.Any())
                    return string.Empty;
                else
                    return $"grid-template-columns: {string.Join(" ", _columns)}; ";
            }
        }

        protected string RowsString
        {
            get
            {
                if (!_rows.Any())
                    return string.Empty;
                else
                    return $"grid-template-rows: {string.Join(" ", _rows)};";
            }
        }

        /// <summary>
        /// Triggers a re-render so RawStyle picks up the enlarged column template.
        /// </summary>
        public void AddColumn(ColumnDefinition column)
        {
            ColumnDefinitionList.Add(column);
            _columns.AddData(column.Width, column.MinWidth, column.MaxWidth);
            StateHasChanged();
        }

        public void AddRow(RowDefinition row)
        {
            RowDefinitionList.Add(row);
            _rows.AddData(row.Height, row.MinHeight, row.MaxHeight);
            StateHasChanged();
        }

        /// <summary>
        /// Returns the size string of the column the element was registered in, or an empty string
        /// if the element is not in this grid.
        /// </summary>
        public string GetColumnWidth(FrameworkElement element)
        {
            foreach (var item in ChildTable)
                if (item.Value == element)
                    return _columns.GetMeasure(item.Key.Column);

            return string.Empty;
        }

        /// <summary>
        /// Changes the stored size of the element's column; does nothing for an unregistered
        /// element.
        /// </summary>
        public void SetColumnWidth(FrameworkElement element, double value)
        {
            foreach (var item in ChildTable)
                if (item.Value == element)
                {
                    _columns.SetMeasure(item.Key.Column, value);
                    return;
                }
        }

        public string GetRowHeight(FrameworkElement element)
        {
            foreach (var item in ChildTable)
                if (item.Value == element)
                    return _rows.GetMeasure(item.Key.Row);

            return string.Empty;
        }

        public void SetRowHeight(FrameworkElement element, double value)
        {
            foreach (var item in ChildTable)
                if (item.Value == element)
                {
                    _rows.SetMeasure(item.Key.Row, value);
                    return;
                }
        }

        public void RefreshState()
        {
            StateHasChanged();
        }

        /// <summary>
        /// The first element registered for a placement wins; later registrations with the same key
        /// are ignored.
        /// </summary>
        public void AssociateChild(GridContent gridContent, FrameworkElement child)
        {
            if (!ChildTable.ContainsKey(gridContent))
                ChildTable.Add(gridContent, child);
        }

        /// <summary>
        /// Collects the single-column elements directly left and right of the given placement, plus
        /// the minimum widths of those neighbouring columns, with NaN where no such definition
        /// exists. Example with four definitions and column 3: before gets definition 2's MinWidth,
        /// while after stays NaN because 4 is not below 4. An unregistered placement yields empty
        /// lists and two NaNs.
        /// </summary>
        public void GetColumnSiblings(GridContent gridContent, out List<FrameworkElement> siblingsBefore, out double minLengthBefore, out List<FrameworkElement> siblingsAfter, out double minLengthAfter)
        {
            siblingsBefore = new List<FrameworkElement>();
            minLengthBefore = double.NaN;

            siblingsAfter = new List<FrameworkElement>();
            minLengthAfter = double.NaN;

            if (ChildTable.ContainsKey(gridContent))
            {
                int column = gridContent.Column;

                if (column > 0 && column <= ColumnDefinitionList.Count)
                    minLengthBefore = ColumnDefinitionList[column - 1].MinWidth;

                if (column + 1 < ColumnDefinitionList.Count)
                    minLengthAfter = ColumnDefinitionList[column + 1].MinWidth;

                foreach (var item in ChildTable)
                {
                    var itemGridContent = item.Key;
                    var itemFrameworkElement = item.Value;

                    // Elements spanning more than one column are left out, as are elements in the
                    // same column.
                    if (itemGridContent.Column == column - 1 && itemGridContent.ColumnSpan == 1)
                        siblingsBefore.Add(itemFrameworkElement);
                    else if (itemGridContent.Column == column + 1 && itemGridContent.ColumnSpan == 1)
                        siblingsAfter.Add(itemFrameworkElement);
                }
            }
        }

        /// <summary>
        /// Row counterpart of GetColumnSiblings, using MinHeight and RowSpan instead of MinWidth
        /// and ColumnSpan.
        /// </summary>
        public void GetRowSiblings(GridContent gridContent, out List<FrameworkElement> siblingsBefore, out double minLengthBefore, out List<FrameworkElement> siblingsAfter, out double minLengthAfter)
        {
            siblingsBefore = new List<FrameworkElement>();
            minLengthBefore = double.NaN;

            siblingsAfter = new List<FrameworkElement>();
            minLengthAfter = double.NaN;

            if (ChildTable.ContainsKey(gridContent))
            {
                int row = gridContent.Row;

                if (row > 0 && row <= RowDefinitionList.Count)
                    minLengthBefore = RowDefinitionList[row - 1].MinHeight;

                if (row + 1 < RowDefinitionList.Count)
                    minLengthAfter = RowDefinitionList[row + 1].MinHeight;

                foreach (var item in ChildTable)
                {
                    var itemGridContent = item.Key;
                    var itemFrameworkElement = item.Value;

                    if (itemGridContent.Row == row - 1 && itemGridContent.RowSpan == 1)
                        siblingsBefore.Add(itemFrameworkElement);
                    else if (itemGridContent.Row == row + 1 && itemGridContent.RowSpan == 1)
                        siblingsAfter.Add(itemFrameworkElement);
                }
            }
        }

        /// <summary>
        /// Returns every other registered element whose top-left cell equals this placement's;
        /// spans are not considered. The list is empty when the placement is not registered.
        /// </summary>
        public void GetSiblingsSameCell(GridContent gridContent, out List<FrameworkElement> siblingsSameCell)
        {
            siblingsSameCell = new List<FrameworkElement>();

            if (ChildTable.ContainsKey(gridContent))
            {
                int column = gridContent.Column;
                int row = gridContent.Row;

                foreach (var item in ChildTable)
                {
                    var itemGridContent = item.Key;
                    var itemFrameworkElement = item.Value;

                    if (itemGridContent != gridContent && itemGridContent.Column == column && itemGridContent.Row == row)
                        siblingsSameCell.Add(itemFrameworkElement);
                }
            }
        }

        /// <summary>
        /// Returns an increasing z-index string when any cells overlap, for example "2" and then
        /// "3" on successive calls, and "auto" otherwise. The static global value is raised to the
        /// highest index any grid has issued.
        /// </summary>
        public string NextZIndex()
        {
            if (!HasOverlappingColumnsOrRow.HasValue)
                HasOverlappingColumnsOrRow = CheckOverlappingCells();

            if (HasOverlappingColumnsOrRow.Value == true)
            {
                _zindex++;

                if (_zindexGlobal < _zindex)
                    _zindexGlobal = _zindex;

                return _zindex.ToString();
            }

            return "auto";
        }

        /// <summary>
        /// Reports overlap when any child spans more than one column or row, or when two children
        /// land in the same cell. Missing definitions count as one track, and indexes past the last
        /// track are clamped to it. So with two columns, children in columns 1 and 5 of the same
        /// row collide.
        /// </summary>
        private bool CheckOverlappingCells()
        {
            var columnCount = Math.Max(ColumnDefinitionList.Count, 1);
            var rowCount = Math.Max(RowDefinitionList.Count, 1);

            bool[,] grid = new bool[columnCount, rowCount];

            foreach (var item in ChildTable)
            {
                var gridContent = item.Key;
                var column = Math.Min(gridContent.Column, columnCount - 1);
                var row = Math.Min(gridContent.Row, rowCount - 1);
                if (gridContent.ColumnSpan > 1 || gridContent.RowSpan > 1 || grid[column, row] == true)
                    return true;
                else
                    grid[column, row] = true;                
            }

            return false;
        }

        /// <summary>
        /// Shared across all Grid instances; it is only ever raised, never lowered.
        /// </summary>
        private static int _zindexGlobal = 1;
        public static int GlobalZIndex => _zindexGlobal;

        /// <summary>
        /// Finds the grid that hosts the element through its enclosing GridContent and returns the
        /// element's column, or -1 when there is no such grid or the element is not registered
        /// there.
        /// </summary>
        public static int GetColumn(FrameworkElement element)
        {
            var grid = GetParentPanelContent<Grid, GridContent>(element);            

            if (grid is Grid)
                return grid.GetCellColumn(element);

            return -1;
        }

        public int GetCellColumn(FrameworkElement element)
        {
            foreach (var item in ChildTable)
            {
                if (item.Value == element)
                    return item.Key.Column;
            }

            return -1;
        }

        /// <summary>
        /// Row counterpart of GetColumn, with the same -1 result when no grid or registration is
        /// found.
        /// </summary>
        public static int GetRow(FrameworkElement element)
        {
            var grid = GetParentPanelContent<Grid, GridContent>(element);            

            if (grid is Grid)
                return grid.GetCellRow(element);

            return -1;
        }

        public int GetCellRow(FrameworkElement element)
        {
            foreach (var item in ChildTable)
            {
                if (item.Value == element)
                    return item.Key.Row;
            }

            return -1;
        }

        /// <summary>
        /// The definition fragments are rendered inside the cascading value but outside the div and
        /// regardless of IsVisible, so columns and rows register with this Grid even while it is
        /// hidden.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<Grid>>(0);
            builder.AddAttribute(1, nameof(CascadingValue<Grid>.Value), this);
            builder.AddAttribute(2, nameof(CascadingValue<Grid>.ChildContent), (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(3, ColumnDefinitions);
                childBuilder.AddContent(4, RowDefinitions);

                if (IsVisible)
                {
                    childBuilder.OpenElement(5, "div");
                    childBuilder.AddAttribute(6, "style", FrameworkStyle);
                    // Captures the rendered div as Self.
                    childBuilder.AddElementReferenceCapture(7, reference => Self = reference);
                    childBuilder.AddContent(8, Content);
                    childBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }
}
