/*
 * Base Blazor component that gives an element WPF-like behavior. It holds visibility, enabled
 * state, a context menu and a tooltip, each of which can be bound to a data context. It turns its
 * size, alignment, opacity and hit-test parameters into an inline CSS style string, and it uses JS
 * interop for bounds, focus, pointer capture and page-unload hooks. On the first parameter set it
 * runs the subclass's OnFirstInit; FirstInit, given the parent, resolves the four bindings, pushes
 * source values in and marks initialization complete. The first render after that sends a one-time
 * loaded notification to the parent. Bound values arrive through the Write methods, which request
 * a re-render only when the value really changes.
 */
#nullable disable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows
{
    public abstract class FrameworkElement : DependencyObject, IDisposable
    {
        /// <summary>
        /// True until the first OnParametersSetAsync. The Init setters store values only while it
        /// is true, so parameter values passed on later renders do not overwrite state that
        /// bindings or writers now own.
        /// </summary>
        protected bool IsFirstInit = true;
        public Binding<Visibility> VisibilityBindingResolved { get; set; } = Binding<Visibility>.None;
        /// <summary>
        /// Starts Collapsed so the element stays hidden until FirstInit decides. If neither a
        /// binding nor VisibilityInit/VisibilityFallbackValue was given, FirstInit switches it to
        /// Visible.
        /// </summary>
        private Visibility VisibilityField = Visibility.Collapsed;
        public Binding<bool> IsEnabledBindingResolved { get; set; } = Binding<bool>.None;
        private bool IsEnabledField = true;
        public Binding<ContextMenu> ContextMenuBindingResolved { get; set; } = Binding<ContextMenu>.None;
        private ContextMenu ContextMenuField;
        /// <summary>
        /// When set, ShowMenuAsync hands the menu to it, and HideMenu or a lost-focus event clears
        /// it. OnAfterRender checks its IsDisplayingMenu to decide when to subscribe to the
        /// lost-focus event.
        /// </summary>
        public ContextMenuPresenter MenuPresenter;
        /// <summary>
        /// Keeps the lost-focus handler from being added more than once per displayed menu;
        /// HideMenu clears it so the next display subscribes again.
        /// </summary>
        private bool IsMenuEventSet = false;
        private static bool IsBeforeUnloadHandlerInstalled = false;
        public Binding<string> ToolTipBindingResolved { get; set; } = Binding<string>.None;
        private string ToolTipField = string.Empty;

        [Parameter] public string VisibilityBinding { get; set; } = string.Empty;
        /// <summary>
        /// VisibilityInit and VisibilityFallbackValue share one setter, so whichever is assigned
        /// last in the first parameter pass wins. Either one marks visibility as explicitly
        /// initialized.
        /// </summary>
        [Parameter] public Visibility VisibilityInit { set { InitVisibilityField(value); } }
        [Parameter] public Visibility VisibilityFallbackValue { set { InitVisibilityField(value); } }
        [Parameter] public Dimension Dimension { get; set; } = Dimension.Default;
        [Parameter] public virtual Alignment Alignment { get; set; } = Alignment.DefaultStretch;
        /// <summary>
        /// NaN means unset: no opacity or background rule is emitted, and IsDefaultStyle can still
        /// be true.
        /// </summary>
        [Parameter] public double Opacity { get; set; } = double.NaN;
        [Parameter] public Thickness Margin { get; set; }
        [Parameter] public string IsEnabledBinding { get; set; } = string.Empty;
        [Parameter] public bool IsEnabledInit { set { InitIsEnabledField(value); } }
        [Parameter] public bool IsEnabledFallbackValue { set { InitIsEnabledField(value); } }
        [Parameter] public string ToolTipText { get; set; } = string.Empty;
        [Parameter] public string ToolTipKey { get; set; } = string.Empty;
        [Parameter] public string ToolTipBinding { get; set; } = string.Empty;
        [Parameter] public string ToolTipFallbackValue { set { InitToolTipField(value); } }
        [Parameter] public int Id { get; set; } = 0;
        /// <summary>
        /// Only when true does each render read the browser bounds and possibly raise SizeChanged,
        /// which costs one JS round trip per render.
        /// </summary>
        [Parameter] public bool EnableEvents { get; set; } = false;
        [Parameter] public bool IsHitTestVisible { get; set; } = true;
        [Parameter] public string ContextMenuBinding { get; set; } = string.Empty;
        [Parameter] public string ElementName { get; set; } = string.Empty;

        protected abstract Task OnFirstInit();

        [Inject] private IJSRuntime JSRuntime { get; set; }

        protected abstract string DisplayType { get; }
        /// <summary>
        /// Filled by SetHorizontalAlignmentString or SetVerticalAlignmentString. Each call replaces
        /// the whole string, so only the axis set last appears in RawStyle.
        /// </summary>
        protected virtual string AlignmentString { get; private set; } = string.Empty;
        /// <summary>
        /// Stays NaN until EnableEvents is on and a render returns real bounds.
        /// </summary>
        public double ActualWidth { get; private set; } = double.NaN;
        public double ActualHeight { get; private set; } = double.NaN;

        /// <summary>
        /// Flips IsFirstInit before awaiting OnFirstInit, so a second parameter set arriving during
        /// that await does not start initialization again.
        /// </summary>
        protected override async Task OnParametersSetAsync() {
            if (IsFirstInit) {
                IsFirstInit = false;
                await OnFirstInit();
            }

            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// The order matters. The element registers with the parent and takes its data context,
        /// then resolves the bindings, then pushes source values, and only then notifies the parent
        /// and marks itself complete.
        /// </summary>
        protected virtual async Task FirstInit(IFrameworkElementParent parent)
        {
            parent?.AddChild(this);
            // The element counts as docked only when its parent is a DockPanelContainer inside a
            // DockPanel, with a Dock other than "None".
            this.IsParentDock = parent is DockPanelContainer dockPanelContainer && dockPanelContainer.Parent != null && dockPanelContainer.Dock != "None";

            // The data context is fetched before any binding is parsed because every ParsedBinding
            // call receives it.
            DataContext = BindingTree.GetDataContext(parent);
            // Each binding is paired with this element's Read and Write methods, so values coming
            // from the source land in the backing fields through the change-checking writers.
            VisibilityBindingResolved = await BindingTree.ParsedBinding<Visibility>(
                parent, DataContext, VisibilityBinding,
                WriteVisibility, ReadVisibility,
                Binding<Visibility>.OneWay, "FrameworkElement.Visibility");
            IsEnabledBindingResolved = await BindingTree.ParsedBinding<bool>(
                parent, DataContext, IsEnabledBinding,
                WriteIsEnabled, ReadIsEnabled,
                Binding<bool>.OneWay, "FrameworkElement.IsEnabled");
            ContextMenuBindingResolved = await BindingTree.ParsedBinding<ContextMenu>(
                parent, DataContext, ContextMenuBinding,
                WriteContextMenu, ReadContextMenu,
                Binding<ContextMenu>.OneWay, "FrameworkElement.ContextMenu");
            ToolTipBindingResolved = await BindingTree.ParsedBinding<string>(
                parent, DataContext, ToolTipBinding,
                WriteToolTip, ReadToolTip,
                Binding<string>.OneWay, "FrameworkElement.ToolTip");

            // Visibility alone has a special case when unbound. With VisibilityInit=Hidden and no
            // binding it stays Hidden; with neither set, the initial Collapsed becomes Visible.
            if (!VisibilityBindingResolved.IsEmpty) {
                await InvokeAsync(() => {
                    BindingTree.UpdatePropertyFromSource<Visibility>(VisibilityBindingResolved);
                });
            } else if (!IsVisibilityInitialized) {
                VisibilityField = Visibility.Visible;
            }

            // The other three bindings are pushed unconditionally. Each push runs through
            // InvokeAsync on the component's dispatcher.
            await InvokeAsync(() => {
                BindingTree.UpdatePropertyFromSource<bool>(IsEnabledBindingResolved);
            });
            await InvokeAsync(() => {
                BindingTree.UpdatePropertyFromSource<ContextMenu>(ContextMenuBindingResolved);
            });
            await InvokeAsync(() => {
                BindingTree.UpdatePropertyFromSource<string>(ToolTipBindingResolved);
            });

            // The parent is told about visibility with false here, after values have settled;
            // later changes from WriteVisibility pass true.
            parent?.NotifyChildVisibilityChanged(this, false);
            // This is the last step, so OnAfterRender cannot send the loaded notification before
            // the bindings have been resolved and pushed.
            SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Once Self is null, GetBounds returns Invalid, and Focus, StartPointerCapture,
        /// ScrollIntoView and SetIndeterminate do nothing.
        /// </summary>
        public void ResetSelf()
        {
            Self = null;
        }

        protected virtual void SetIsFirstInitCompleted() {
            IsFirstInitCompleted = true;
        }

        /// <summary>
        /// The loaded notification goes out exactly once, on the first render after FirstInit has
        /// finished; IsLoadNotificationSent blocks repeats.
        /// </summary>
        protected override void OnAfterRender(bool firstRender) {
            base.OnAfterRender(firstRender);

            if (IsFirstInitCompleted && !IsLoadNotificationSent) {
                IsLoadNotificationSent = true;
                NotifyThisElementLoaded();
            }

            // The element subscribes to ContextMenuFocus.LostFocus only once a presenter is
            // actually showing a menu, and only once per display.
            if (!IsMenuEventSet && MenuPresenter != null && MenuPresenter.IsDisplayingMenu) {
                IsMenuEventSet = true;
                ContextMenuFocus.LostFocus += OnContextMenuLostFocus;
            }
        }

        /// <summary>
        /// With EnableEvents on, renders that return non-NaN bounds update ActualWidth and
        /// ActualHeight and raise SizeChanged if either one moved.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender) {
            if (EnableEvents) {
                RectBound bounds = await GetBounds();
                double actualWidth = bounds.width, actualHeight = bounds.height;

                if (!double.IsNaN(actualWidth) && !double.IsNaN(actualHeight)) {
                    bool isSizeChanged = false;

                    // A width counts as changed when it goes from NaN to a number, or when both
                    // are numbers and differ. For example, NaN then 120 raises SizeChanged; 120
                    // then 120 does not.
                    if (double.IsNaN(ActualWidth) != double.IsNaN(actualWidth) || (!double.IsNaN(ActualWidth) && ActualWidth != actualWidth)) {
                        ActualWidth = actualWidth;
                        isSizeChanged = true;
                    }

                    if (double.IsNaN(ActualHeight) != double.IsNaN(actualHeight) || (!double.IsNaN(ActualHeight) && ActualHeight != actualHeight)) {
                        ActualHeight = actualHeight;
                        isSizeChanged = true;
                    }

                    if (isSizeChanged) {
                        NotifySizeChanged();
                    }
                }
            }

            // The flag is static, so across all elements only the first one that renders with an
            // element reference fetches the user agent and app version. It is set before the
            // awaits so elements rendering meanwhile skip the fetch.
            if (!IsSystemToolsInitialized) {
                if (this.Self != null) {
                    IsSystemToolsInitialized = true;
                    string UserAgent = await GetUserAgent();
                    string AppVersion = await GetAppVersion();
                    SystemTools.Initialize(UserAgent, AppVersion);
                }
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Tells the parent this child is loaded, then sets IsLoadCompleted; subclasses can
        /// override either step.
        /// </summary>
        protected virtual void NotifyThisElementLoaded() {
            Parent?.NotifyChildLoaded(this);
            SetLoadCompleted();
        }

        protected virtual void SetLoadCompleted() {
            IsLoadCompleted = true;
        }

        private bool IsFirstInitCompleted;
        private bool IsLoadNotificationSent;
        protected bool IsLoadCompleted { get; private set; }

        public object DataContext { get; private set; }
        public ElementReference? Self { get; protected set; }

        /// <summary>
        /// The initialized flag is set on every assignment, but the value is stored only before the
        /// first init.
        /// </summary>
        private void InitVisibilityField(Visibility value) {
            IsVisibilityInitialized = true;
            if (IsFirstInit) {
                VisibilityField = value;
            }
        }

        public Visibility Visibility => VisibilityField;
        public Visibility ReadVisibility() => VisibilityField;
        /// <summary>
        /// When the value changes, it requests a re-render and tells the parent with true, meaning
        /// the change happened after initialization.
        /// </summary>
        public void WriteVisibility(Visibility value) {
            if (VisibilityField != value) {
                VisibilityField = value;

                TaskDispatcher.StateHasChangedAsync(this);
                Parent?.NotifyChildVisibilityChanged(this, true);
            }
        }
        private bool IsVisibilityInitialized = false;

        /// <summary>
        /// IsEnabled needs no initialized flag because its default of true is kept when nothing is
        /// set.
        /// </summary>
        private void InitIsEnabledField(bool value) {
            if (IsFirstInit) {
                IsEnabledField = value;
            }
        }

        public bool IsEnabled => IsEnabledField;
        public bool ReadIsEnabled() => IsEnabledField;
        public virtual void WriteIsEnabled(bool value) {
            if (IsEnabledField != value) {
                IsEnabledField = value;

                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void InitContextMenuField(ContextMenu value) {
            if (IsFirstInit) {
                ContextMenuField = value;
            }
        }

        public ContextMenu ContextMenu => ContextMenuField;
        public ContextMenu ReadContextMenu() => ContextMenuField;
        /// <summary>
        /// The old menu is detached before the new one is attached; a null on either side is
        /// skipped. Setting the same menu again does nothing.
        /// </summary>
        public void WriteContextMenu(ContextMenu value) {
            if (ContextMenuField != value) {
                ContextMenuField?.Detach(this);

                ContextMenuField = value;

                ContextMenuField?.Attach(this);

                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        /// <summary>
        /// Fire-and-forget: the returned task is not awaited, and ShowMenuAsync runs on the
        /// renderer's dispatcher.
        /// </summary>
        public void ShowMenu(ContextMenu contextMenu) {
            InvokeAsync(() => {
                return ShowMenuAsync(contextMenu);
            });
        }

        /// <summary>
        /// Places the menu from the element's bounds; note that SetTopLeftCoordinates takes top
        /// first. With bounds x=100, y=50, height=30: MousePoint with a click offset of (10,20)
        /// gives top 70 and left 110, while Bottom and any unlisted mode give top 80 and left 100.
        /// RelativePoint uses (0,0).
        /// </summary>
        public async Task ShowMenuAsync(ContextMenu contextMenu) {
            PlacementMode aPlacement = contextMenu.Placement;

            switch (aPlacement) {
                case PlacementMode.MousePoint:
                case PlacementMode.Bottom:
                default: {
                    var rect = await GetBounds();

                    // we can get invalid values (0) when in a blazor popup, and the parent Blazor
                    // control has not been displayed yet

                    if (rect == RectBound.Invalid) {
                        // invalid params; no point triggering blazor async stuff
                        contextMenu.IsOpen = false;
                        return;
                    }

                    // LastX and LastY are the offsets recorded by OnClick, relative to the
                    // element.
                    if (aPlacement == PlacementMode.MousePoint) {
                        int left = (int) rect.x, top = (int) rect.y;
                        contextMenu.SetTopLeftCoordinates(top + LastY, left + LastX);
                    } else {
                        int left = (int) rect.x, top = (int) rect.y, height = (int) rect.height;
                        contextMenu.SetTopLeftCoordinates(top + height, left);
                    }
                    break;
                }
                case PlacementMode.RelativePoint: {
                    contextMenu.SetTopLeftCoordinates(0, 0);
                    break;
                }
            }

            if (MenuPresenter != null) {
                MenuPresenter.SetCurrentMenu(contextMenu);
            }

            // Called directly rather than through InvokeAsync; when reached via ShowMenu it is
            // already running on the renderer's context.
            StateHasChanged();
        }

        /// <summary>
        /// Clears the subscription guard so the next displayed menu subscribes to lost focus again.
        /// </summary>
        public void HideMenu() {
            IsMenuEventSet = false;

            if (MenuPresenter != null) {
                MenuPresenter.ClearCurrentMenu();
            }

            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Unsubscribes first, making the handler one-shot for each displayed menu.
        /// </summary>
        private void OnContextMenuLostFocus() {
            ContextMenuFocus.LostFocus -= OnContextMenuLostFocus;

            // The focus timer calls from its own thread, so the menu is cleared on the renderer's
            // context.
            if (MenuPresenter != null) {
                InvokeAsync(MenuPresenter.ClearCurrentMenu);
            }
        }

        private void InitToolTipField(string value) {
            if (IsFirstInit) {
                ToolTipField = value;
            }
        }

        public string ToolTip => ToolTipField;
        public string ReadToolTip() => ToolTipField;
        public void WriteToolTip(string value) {
            if (ToolTipField != value) {
                ToolTipField = value;

                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        /// <summary>
        /// True only when the margin is default and opacity is unset; subclasses may widen the
        /// check.
        /// </summary>
        public virtual bool IsDefaultStyle => Margin.IsDefault && double.IsNaN(Opacity);
        /// <summary>
        /// With ElementName "Save" this gives "element-Save" when enabled and
        /// "element-Save-Disabled" when disabled; an empty name gives an empty class.
        /// </summary>
        public virtual string ElementClassName => ElementName.Length > 0 ? (IsEnabled ? "element-" + ElementName : "element-" + ElementName + "-Disabled") : string.Empty;
        /// <summary>
        /// Each style fragment ends in "; ", so the trim removes only the final trailing space.
        /// </summary>
        public string FrameworkStyle => RawStyle.TrimEnd();

        /// <summary>
        /// The fragments are concatenated in a fixed order: visibility, width, height, alignment,
        /// opacity, hit-testing. Any of them may be empty.
        /// </summary>
        public virtual string RawStyle => $"{VisibilityString}{WidthString}{HeightString}{AlignmentString}{OpacityString}{HitTestString}";

        protected virtual bool IsVisible => Visibility != Visibility.Collapsed;
        protected virtual string VisibilityString {
            get {
                Visibility visibility = Visibility;
                bool isForcingHidden = false;

                // A Width or Height of exactly 0 forces hidden; NaN (unset) compares unequal to 0
                // and does not. A parent layout container that is hidden also forces it.
                if (Width == 0 || Height == 0) {
                    isForcingHidden = true;
                } else if (Parent is ILayoutContainer parentContainer && parentContainer.IsHidden) {
                    isForcingHidden = true;
                }

                // Forcing overrides even Collapsed, so a collapsed element with Width 0 gets
                // "visibility: hidden" rather than "display: none". Collapsed maps to "visibility:
                // collapse" only for the table display type, and Visible emits the display type or
                // nothing.
                switch (isForcingHidden ? Visibility.Hidden : visibility) {
                    case Visibility.Hidden:
                        return "visibility: hidden; ";
                    case Visibility.Collapsed:
                        if (DisplayType == "table") {
                            return "visibility: collapse; ";
                        }

                        return "display: none; ";
                    case Visibility.Visible:
                    default:
                        if (DisplayType.Length > 0) {
                            return "display: " + DisplayType + "; ";
                        }

                        return "";
                }
            }
        }
        /// <summary>
        /// Numbers use the invariant culture, so 12.5 always becomes "12.5px". For example,
        /// MinWidth 50 with unset Width, Stretch alignment and no dock parent gives "min-width:
        /// 50px; width: 100%; ".
        /// </summary>
        protected virtual string WidthString {
            get {
                string str = string.Empty;

                // min
                if (!double.IsNaN(MinWidth)) {
                    str += "min-width: " + MinWidth.ToString(CultureInfo.InvariantCulture) + "px; ";
                }

                // max
                if (!double.IsNaN(MaxWidth)) {
                    str += "max-width: " + MaxWidth.ToString(CultureInfo.InvariantCulture) + "px; ";
                }

                // width
                if (!double.IsNaN(Width)) {
                    str += "width: " + Width.ToString(CultureInfo.InvariantCulture) + "px; ";
                } else {
                    // horizontal alignment
                    HorizontalAlignment aHorizontalAlignment = HorizontalAlignment == HorizontalAlignment.Default ? DefaultHorizontalAlignment : HorizontalAlignment;

                    // Elements docked in a DockPanel get no width rule from alignment; only an
                    // explicit Width sizes them here.
                    if (aHorizontalAlignment == HorizontalAlignment.Stretch && IsParentDock == false) {
                        str += "width: 100%; ";
                    }
                }

                return str;
            }
        }
        /// <summary>
        /// Mirrors WidthString on the vertical axis, using the min, max and height values and
        /// vertical alignment.
        /// </summary>
        protected virtual string HeightString {
            get {
                string str = string.Empty;

                // min
                if (!double.IsNaN(MinHeight)) {
                    str += "min-height: " + MinHeight.ToString(CultureInfo.InvariantCulture) + "px; ";
                }

                // max
                if (!double.IsNaN(MaxHeight)) {
                    str += "max-height: " + MaxHeight.ToString(CultureInfo.InvariantCulture) + "px; ";
                }

                // height
                if (!double.IsNaN(Height)) {
                    str += "height: " + Height.ToString(CultureInfo.InvariantCulture) + "px; ";
                } else {
                    // vertical alignment
                    VerticalAlignment aVerticalAlignment = VerticalAlignment == VerticalAlignment.Default ? DefaultVerticalAlignment : VerticalAlignment;

                    if (aVerticalAlignment == VerticalAlignment.Stretch && IsParentDock == false) {
                        str += "height: 100%; ";
                    }
                }

                return str;
            }
        }
        /// <summary>
        /// Set by FirstInit from the parent's type and Dock value; WidthString and HeightString
        /// read it.
        /// </summary>
        protected virtual bool IsParentDock { get; set; } = false;


        protected virtual HorizontalAlignment DefaultHorizontalAlignment => HorizontalAlignment.Stretch;
        protected virtual VerticalAlignment DefaultVerticalAlignment => VerticalAlignment.Stretch;

        /// <summary>
        /// Default is first replaced by the subclass's default. Left maps to start, Center to
        /// center, Right to end, and anything else to stretch.
        /// </summary>
        public virtual void SetHorizontalAlignmentString(HorizontalAlignment horizontalAlignment) {
            if (horizontalAlignment == HorizontalAlignment.Default) {
                horizontalAlignment = DefaultHorizontalAlignment;
            }

            string place;
            if (horizontalAlignment == HorizontalAlignment.Left) {
                place = "start";
            } else if (horizontalAlignment == HorizontalAlignment.Center) {
                place = "center";
            } else if (horizontalAlignment == HorizontalAlignment.Right) {
                place = "end";
            } else {
                place = "stretch";
            }

            AlignmentString = $"align-self: {place}; ";
        }

        /// <summary>
        /// Default is first replaced by the subclass's default. Top maps to start, Center to
        /// center, Bottom to end, and anything else to stretch.
        /// </summary>
        public virtual void SetVerticalAlignmentString(VerticalAlignment verticalAlignment) {
            if (verticalAlignment == VerticalAlignment.Default) {
                verticalAlignment = DefaultVerticalAlignment;
            }

            string place;
            if (verticalAlignment == VerticalAlignment.Top) {
                place = "start";
            } else if (verticalAlignment == VerticalAlignment.Center) {
                place = "center";
            } else if (verticalAlignment == VerticalAlignment.Bottom) {
                place = "end";
            } else {
                place = "stretch";
            }

            AlignmentString = $"align-self: {place}; ";
        }

        /// <summary>
        /// When opacity is set, this also writes a transparent background color ahead of the
        /// opacity value.
        /// </summary>
        protected virtual string OpacityString {
            get {
                if (!double.IsNaN(Opacity)) {
                    string backgroundColorNoAlpha = $"background-color: {Brushes.Transparent}; ";

                    return $"{backgroundColorNoAlpha}opacity: {ControlTools.OpacityString(Opacity)}; ";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Same opacity rule without the background color, for subclasses that must keep their own
        /// background.
        /// </summary>
        protected virtual string OpacityStringWithoutBackground {
            get {
                if (!double.IsNaN(Opacity)) {
                    return $"opacity: {ControlTools.OpacityString(Opacity)}; ";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// An element that is not hit-test visible gets "pointer-events: none", so the browser
        /// passes pointer events through it.
        /// </summary>
        protected virtual string HitTestString {
            get {
                if (this.IsHitTestVisible == false) {
                    return "pointer-events: none; ";
                }

                return string.Empty;
            }
        }

        public virtual bool IsDisabled => !IsEnabled;

        public double Width => Dimension.Width;
        public double Height => Dimension.Height;
        public double MinWidth => Dimension.MinWidth;
        public double MinHeight => Dimension.MinHeight;
        public double MaxWidth => Dimension.MaxWidth;
        public double MaxHeight => Dimension.MaxHeight;
        public HorizontalAlignment HorizontalAlignment => Alignment.Horizontal;
        public VerticalAlignment VerticalAlignment => Alignment.Vertical;
        /// <summary>
        /// A margin counts as visible when the element is not Collapsed and the margin is not
        /// default; Hidden still counts.
        /// </summary>
        public bool IsMarginVisible => Visibility != Visibility.Collapsed && !Margin.IsDefault;

        public IResource FindResource(string resourceName) => ResourceTree.FindResource(this, resourceName);

        /// <summary>
        /// The element reference is copied into a local before the deferred call, so a later
        /// ResetSelf does not change which element gets focus. The FocusAsync task is discarded.
        /// </summary>
        public void Focus() {
            if (Self.HasValue) {
                ElementReference self = Self.Value;
                InvokeAsync(() => { _ = self.FocusAsync(); });
            }
        }

        /// <summary>
        /// Builds a grid style that aligns a single child. Stretch, or any unlisted value, stays
        /// stretch only when no size, minimum or maximum is set on that axis; otherwise it centers.
        /// For example, Horizontal Stretch with Width 200 gives "justify-items: center".
        /// </summary>
        public static string SingleGridDisplayAlignment(FrameworkElement child) {
            Alignment childAlign = child.Alignment;
            string singleGridDisplayAlignmentHorizontal, singleGridDisplayAlignmentVertical;

            switch (childAlign.Horizontal) {
                case HorizontalAlignment.Left:
                    singleGridDisplayAlignmentHorizontal = "start";
                    break;
                case HorizontalAlignment.Center:
                    singleGridDisplayAlignmentHorizontal = "center";
                    break;
                case HorizontalAlignment.Right:
                    singleGridDisplayAlignmentHorizontal = "end";
                    break;
                case HorizontalAlignment.Stretch:
                default:
                    singleGridDisplayAlignmentHorizontal = (double.IsNaN(child.Width) && double.IsNaN(child.MinWidth) && double.IsNaN(child.MaxWidth)) ? "stretch" : "center";
                    break;
            }

            switch (childAlign.Vertical) {
                case VerticalAlignment.Top:
                    singleGridDisplayAlignmentVertical = "start";
                    break;
                case VerticalAlignment.Center:
                    singleGridDisplayAlignmentVertical = "center";
                    break;
                case VerticalAlignment.Bottom:
                    singleGridDisplayAlignmentVertical = "end";
                    break;
                case VerticalAlignment.Stretch:
                default:
                    singleGridDisplayAlignmentVertical = (double.IsNaN(child.Height) && double.IsNaN(child.MinHeight) && double.IsNaN(child.MaxHeight)) ? "stretch" : "center";
                    break;
            }

            return $"display: grid; justify-items: {singleGridDisplayAlignmentHorizontal}; align-items: {singleGridDisplayAlignmentVertical}; ";
        }

        /// <summary>
        /// Updated by the mouse handlers below so subclasses can style hover and pressed states.
        /// </summary>
        protected bool IsHover { get; private set; } = false;
        protected bool IsPressed { get; private set; } = false;
        protected int LastX { get; private set; } = 0;
        protected int LastY { get; private set; } = 0;

        public virtual void OnMouseMove()
        {
            IsHover = true;
        }

        public virtual void OnMouseOut()
        {
            IsHover = false;
        }

        public virtual void OnMouseDown()
        {
            IsHover = true;
            IsPressed = true;
        }

        public virtual void OnMouseUp()
        {
            IsHover = true;
            IsPressed = false;
        }

        /// <summary>
        /// Acts only when a context menu is present. It records the click offset for MousePoint
        /// placement, then attaches the menu and opens it.
        /// </summary>
        public virtual void OnClick(MouseEventArgs args)
        {
            if (this.ContextMenu != null)
            {
                LastX = (int)args.OffsetX;
                LastY = (int)args.OffsetY;

                this.ContextMenu.Attach(this);
                this.ContextMenu.IsOpen = true;
            }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Renders nothing by itself; subclasses supply the markup.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }


        public delegate void SizeChangedHandler(object sender, EventArgs args);

        public event SizeChangedHandler SizeChanged;

        /// <summary>
        /// Raised from OnAfterRenderAsync when the measured size changes.
        /// </summary>
        protected void NotifySizeChanged()
        {
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns Invalid when there is no element reference or when the JS getBounds call yields
        /// null; otherwise returns the browser's rectangle.
        /// </summary>
        public async Task<RectBound> GetBounds()
        {
            if (Self == null)
            {
                return RectBound.Invalid;
            }
            var ret = await JSRuntime.InvokeAsync<RectBound>("getBounds", Self);
            return ret ?? RectBound.Invalid;
        }

        /**
         * Synthetically forwards a mouse click; this is useful to control
         * the ContextMenu popup from the parent element
         */
        public async Task ForwardClickEvent(string elementId)
        {
            await JSRuntime.InvokeAsync<object>("forwardClickEvent", elementId);
        }

        /**
         * Captures a pointer; typically called from onpointerdown
         */
        public async Task<bool> StartPointerCapture(long pointerId)
        {
            // The true result only means the startCapture call was made; it does not report
            // whether the browser captured the pointer.
            if (!Self.HasValue)
            {
                return false;
            }
            await JSRuntime.InvokeAsync<object>("startCapture", Self, pointerId);
            return true;
        }

        /// <summary>
        /// Scrolls the index-th element matching the selector inside this element into view.
        /// </summary>
        protected async Task ScrollIntoView(string selector, int index)
        {
            if (Self.HasValue) {
                await JSRuntime.InvokeVoidAsync("scrollIntoView", Self, selector, index);
            }
        }

        public async Task SetIndeterminate(bool value)
        {
            // Does nothing when there is no element reference.
            if (!Self.HasValue) {
                return;
            }
            await JSRuntime.InvokeAsync<object>("setIndeterminate", Self, value);
        }

        public async Task<string> GetUserAgent() {
            return await JSRuntime.InvokeAsync<string>("getUserAgent");
        }

        public async Task<string> GetAppVersion() {
            return await JSRuntime.InvokeAsync<string>("getAppVersion");
        }

        public async Task OpenLink(string url) {
            // Passes "_self" as the target, so the link opens in the current browsing context.
            await JSRuntime.InvokeAsync<string>("openLink", url, "_self");
        }

        private static bool IsSystemToolsInitialized = false;

        /// <summary>
        /// The handler is static, so the last element to install one replaces the handler for all
        /// elements. The installed flag is cleared here and set again by the JS callback below.
        /// </summary>
        public async Task InstallBeforeUnloadListener(Func<Task> action) {
            BeforeUnloadHandler = action;

            IsBeforeUnloadHandlerInstalled = false;
            await JSRuntime.InvokeAsync<object>("installBeforeUnloadListener");
        }

        /// <summary>
        /// Called from JS with the result of installing the listener.
        /// </summary>
        [JSInvokable]
        public static async Task OnBeforeUnloadListenerInstalled(bool success) {
            IsBeforeUnloadHandlerInstalled = success;
            await Task.CompletedTask;
        }

        private static Func<Task> BeforeUnloadHandler = () => Task.CompletedTask;

        /// <summary>
        /// Called from JS when the page is about to unload. It runs the most recently installed
        /// handler, and the default handler completes at once.
        /// </summary>
        [JSInvokable]
        public static async Task OnBeforeUnloadTriggered() {
            // this prevents a recursive invocation
            DialogBox.Init(default(IJSRuntime));
            await BeforeUnloadHandler();
        }

        /// <summary>
        /// Gives DialogBox this element's JS runtime, the same object OnBeforeUnloadTriggered
        /// replaces with a default one.
        /// </summary>
        public void InitMessageBoxWithHandle() {
            DialogBox.Init(JSRuntime);
        }

        /// <summary>
        /// Lets subclasses request a re-render after a bound value changes, without going through a
        /// Write method.
        /// </summary>
        protected void NotifyBindingValueChanged()
        {
            TaskDispatcher.StateHasChangedAsync(this);
        }

        /// <summary>
        /// Runs StateHasChanged on the renderer's dispatcher and awaits it, so callers can wait
        /// until a render has been queued.
        /// </summary>
        public async Task NotifyWaitingForRender()
        {
            await InvokeAsync(StateHasChanged);
        }
    }
}
