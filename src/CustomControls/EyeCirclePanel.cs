/*
 * Renders a grid of eye symbols as an HTML table built from five bound two-dimensional arrays:
 * symbol type, foreground brush, tool tip, visibility mask and highlight. OnFirstInit resolves
 * one-way bindings whose write callbacks store each array, recompute the panel size with
 * MeasureLength and queue a re-render. BuildRenderTree measures again, then draws one span per
 * cell, filled and styled through TextAt and StyleAt. The size is the smallest width and height
 * among the type, foreground, tool-tip and mask arrays, and a matching EyeCircleCell array is
 * rebuilt only when that size changes.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout;
using WpfLayout.Blazor;

namespace CustomControls
{
    /// <summary>
    /// Coordinates throughout are (x, y), with x the column and y the row, matching the nested
    /// loops in BuildRenderTree.
    /// </summary>
    public class EyeCirclePanel : ControlElement
    {
        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }
        /// <summary>
        /// Binding path strings, resolved in OnFirstInit; all five array bindings are one-way, from
        /// the data source into the panel.
        /// </summary>
        [Parameter]
        public string TypeArrayBinding { get; set; } = string.Empty;
        [Parameter]
        public string ForegroundArrayBinding { get; set; } = string.Empty;
        [Parameter]
        public string ToolTipArrayBinding { get; set; } = string.Empty;
        [Parameter]
        public string MaskArrayBinding { get; set; } = string.Empty;
        [Parameter]
        public string HighlightArrayBinding { get; set; } = string.Empty;
        /// <summary>
        /// Handler names that EventTools.ResolveHandler turns into delegates at the end of
        /// OnFirstInit, added to SelectionChanged and KeyDown.
        /// </summary>
        [Parameter]
        public string SelectionChangedEvent { get; set; } = string.Empty;
        [Parameter]
        public string KeyDownEvent { get; set; } = string.Empty;
        [Parameter]
        public bool Focusable { get; set; }
        /// <summary>
        /// When false, OnPanelMouseDown ignores every click, so no cell becomes selected and
        /// SelectionChanged is never raised from the mouse.
        /// </summary>
        [Parameter]
        public bool Selectable { get; set; }

        /// <summary>
        /// Order matters: bindings are parsed against the Parent and DataContext set up by
        /// FirstInit, then each source value is pushed in, and only after that are the named
        /// handlers attached and first init marked complete.
        /// </summary>
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            TypeArrayBindingResolved = await BindingTree.ParsedBinding<BidimensionalArray<EyeCircleType>>(Parent, DataContext, TypeArrayBinding, WriteTypeArray, ReadTypeArray, Binding<BidimensionalArray<EyeCircleType>>.OneWay, "EyeCirclePanel.TypeArray");
            ForegroundArrayBindingResolved = await BindingTree.ParsedBinding<BidimensionalArray<System.Windows.Media.Brush>>(Parent, DataContext, ForegroundArrayBinding, WriteForegroundArray, ReadForegroundArray, Binding<BidimensionalArray<System.Windows.Media.Brush>>.OneWay, "EyeCirclePanel.ForegroundArray");
            ToolTipArrayBindingResolved = await BindingTree.ParsedBinding<BidimensionalArray<string>>(Parent, DataContext, ToolTipArrayBinding, WriteToolTipArray, ReadToolTipArray, Binding<BidimensionalArray<string>>.OneWay, "EyeCirclePanel.ToolTipArray");
            MaskArrayBindingResolved = await BindingTree.ParsedBinding<BidimensionalArray<bool>>(Parent, DataContext, MaskArrayBinding, WriteMaskArray, ReadMaskArray, Binding<BidimensionalArray<bool>>.OneWay, "EyeCirclePanel.MaskArray");
            HighlightArrayBindingResolved = await BindingTree.ParsedBinding<BidimensionalArray<bool>>(Parent, DataContext, HighlightArrayBinding, WriteHighlightArray, ReadHighlightArray, Binding<BidimensionalArray<bool>>.OneWay, "EyeCirclePanel.HighlightArray");

            // Each push runs the matching Write method on the component's dispatcher, so every
            // accepted value re-measures the panel and queues a re-render.
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(TypeArrayBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ForegroundArrayBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ToolTipArrayBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(MaskArrayBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(HighlightArrayBindingResolved));

            SelectionChanged += EventTools.ResolveHandler<CircleSelectionChangedEventHandler>(this, SelectionChangedEvent);
            KeyDown += EventTools.ResolveHandler<System.Windows.Input.KeyEventHandler>(this, KeyDownEvent);

            // Calls the base implementation directly, because this class's own override does
            // nothing.
            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Left empty so that a virtual call to SetIsFirstInitCompleted has no effect; completion
        /// is marked only by the base call at the end of OnFirstInit, once bindings and handlers
        /// are in place.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        /// <summary>
        /// Starts as None and is replaced in OnFirstInit; the other four arrays follow the same
        /// binding, field, read and write pattern.
        /// </summary>
        public Binding<BidimensionalArray<EyeCircleType>> TypeArrayBindingResolved { get; set; } = Binding<BidimensionalArray<EyeCircleType>>.None;
        private BidimensionalArray<EyeCircleType> TypeArrayField = BidimensionalArray<EyeCircleType>.Empty;

        private void InitTypeArrayField(BidimensionalArray<EyeCircleType> value)
        {
            if(IsFirstInit)
            {
                TypeArrayField = value;
            }
        }

        public BidimensionalArray<EyeCircleType> TypeArray { get => TypeArrayField; }

        public BidimensionalArray<EyeCircleType> ReadTypeArray() { return TypeArrayField; }
        /// <summary>
        /// A value is accepted only if it is a different object, so passing the same array instance
        /// again, even after changing its contents, triggers neither a re-measure nor a re-render.
        /// </summary>
        public void WriteTypeArray(BidimensionalArray<EyeCircleType> value)
        {
            if(!ReferenceEquals(TypeArrayField, value))
            {
                TypeArrayField = value;
                MeasureLength();
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        public Binding<BidimensionalArray<System.Windows.Media.Brush>> ForegroundArrayBindingResolved { get; set; } = Binding<BidimensionalArray<System.Windows.Media.Brush>>.None;
        private BidimensionalArray<System.Windows.Media.Brush> ForegroundArrayField = BidimensionalArray<System.Windows.Media.Brush>.Empty;

        private void InitForegroundArrayField(BidimensionalArray<System.Windows.Media.Brush> value)
        {
            if(IsFirstInit)
            {
                ForegroundArrayField = value;
            }
        }

        public BidimensionalArray<System.Windows.Media.Brush> ForegroundArray { get => ForegroundArrayField; }

        public BidimensionalArray<System.Windows.Media.Brush> ReadForegroundArray() { return ForegroundArrayField; }
        public void WriteForegroundArray(BidimensionalArray<System.Windows.Media.Brush> value)
        {
            if(!ReferenceEquals(ForegroundArrayField, value))
            {
                ForegroundArrayField = value;
                MeasureLength();
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        public Binding<BidimensionalArray<string>> ToolTipArrayBindingResolved { get; set; } = Binding<BidimensionalArray<string>>.None;
        private BidimensionalArray<string> ToolTipArrayField = BidimensionalArray<string>.Empty;

        private void InitToolTipArrayField(BidimensionalArray<string> value)
        {
            if(IsFirstInit)
            {
                ToolTipArrayField = value;
            }
        }

        public BidimensionalArray<string> ToolTipArray { get => ToolTipArrayField; }

        public BidimensionalArray<string> ReadToolTipArray() { return ToolTipArrayField; }
        public void WriteToolTipArray(BidimensionalArray<string> value)
        {
            if(!ReferenceEquals(ToolTipArrayField, value))
            {
                ToolTipArrayField = value;
                MeasureLength();
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        public Binding<BidimensionalArray<bool>> MaskArrayBindingResolved { get; set; } = Binding<BidimensionalArray<bool>>.None;
        private BidimensionalArray<bool> MaskArrayField = BidimensionalArray<bool>.Empty;

        private void InitMaskArrayField(BidimensionalArray<bool> value)
        {
            if(IsFirstInit)
            {
                MaskArrayField = value;
            }
        }

        public BidimensionalArray<bool> MaskArray { get => MaskArrayField; }

        public BidimensionalArray<bool> ReadMaskArray() { return MaskArrayField; }
        public void WriteMaskArray(BidimensionalArray<bool> value)
        {
            if(!ReferenceEquals(MaskArrayField, value))
            {
                MaskArrayField = value;
                MeasureLength();
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        public Binding<BidimensionalArray<bool>> HighlightArrayBindingResolved { get; set; } = Binding<BidimensionalArray<bool>>.None;
        private BidimensionalArray<bool> HighlightArrayField = BidimensionalArray<bool>.Empty;

        private void InitHighlightArrayField(BidimensionalArray<bool> value)
        {
            if(IsFirstInit)
            {
                HighlightArrayField = value;
            }
        }

        public BidimensionalArray<bool> HighlightArray { get => HighlightArrayField; }

        public BidimensionalArray<bool> ReadHighlightArray() { return HighlightArrayField; }
        /// <summary>
        /// The highlight array is not part of MeasureLength's minimum, yet writing it still
        /// re-measures and re-renders like the other arrays.
        /// </summary>
        public void WriteHighlightArray(BidimensionalArray<bool> value)
        {
            if(!ReferenceEquals(HighlightArrayField, value))
            {
                HighlightArrayField = value;
                MeasureLength();
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        protected override string DisplayType
        {
            get => string.Empty;
        }

        /// <summary>
        /// The old lengths record the size CellArray was last built for. Both start at zero, so
        /// measuring a 0 by 0 panel builds nothing and CellArray stays Empty.
        /// </summary>
        private int OldLengthX;
        private int LengthX;
        private int OldLengthY;
        private int LengthY;
        private BidimensionalArray<EyeCircleCell> CellArray = BidimensionalArray<EyeCircleCell>.Empty;

        /// <summary>
        /// Takes the smallest width and height over the type, foreground, tool-tip and mask arrays,
        /// so every index below LengthX and LengthY is valid in all four. For example, type 5×3,
        /// foreground 4×3, tool tip 5×3 and mask 5×2 give a 4×2 panel. The highlight array is left
        /// out and bounds-checked separately in BackgroundAt.
        /// </summary>
        public void MeasureLength()
        {
            LengthX = TypeArray.LengthX;
            if(LengthX > ForegroundArray.LengthX)
            {
                LengthX = ForegroundArray.LengthX;
            }
            if(LengthX > ToolTipArray.LengthX)
            {
                LengthX = ToolTipArray.LengthX;
            }
            if(LengthX > MaskArray.LengthX)
            {
                LengthX = MaskArray.LengthX;
            }

            LengthY = TypeArray.LengthY;
            if(LengthY > ForegroundArray.LengthY)
            {
                LengthY = ForegroundArray.LengthY;
            }
            if(LengthY > ToolTipArray.LengthY)
            {
                LengthY = ToolTipArray.LengthY;
            }
            if(LengthY > MaskArray.LengthY)
            {
                LengthY = MaskArray.LengthY;
            }
            // Cells are rebuilt only when the size changes. While it holds, the same EyeCircleCell
            // objects persist and the reference check in OnPanelMouseDown stays meaningful. After
            // a resize, the new cell at the selected position no longer matches SelectedCell by
            // reference.
            if(OldLengthX != LengthX | OldLengthY != LengthY)
            {
                OldLengthX = LengthX;
                OldLengthY = LengthY;
                // EyeCircleCell.Empty is only the initial fill; the loops replace every slot with
                // a cell that holds this panel and its own coordinates.
                CellArray = new BidimensionalArray<EyeCircleCell>(LengthX, LengthY, EyeCircleCell.Empty);
                for(int i = 0; i < LengthX; i += 1)
                {
                    for(int j = 0; j < LengthY; j += 1)
                    {
                        CellArray.Set(i, j, new EyeCircleCell(this, i, j));
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range positions and masked-out cells both yield an empty string. A visible cell
        /// shows the character that EyeCircleControl.TypeToCharacter gives for its type.
        /// </summary>
        public string TextAt(int x, int y)
        {
            if(x < 0 | x >= LengthX | y < 0 | y >= LengthY)
            {
                return string.Empty;
            }
            if(MaskArray.At(x, y))
            {
                return EyeCircleControl.TypeToCharacter(TypeArray.At(x, y));
            }
            return string.Empty;
        }

        /// <summary>
        /// TrimEnd drops the trailing space left by the last "; " fragment, so "...cursor: pointer;
        /// font-size: 25px; " loses its final space.
        /// </summary>
        public string StyleAt(int x, int y)
        {
            return RawStyleAt(x, y).TrimEnd();
        }

        /// <summary>
        /// Every fragment appended here is either empty or ends with "; ", which keeps the
        /// concatenation a valid declaration list. Masked-out and out-of-range cells get no style
        /// at all.
        /// </summary>
        protected string RawStyleAt(int x, int y)
        {
            if(x < 0 | x >= LengthX | y < 0 | y >= LengthY)
            {
                return string.Empty;
            }
            if(MaskArray.At(x, y))
            {
                return "display: inline-block; cursor: pointer; " + ForegroundAt(x, y) + FontSizeAt(x, y) + BackgroundAt(x, y);
            }
            return string.Empty;
        }

        /// <summary>
        /// Black is compared by reference with the shared Brushes.Black instance and emits nothing,
        /// so the inherited colour applies. Any other brush, including a separately created black
        /// one, is written out in its string form.
        /// </summary>
        protected string ForegroundAt(int x, int y)
        {
            System.Windows.Media.Brush color = ForegroundArray.At(x, y);
            if(ReferenceEquals(color, System.Windows.Media.Brushes.Black))
            {
                return string.Empty;
            }
            return $"color: {color}; ";
        }

        /// <summary>
        /// NormalRight and Closed are drawn with a 25px font. Every other type keeps the default
        /// size and gets 4px of top padding instead.
        /// </summary>
        public string FontSizeAt(int x, int y)
        {
            EyeCircleType type = TypeArray.At(x, y);
            if(type != EyeCircleType.NormalRight && type != EyeCircleType.Closed)
            {
                return "padding-top: 4px; ";
            }
            else
            {
                return "font-size: 25px; ";
            }
        }

        /// <summary>
        /// Selection wins over highlight: a selected cell gets the pressed colour even when it is
        /// also highlighted. The selected cell is matched here by coordinates, not by reference.
        /// </summary>
        public string BackgroundAt(int x, int y)
        {
            if(SelectedCell is EyeCircleCell selectedCell && selectedCell.X == x && selectedCell.Y == y)
            {
                return $"background-color: {ControlTools.DefaultPressed}";
            }
            // The highlight array may be unbound, and so smaller than the panel.
            if(x < HighlightArray.LengthX && y < HighlightArray.LengthY && HighlightArray.At(x, y))
            {
                return $"background-color: {ControlTools.DefaultHover}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Null when nothing is selected. It holds a cell from CellArray and is not cleared when
        /// that array is rebuilt.
        /// </summary>
        private EyeCircleCell? SelectedCell;

        /// <summary>
        /// Clears the selection without raising SelectionChanged; only a re-render is queued.
        /// </summary>
        public void ClearSelection()
        {
            SelectedCell = null;
            TaskDispatcher.StateHasChangedAsync(this);
        }

        /// <summary>
        /// Ignored when the panel is not Selectable or the cell is already the selected object, so
        /// repeated clicks on one cell raise SelectionChanged only once. The event is raised before
        /// the re-render is queued.
        /// </summary>
        public void OnPanelMouseDown(EyeCircleCell cell)
        {
            if(Selectable && !ReferenceEquals(SelectedCell, cell))
            {
                SelectedCell = cell;
                NotifySelectionChanged(cell);
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        public event CircleSelectionChangedEventHandler? SelectionChanged;

        protected void NotifySelectionChanged(EyeCircleCell cell)
        {
            // The event args carry the cell's coordinates, not the cell object.
            SelectionChanged?.Invoke(this, new CircleSelectionChangedEventArgs(this, cell.X, cell.Y));
        }

        /// <summary>
        /// Forwards the browser's key string unchanged as a KeyEventArgs.
        /// </summary>
        public void OnKeyDown(KeyboardEventArgs args)
        {
            NotifyKeyDown(args.Key);
        }

        protected void NotifyKeyDown(string key)
        {
            KeyDown?.Invoke(this, new System.Windows.Input.KeyEventArgs(this, key));
        }

        public event System.Windows.Input.KeyEventHandler? KeyDown;

        /// <summary>
        /// Measures before drawing so that LengthX, LengthY and CellArray match the current arrays
        /// before any cell is indexed. The outer loop runs over rows (y) and the inner over columns
        /// (x), so cells are addressed as (j, i). Sequence numbers stay fixed per source position,
        /// even inside the loops, as Blazor's diffing expects.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if(IsVisible)
            {
                MeasureLength();
            __builder.AddContent(0, "    ");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "style", "pointer-events: visible; " + FrameworkStyle);
            // tabindex 0 makes the div focusable, so it can receive the keydown events passed to
            // OnKeyDown.
            __builder.AddAttribute(3, "tabindex", "0");
            __builder.AddAttribute(4, "onkeydown",  EventCallback.Factory.Create<KeyboardEventArgs>(this,  OnKeyDown));
            // Stores the rendered outer div in Self.
            __builder.AddElementReferenceCapture(5, __value => { Self = __value; });
            __builder.AddMarkupContent(6, "\r\n        ");
            __builder.OpenElement(7, "table");
            __builder.AddMarkupContent(8, "\r\n\r\n");
            for(int i = 0; i < LengthY; i += 1)
            {
            __builder.AddContent(9, "                ");
            __builder.OpenElement(10, "tr");
            __builder.AddMarkupContent(11, "\r\n\r\n");
                for(int j = 0; j < LengthX; j += 1)
                {
            __builder.AddContent(12, "                        ");
            __builder.OpenElement(13, "td");
            __builder.AddMarkupContent(14, "\r\n                            ");
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "style", StyleAt(j, i));
            // Each span's mouse down goes to the cell object at the same position. That cell
            // exists because MeasureLength sized CellArray to the same bounds as the loops.
            __builder.AddAttribute(17, "onmousedown",  EventCallback.Factory.Create<MouseEventArgs>(this,  CellArray.At(j, i).OnPanelMouseDown));
            __builder.AddContent(18, TextAt(j, i));
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n                        ");
            __builder.CloseElement();
            __builder.AddMarkupContent(20, "\r\n");
                }
            __builder.AddMarkupContent(21, "\r\n                ");
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n");
            }
            __builder.AddMarkupContent(23, "\r\n        ");
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\r\n    ");
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n");
            }
            else
            {
                // A hidden panel renders nothing and calls ResetSelf in place of capturing an
                // element.
                ResetSelf();
            }
        }
    }
}
