/*
 * Draws a bordered frame with a header caption over its top border and one child in a padded inner
 * area. Header, foreground and background can each be set by parameters while first init runs, or
 * driven afterwards by a one-way binding created in OnFirstInit. The box passes itself to
 * descendants as a cascading value. AddChild, NotifyChildLoaded and NotifyChildVisibilityChanged
 * are its link with that child. It reports itself loaded once, after it has rendered and either
 * its child has loaded or it is not visible.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout.Blazor;
using static WpfLayout.TaskDispatcher;
using System;

using MediaBrush = System.Windows.Media.Brush;
using MediaBrushes = System.Windows.Media.Brushes;

namespace System.Windows.Controls
{
    public class GroupBox : FrameworkElement, ILayoutContainer, IFrameworkElementParent
    {
        [CascadingParameter]
        public override IFrameworkElementParent Parent { get; set; }

        [Parameter]
        public string HeaderBinding { get; set; } = string.Empty;

        [Parameter]
        public string HeaderInit
        {
            // Only honoured during first init. HeaderFallbackValue writes the same field, so
            // whichever setter runs last wins.
            set => InitHeaderField(value);
        }

        public Binding<string> HeaderBindingResolved { get; set; } = Binding<string>.None;

        private string HeaderField = string.Empty;

        [Parameter]
        public string HeaderFallbackValue
        {
            set => InitHeaderField(value);
        }

        [Parameter]
        public string BackgroundBinding { get; set; } = string.Empty;

        public Binding<MediaBrush> BackgroundBindingResolved { get; set; } = Binding<MediaBrush>.None;

        [Parameter]
        public string BackgroundColor
        {
            // The colour string is parsed into a solid brush before it is stored.
            set => InitBackgroundField(System.Windows.Media.SolidColorBrush.FromString(value));
        }

        [Parameter]
        public MediaBrush BackgroundFallbackValue
        {
            set => InitBackgroundField(value);
        }

        [Parameter]
        public int FontSize { get; set; }

        [Parameter]
        public string ForegroundBinding { get; set; } = string.Empty;

        public Binding<MediaBrush> ForegroundBindingResolved { get; set; } = Binding<MediaBrush>.None;

        private MediaBrush ForegroundField = MediaBrushes.Black;

        [Parameter]
        public string ForegroundColor
        {
            set => InitForegroundField(System.Windows.Media.SolidColorBrush.FromString(value));
        }

        [Parameter]
        public MediaBrush ForegroundFallbackValue
        {
            set => InitForegroundField(value);
        }

        [Parameter]
        public string FontFamily { get; set; } = string.Empty;

        [Parameter]
        public string FontStyle { get; set; } = string.Empty;

        [Parameter]
        public string FontWeight { get; set; } = string.Empty;

        [Parameter]
        public Thickness Padding { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            // The three bindings are resolved in this order, and each source value is then pulled
            // on the dispatcher. Completion is marked only afterwards, so the Init setters still
            // accept values during this time.
            HeaderBindingResolved = await BindingTree.ParsedBinding<string>(Parent, DataContext, HeaderBinding, WriteHeader, ReadHeader, Binding<string>.OneWay, "GroupBox.Header");
            ForegroundBindingResolved = await BindingTree.ParsedBinding<MediaBrush>(Parent, DataContext, ForegroundBinding, WriteForeground, ReadForeground, Binding<MediaBrush>.OneWay, "GroupBox.Foreground");
            BackgroundBindingResolved = await BindingTree.ParsedBinding<MediaBrush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<MediaBrush>.OneWay, "GroupBox.Background");

            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(HeaderBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ForegroundBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Empty, so virtual calls do nothing; completion comes only from the explicit base call at
        /// the end of OnFirstInit.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        /// <summary>
        /// IsLoaded guards the single report. IsRendered and IsChildLoaded record the two events
        /// the report waits for.
        /// </summary>
        private bool IsLoaded = false;
        public bool IsRendered = false;
        public bool IsChildLoaded = false;

        protected override void NotifyThisElementLoaded()
        {
            // Instead of reporting loaded right away, the box records that it has rendered and
            // defers to NotifyWhenLoaded.
            IsRendered = true;
            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            // The render and the child's load can arrive in either order; whichever comes second
            // triggers the report.
            if (!IsLoaded && IsRendered)
            {
                // A hidden box renders no child, so it must not wait for a child that never loads.
                // Loaded is reported once.
                if (IsChildLoaded || !IsVisible)
                {
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        private void InitHeaderField(string value)
        {
            if (IsFirstInit) HeaderField = value;
        }

        public string Header => HeaderField;

        public string ReadHeader()
        {
            return HeaderField;
        }

        public void WriteHeader(string value)
        {
            // Only a changed header re-renders. WriteForeground and WriteBackground follow the
            // same rule.
            if (HeaderField != value)
            {
                HeaderField = value;
                StateHasChangedAsync(this);
            }
        }

        private void InitForegroundField(MediaBrush value)
        {
            if (IsFirstInit) ForegroundField = value;
        }

        public MediaBrush Foreground => ForegroundField;

        public MediaBrush ReadForeground()
        {
            return ForegroundField;
        }

        public void WriteForeground(MediaBrush value)
        {
            if (ForegroundField != value)
            {
                ForegroundField = value;
                StateHasChangedAsync(this);
            }
        }

        private void InitBackgroundField(MediaBrush value)
        {
            if (IsFirstInit) BackgroundField = value;
        }

        private MediaBrush BackgroundField = MediaBrushes.Transparent;

        public MediaBrush Background => BackgroundField;

        public MediaBrush ReadBackground()
        {
            return BackgroundField;
        }

        public void WriteBackground(MediaBrush value)
        {
            if (BackgroundField != value)
            {
                BackgroundField = value;
                StateHasChangedAsync(this);
            }
        }

        protected override string DisplayType => string.Empty;

        /// <summary>
        /// The background declaration is placed before the inherited style.
        /// </summary>
        public override string RawStyle => BackgroundString + base.RawStyle;

        protected virtual string BackgroundString
        {
            get
            {
                // A transparent brush adds nothing. The same string is painted behind the header
                // caption.
                if (Background == MediaBrushes.Transparent) return string.Empty;
                return $"background-color: {Background}; ";
            }
        }

        public string InnerStyle => RawInnerStyle.TrimEnd();
        
        /// <summary>
        /// This fixed padding is always added to the inner area, on top of any user Padding.
        /// </summary>
        private static readonly Thickness GroupPadding = new Thickness(5, 10, 5, 5);

        public virtual string RawInnerStyle
        {
            get
            {
                // With no child there is no alignment to apply.
                string AlignmentStyle = Child == null ? string.Empty : SingleGridDisplayAlignment(Child);
                // A collapsed child drops the user Padding, leaving only GroupPadding, so an empty
                // box does not keep the extra space.
                string PaddingStyle = ControlTools.PaddingString((Child?.Visibility == Visibility.Collapsed ? new Thickness() : Padding) + GroupPadding);
                // The inner wrapper never takes pointer events; hit testing belongs to the
                // bordered div through HitTestString.
                string PointerEvents = "pointer-events: none; ";
                return AlignmentStyle + PaddingStyle + PointerEvents;
            }
        }

        public bool IsHidden
        {
            get
            {
                // The box is hidden when it is Hidden itself or when its parent container reports
                // hidden, which walks up every enclosing ILayoutContainer.
                if (Visibility == Visibility.Hidden) return true;
                if (Parent is ILayoutContainer Container && Container.IsHidden) return true;
                return false;
            }
        }

        public FrameworkElement Child { get; private set; }

        public void AddChild(FrameworkElement child)
        {
            // Only one child is held; a later call replaces the earlier one.
            Child = child;
        }

        public void NotifyChildVisibilityChanged(FrameworkElement child, bool force)
        {
            // A re-render is queued when the child is not stretched on some axis, when it is
            // collapsed while Padding is non-default, or when forced. Both of the first two cases
            // can change RawInnerStyle.
            bool AlignmentChanged = child.HorizontalAlignment != HorizontalAlignment.Stretch || !(child.VerticalAlignment == VerticalAlignment.Stretch);
            bool VisibilityChanged = child.Visibility == Visibility.Collapsed && !Padding.IsDefault;
            if (AlignmentChanged || VisibilityChanged || force) _ = InvokeAsync(StateHasChanged);
        }

        public void NotifyChildLoaded(FrameworkElement child)
        {
            IsChildLoaded = true;
            NotifyWhenLoaded();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Descendants receive this box as a cascading GroupBox value.
            __builder.OpenComponent<CascadingValue<GroupBox>>(0);
            __builder.AddAttribute(1, "Value", this);
            __builder.AddAttribute(2, "ChildContent", new RenderFragment((__builder2) => {
                __builder2.AddMarkupContent(3, "\r\n    \r\n");
                // When not visible, nothing is rendered and Self is not captured. This is why
                // NotifyWhenLoaded does not wait for the child in that case.
                if (IsVisible)
                {
                    __builder2.AddContent(4, "    ");
                    __builder2.OpenElement(5, "div");
                    __builder2.AddAttribute(6, "style", "position: relative; display: grid; justify-items: stretch; align-items: stretch; " + FrameworkStyle);
                    __builder2.AddElementReferenceCapture(7, (__value) => { Self = __value; });
                    __builder2.AddMarkupContent(8, "\r\n        ");
                    __builder2.OpenElement(9, "div");
                    // The 12px top padding pushes the border down, leaving room for the header
                    // that overlaps it.
                    __builder2.AddAttribute(10, "style", "display: grid; justify-items: stretch; align-items: stretch; padding-top: 12px;");
                    __builder2.AddMarkupContent(11, "\r\n            ");
                    __builder2.OpenElement(12, "div");
                    __builder2.AddAttribute(13, "style", "display: grid; justify-items: stretch; align-items: stretch; border: 1px solid gray; border-radius: 3px; " + HitTestString);
                    __builder2.AddMarkupContent(14, "\r\n                ");
                    __builder2.OpenElement(15, "div");
                    __builder2.AddAttribute(16, "style", InnerStyle);
                    __builder2.AddMarkupContent(17, "\r\n                    ");
                    __builder2.AddContent(18, ChildContent);
                    __builder2.AddMarkupContent(19, "\r\n                ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(20, "\r\n            ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(21, "\r\n        ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(22, "\r\n        ");
                    __builder2.OpenElement(23, "div");
                    // The header is positioned absolutely over the top-left of the border. Its
                    // background covers the border line only when the brush is not transparent.
                    __builder2.AddAttribute(24, "style", "position: absolute; top: 4px; left: 10px; display: flex;");
                    __builder2.AddMarkupContent(25, "\r\n            ");
                    __builder2.OpenElement(26, "div");
                    __builder2.AddAttribute(27, "style", BackgroundString + " padding-left: 2px; padding-right: 2px;");
                    __builder2.AddMarkupContent(28, "\r\n                ");
                    __builder2.AddContent(29, Header);
                    __builder2.AddMarkupContent(30, "\r\n            ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(31, "\r\n        ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(32, "\r\n    ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(33, "\r\n");
                }
                __builder2.AddMarkupContent(34, "    \r\n");
            }));
            __builder.CloseComponent();
        }
    }
}
