/*
 * Lets the user drag a bar inside a Grid to resize the rows or columns on either side of it, and
 * renders as a div that handles pointer down, move and up. A pointer down records the start
 * coordinate, but only when the splitter has neighbours on both sides and pointer capture
 * succeeds. Each later move or up measures those neighbours, moves the shared edge by the
 * pointer's new delta clamped to their minimum lengths, and writes both sizes back to the Grid.
 * StartOffset and LastLength carry the drag state between events, and UpdateLock runs these steps
 * one at a time. The background brush is set by parameters during first init or kept in step by a
 * one-way binding.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;

using static WpfLayout.TaskDispatcher;
using MediaBrush = System.Windows.Media.Brush;
using MediaBrushes = System.Windows.Media.Brushes;

namespace System.Windows.Controls
{
    public class GridSplitter : FrameworkElement
    {
        [CascadingParameter]
        public override IFrameworkElementParent Parent { get; set; }

        [Parameter]
        public Orientation Orientation { get; set; }

        [Parameter]
        public string BackgroundBinding { get; set; } = string.Empty;

        /// <summary>
        /// Stays None until OnFirstInit resolves BackgroundBinding.
        /// </summary>
        public Binding<MediaBrush> BackgroundBindingResolved { get; set; } = Binding<MediaBrush>.None;

        [Parameter]
        public string BackgroundColor
        {
            // The colour string is parsed into a solid brush. Like BackgroundFallbackValue, it
            // only takes effect while first init is running, and whichever setter runs last wins.
            set => InitBackgroundField(System.Windows.Media.SolidColorBrush.FromString(value));
        }

        [Parameter]
        public MediaBrush BackgroundFallbackValue
        {
            set => InitBackgroundField(value);
        }

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            // The binding is resolved after the base FirstInit. The current source value is then
            // pulled on the dispatcher. First init is marked complete only afterwards, so
            // IsFirstInit is still true while the binding pushes its first value.
            BackgroundBindingResolved = await BindingTree.ParsedBinding<MediaBrush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<MediaBrush>.OneWay, "GridSplitter.Background");
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Empty, so any call routed through this virtual does nothing. Completion is signalled
        /// only by the explicit base call at the end of OnFirstInit, after the binding exists.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        private MediaBrush BackgroundField = MediaBrushes.Transparent;

        private void InitBackgroundField(MediaBrush value)
        {
            // Once first init is over, parameter values are ignored; from then on only
            // WriteBackground changes the brush.
            if (IsFirstInit) BackgroundField = value;
        }

        public MediaBrush Background => BackgroundField;

        public MediaBrush ReadBackground()
        {
            return BackgroundField;
        }

        public void WriteBackground(MediaBrush value)
        {
            // Only a brush that differs by != triggers a re-render, so a binding that pushes the
            // same brush again costs nothing.
            if (BackgroundField != value)
            {
                BackgroundField = value;
                StateHasChangedAsync(this);
            }
        }

        protected override string DisplayType => string.Empty;

        public override string RawStyle => BackgroundString + base.RawStyle;

        protected virtual string OrientationString
        {
            get
            {
                // Horizontal maps to a row flex direction and Vertical to a column; any other
                // value adds no declaration.
                switch (Orientation)
                {
                    case Orientation.Horizontal: return "flex-direction: row; ";
                    case Orientation.Vertical: return "flex-direction: column; ";
                    default: return string.Empty;
                }
            }
        }

        protected virtual string BackgroundString
        {
            get
            {
                // A transparent brush adds no background declaration at all.
                if (Background == MediaBrushes.Transparent) return string.Empty;
                return $"background-color: {Background}; ";
            }
        }

        protected override string OpacityString
        {
            get
            {
                // With a visible background, the opacity text comes from
                // OpacityStringWithoutBackground instead of the base string.
                if (Background == MediaBrushes.Transparent) return base.OpacityString;
                return OpacityStringWithoutBackground;
            }
        }

        public async void OnPointerDown(PointerEventArgs args)
        {
            // Resizing works only when the splitter is the content of a cell whose parent is a
            // Grid; anywhere else the press is ignored.
            if (Parent is not GridContent parentContent) return;
            if (parentContent.Parent is not Grid grid) return;

            GetSplitterSiblings(grid, parentContent, out List<FrameworkElement> siblingsBefore, out double _, out List<FrameworkElement> siblingsAfter, out double _);
            // With no neighbour on one side there is nothing to trade length with, so no drag
            // starts.
            if (siblingsBefore.Count == 0 || siblingsAfter.Count == 0) return;

            // The drag begins only if capture succeeds. The start coordinate is ClientY for a
            // horizontal splitter and ClientX for a vertical one.
            if (await StartPointerCapture(args.PointerId)) StartCapture(GetMouseOffset(args));
        }

        public async void OnPointerMove(PointerEventArgs args)
        {
            // This quick check skips the lock for idle moves. It is repeated inside the lock
            // because a pointer up queued ahead may have stopped the capture.
            if (!IsCapturing) return;
            await UpdateLock.WaitAsync();
            try
            {
                if (IsCapturing) await UpdateGrid(args);
            }
            finally
            {
                UpdateLock.Release();
            }
        }

        public async void OnPointerUp(PointerEventArgs args)
        {
            if (!IsCapturing) return;
            await UpdateLock.WaitAsync();
            try
            {
                // The release position is applied before capture stops, so the last stretch of
                // movement is not lost.
                if (IsCapturing) await UpdateGrid(args);
                StopCapture();
            }
            finally
            {
                UpdateLock.Release();
            }
        }

        /// <summary>
        /// Pointer steps are applied one at a time, so each one measures the lengths that the
        /// step before it has set.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim UpdateLock = new(1, 1);

        public string CurrentCursor => Orientation switch
        {
            Orientation.Horizontal => "row-resize",
            Orientation.Vertical => "col-resize",
            _ => "default"
        };

        private double GetMouseOffset(PointerEventArgs args) => Orientation switch
        {
            Orientation.Horizontal => args.ClientY,
            Orientation.Vertical => args.ClientX,
            _ => double.NaN
        };

        /// <summary>
        /// NaN in StartOffset is the idle state; StopCapture puts it back.
        /// </summary>
        public bool IsCapturing => !double.IsNaN(StartOffset);

        private double StartOffset = double.NaN;
        /// <summary>
        /// The displacement from StartOffset that has already been applied to the grid. It is reset
        /// to 0 each time a drag starts.
        /// </summary>
        private double LastLength;

        private void StartCapture(double startOffset)
        {
            StartOffset = startOffset;
            LastLength = 0;
        }

        private void StopCapture()
        {
            StartOffset = double.NaN;
        }

        public async Task UpdateGrid(PointerEventArgs args)
        {
            if (Parent is not GridContent ParentContent) return;
            if (ParentContent.Parent is not Grid AsGrid) return;

            GetSplitterSiblings(AsGrid, ParentContent, out List<FrameworkElement> SiblingsBefore, out double MinLengthBefore, out List<FrameworkElement> SiblingsAfter, out double MinLengthAfter);
            if (SiblingsBefore.Count == 0 || SiblingsAfter.Count == 0) return;

            if (double.IsNaN(MinLengthBefore)) MinLengthBefore = 0;
            if (double.IsNaN(MinLengthAfter)) MinLengthAfter = 0;

            double ClientOffset = GetMouseOffset(args);
            // Only the movement not yet applied is used. For example, with start 100, LastLength
            // 20 and pointer at 130, the change is 10 and LastLength becomes 30.
            double LengthChange = ClientOffset - StartOffset - LastLength;
            LastLength = ClientOffset - StartOffset;

            double LengthBefore = await GetSiblingsLength(SiblingsBefore);
            // Each side's room to shrink is its smallest measured length minus its minimum,
            // floored at 0. For example, 120 measured with minimum 20 gives 100.
            LengthBefore = Math.Max(LengthBefore - MinLengthBefore, 0);
            double LengthAfter = await GetSiblingsLength(SiblingsAfter);
            LengthAfter = Math.Max(LengthAfter - MinLengthAfter, 0);

            // Stops the before side shrinking past its minimum and takes the unapplied part back
            // out of LastLength. For example, with start 100, LastLength 0 and pointer at 75, the
            // change is -25; with room 15, LastLength ends at -15 and the change at -15.
            if (LengthChange < -LengthBefore)
            {
                LastLength -= LengthChange + LengthBefore;
                LengthChange = -LengthBefore;
            }

            // The same clamp applies to the after side when the pointer moves forward past its
            // room.
            if (LengthChange > LengthAfter)
            {
                LastLength -= LengthChange - LengthAfter;
                LengthChange = LengthAfter;
            }

            // The change is added on one side and taken from the other, so the sum of the two
            // lengths is kept.
            double NewLengthBefore = LengthBefore + LengthChange;
            double NewLengthAfter = LengthAfter - LengthChange;

            // The minimums are added back. For example, room 100 plus change 10 gives 110, and
            // with minimum 20 the length set is 130; after room 50 minus 10 with minimum 30 gives
            // 70.
            SetGridLength(AsGrid, SiblingsBefore, MinLengthBefore + NewLengthBefore);
            SetGridLength(AsGrid, SiblingsAfter, MinLengthAfter + NewLengthAfter);
            AsGrid.RefreshState();
        }

        private void GetSplitterSiblings(Grid grid, GridContent parentContent, out List<FrameworkElement> siblingsBefore, out double minLengthBefore, out List<FrameworkElement> siblingsAfter, out double minLengthAfter)
        {
            switch (Orientation)
            {
                case Orientation.Horizontal:
                    // A horizontal bar resizes rows; a vertical bar resizes columns.
                    grid.GetRowSiblings(parentContent, out siblingsBefore, out minLengthBefore, out siblingsAfter, out minLengthAfter);
                    break;
                case Orientation.Vertical:
                    grid.GetColumnSiblings(parentContent, out siblingsBefore, out minLengthBefore, out siblingsAfter, out minLengthAfter);
                    break;
                default:
                    siblingsBefore = new List<FrameworkElement>();
                    minLengthBefore = 0;
                    siblingsAfter = new List<FrameworkElement>();
                    minLengthAfter = 0;
                    break;
            }
        }

        private async Task<double> GetSiblingsLength(List<FrameworkElement> siblings)
        {
            // Starting at infinity lets the smallest sibling win. An empty list would return
            // infinity, but both callers return before measuring empty lists.
            double Length = double.PositiveInfinity;
            foreach (FrameworkElement Sibling in siblings)
            {
                // Each sibling's bounds are awaited in turn.
                RectBound RectBound = await Sibling.GetBounds();
                double ThisLength = GetRectLength(RectBound);
                if (Length > ThisLength) Length = ThisLength;
            }
            return Length;
        }

        private void SetGridLength(Grid grid, List<FrameworkElement> siblings, double length)
        {
            switch (Orientation)
            {
                case Orientation.Horizontal:
                    // The size is set through the first sibling only. Any other Orientation value
                    // leaves the grid unchanged.
                    grid.SetRowHeight(siblings.First(), length);
                    break;
                case Orientation.Vertical:
                    grid.SetColumnWidth(siblings.First(), length);
                    break;
            }
        }

        private double GetRectOffset(RectBound rectBound)
        {
            // Gives the rectangle's leading edge along the drag axis, or NaN for any other
            // orientation.
            return Orientation switch
            {
                Orientation.Horizontal => rectBound.y,
                Orientation.Vertical => rectBound.x,
                _ => double.NaN
            };
        }

        private double GetRectLength(RectBound rectBound)
        {
            return Orientation switch
            {
                Orientation.Horizontal => rectBound.height,
                Orientation.Vertical => rectBound.width,
                _ => double.NaN
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // The cursor shows which way the bar drags, and pointer-events: visible keeps the bar
            // hit-testable.
            __builder.AddAttribute(1, "style", "cursor: " + CurrentCursor + "; pointer-events: visible; " + FrameworkStyle);
            __builder.AddAttribute(2, "onpointerdown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.PointerEventArgs>(this, OnPointerDown));
            __builder.AddAttribute(3, "onpointermove", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.PointerEventArgs>(this, OnPointerMove));
            __builder.AddAttribute(4, "onpointerup", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.PointerEventArgs>(this, OnPointerUp));
            // The rendered div is stored in Self.
            __builder.AddElementReferenceCapture(5, (__value) => { Self = __value; });
            __builder.CloseElement();
        }
    }
}
