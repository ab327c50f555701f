/*
 * Renders a WPF-style border as a Blazor component made of two nested grid divs. The outer div
 * carries the background, border, corner radius and framework style, and the inner div carries the
 * child's alignment, padding and hit-test style and hosts ChildContent. The component cascades
 * itself to its descendants, so a child can register through AddChild and report its loading and
 * visibility changes back. On first init it resolves a one-way Background binding and applies the
 * source value once. The loaded notification is held back until this element has rendered and its
 * child has loaded, unless there is no child or the border is invisible.
 */
using System;
using System.Threading.Tasks;
using WpfLayout;


using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;


using WpfLayout.Blazor;
using System.Windows;
using System.Windows.Media;



namespace System.Windows.Controls
{
    // Border
    public class Border : FrameworkElement, ILayoutContainer, IFrameworkElementParent
    {
        /// <summary>
        /// Set once the loaded notification has been passed up, so base.NotifyThisElementLoaded
        /// fires at most once per instance.
        /// </summary>
        private bool IsLoaded = false;
        public bool IsRendered = false;
        public bool IsChildLoaded = false;

        /// <summary>
        /// The Background binding is resolved against Parent and DataContext, and its write
        /// callback routes source values through WriteBackground. UpdatePropertyFromSource then
        /// runs through InvokeAsync to apply the initial value. Completion is marked by calling the
        /// base method directly, because this class's own override of SetIsFirstInitCompleted is
        /// empty.
        /// </summary>
        protected override async Task OnFirstInit()
        {
            await base.FirstInit(Parent);

            {   //Background		
                BackgroundBindingResolved = await BindingTree.ParsedBinding(
                Parent,
                DataContext,
                BackgroundBinding,

                value =>
                {
                    WriteBackground(value);

                },
                () => ReadBackground(),
                Binding<Brush>.OneWay,
                "Border.Background"
                );
                await InvokeAsync(() =>
                {
                    BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved);

                });
            }

            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Left empty so that calls through the virtual do not mark init complete; OnFirstInit
        /// marks it itself after the binding is set up.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        #region Notify

        /// <summary>
        /// Render completion and NotifyChildLoaded each set their own flag and then call
        /// NotifyWhenLoaded, so loading completes whichever of the two arrives last.
        /// </summary>
        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;

            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            if (!IsLoaded && IsRendered)
            {
                // Example: a visible border with an unloaded child waits here; when
                // NotifyChildLoaded later sets IsChildLoaded, the same check passes.
                if (Child == null || IsChildLoaded == true || IsVisible == false)
                {
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        #endregion


        #region MimicWPF

        #region Backgound
        [Parameter]
        public string BackgroundBinding { get; set; } = string.Empty;
        public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;

        /// <summary>
        /// Both background setters go through InitBackgroundField, which only writes while
        /// IsFirstInit is true. Later parameter sets are ignored, so runtime changes must come
        /// through WriteBackground.
        /// </summary>
        [Parameter]
        public string BackgroundColor { set => InitBackgroundField(SolidColorBrush.FromString(value)); }

        [Parameter]
        public Brush BackgroundFallbackValue
        {
            set => InitBackgroundField(value);
        }

        // init only
        private void InitBackgroundField(Brush value)
        {
            if (IsFirstInit == true)
            {
                BackgroundField = value;
            }
        }

        [Parameter]
        public Brush BorderBrush { get; set; } = Brushes.Transparent;
        /// <summary>
        /// Unlike the background setters, this assigns BorderBrush at any time.
        /// </summary>
        [Parameter]
        public string BorderBrushColor { set => BorderBrush = SolidColorBrush.FromString(value); }

        Brush BackgroundField = Brushes.Transparent;
        public Brush Background => BackgroundField;
        public Brush ReadBackground()
        {
            return BackgroundField;
        }
        public void WriteBackground(Brush value)
        {
            // A re-render is requested only on a real change, so writing the same brush again
            // triggers nothing.
            if (BackgroundField != value)
            {
                BackgroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }

        }


        #endregion

        [Parameter]
        public Thickness BorderThickness { get; set; }


        [Parameter]
        public CornerRadius CornerRadius { get; set; }


        [Parameter]
        public Thickness Padding { get; set; }

        #endregion

        #region Overrides
        protected override string DisplayType => string.Empty;


        /// <summary>
        /// Concatenated in this order: background, border, corner radius, then the base style.
        /// </summary>
        public override string RawStyle =>
           BackgroundString + BorderThicknessString + CornerRadiusString + base.RawStyle;

        protected virtual string BackgroundString
        {
            get
            {
                // A transparent background emits no CSS at all.
                if (Background == Brushes.Transparent)
                {
                    return string.Empty;
                }
                return $"background-color: {Background}; ";
            }
        }

        protected virtual string BorderThicknessString
        {
            get
            {
                return WpfLayout.Blazor.ControlTools.BorderThicknessString(BorderThickness, BorderBrush);
            }
        }

        protected virtual string CornerRadiusString
        {
            get
            {
                return WpfLayout.Blazor.ControlTools.CornerRadiusString(CornerRadius);
            }
        }

        public string InnerStyle
        {
            get
            {
                // Removes the trailing space left by the "; "-terminated fragments.
                return RawInnerStyle.TrimEnd();
            }
        }
        public virtual string RawInnerStyle
        {
            get
            {
                var alignment = Child == null ? string.Empty : FrameworkElement.SingleGridDisplayAlignment(Child);
                // Padding is dropped while the child is collapsed, so the collapsed child leaves
                // no padded space.
                var padding = Child != null && Child.Visibility == Visibility.Collapsed ? string.Empty : WpfLayout.Blazor.ControlTools.PaddingString(Padding);

                return alignment + padding + HitTestString;
            }
        }

        /// <summary>
        /// True if this border is Hidden or if the enclosing layout container reports itself
        /// hidden, which carries the check up the Parent chain.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                var v = Visibility;

                if (v == Visibility.Hidden)
                {
                    return true;
                }

                if (Parent is ILayoutContainer layout && layout.IsHidden)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region Children
        public FrameworkElement Child { get; private set; }

        /// <summary>
        /// Only one child is kept; a later call overwrites the earlier one.
        /// </summary>
        public void AddChild(FrameworkElement child)
        {
            this.Child = child;
        }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        #endregion

        public void NotifyChildVisibilityChanged(FrameworkElement child, bool force)
        {
            // A re-render is needed only when the inner style could change: the child is not
            // stretched both ways, or it collapsed while padding is set. Example: a
            // Stretch/Stretch child with default padding and force false causes no re-render.
            var children = (child.HorizontalAlignment != HorizontalAlignment.Stretch || child.VerticalAlignment != VerticalAlignment.Stretch);
            var toCollapsed = (child.Visibility == Visibility.Collapsed && this.Padding.IsDefault == false);

            if (children || toCollapsed || force)
            {
                InvokeAsync(StateHasChanged);
            }
        }

        public void NotifyChildLoaded(FrameworkElement child)
        {
            IsChildLoaded = true;
            NotifyWhenLoaded();
        }

        #region Render

        /// <summary>
        /// The CascadingValue is always emitted so descendants receive this Border; when the border
        /// is invisible its content renders nothing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            RenderFragment content = inner =>
            {
                if (IsVisible)
                {
                    inner.OpenElement(3, "div");
                    inner.AddAttribute(4, "class", ElementClassName);
                    inner.AddAttribute(5, "style", "box-sizing: border-box; display: grid; justify-items: stretch; align-items: stretch; " + FrameworkStyle);
                    // Stores the outer div's reference in Self.
                    inner.AddElementReferenceCapture(6, value => Self = value);
                    inner.OpenElement(7, "div");
                    inner.AddAttribute(8, "style", InnerStyle);
                    inner.AddContent(9, ChildContent);
                    inner.CloseElement();
                    inner.CloseElement();
                }
            };

            builder.OpenComponent<CascadingValue<Border>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        }

        #endregion


        /// <summary>
        /// Supplied by the enclosing container's CascadingValue.
        /// </summary>
        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }
    }
}
