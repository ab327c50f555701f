/*
 * A collapsible panel: a header row with a toggle button and header text, and below it the child
 * content, rendered only while expanded. IsExpanded, Header and Background each keep a private
 * field that parameters may set only during first init; after that, bindings resolved in
 * OnFirstInit keep the fields updated. IsExpanded is two-way, so clicks flip the field and push it
 * to the source, while source changes come in through WriteIsExpanded. The expander cascades
 * itself to its content, registers one child through AddChild and NotifyChildLoaded, and fires its
 * loaded notice once after rendering, when the child has loaded or no child is shown. Style
 * strings for the outer box, the header and the inner box are rebuilt from properties on each
 * render.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Windows;
using System.Windows.Media;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    public class Expander : FrameworkElement, ILayoutContainer, IFrameworkElementParent
    {
        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }

        /// <summary>
        /// Both names feed the same first-init-only field; later parameter updates are ignored, and
        /// if both are given the later setter wins.
        /// </summary>
        [Parameter] public bool IsExpandedInit { set => InitIsExpandedField(value); }
        [Parameter] public bool IsExpandedFallbackValue { set => InitIsExpandedField(value); }
        [Parameter] public string HeaderInit { set => InitHeaderField(value); }
        [Parameter] public string HeaderFallbackValue { set => InitHeaderField(value); }
        /// <summary>
        /// The color string is parsed into a brush and then follows the same first-init-only rule
        /// as BackgroundFallbackValue.
        /// </summary>
        [Parameter] public string BackgroundColor { set => InitBackgroundField(SolidColorBrush.FromString(value)); }
        [Parameter] public Brush BackgroundFallbackValue { set => InitBackgroundField(value); }

        [Parameter] public string IsExpandedBinding { get; set; } = string.Empty;
        [Parameter] public string HeaderBinding { get; set; } = string.Empty;
        [Parameter] public string BackgroundBinding { get; set; } = string.Empty;
        [Parameter] public string ButtonAlignment { get; set; } = string.Empty;
        [Parameter] public string FontFamily { get; set; } = string.Empty;
        [Parameter] public string FontStyle { get; set; } = string.Empty;
        [Parameter] public string FontWeight { get; set; } = string.Empty;
        [Parameter] public int FontSize { get; set; }
        [Parameter] public Thickness Padding { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        public Binding<bool> IsExpandedBindingResolved { get; set; } = Binding<bool>.None;
        public Binding<string> HeaderBindingResolved { get; set; } = Binding<string>.None;
        string HeaderField = string.Empty;
        public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;
        Brush BackgroundField = Brushes.Transparent;

        /// <summary>
        /// Set by the first render notice; one of the two conditions NotifyWhenLoaded checks.
        /// </summary>
        public bool IsRendered = false;
        bool IsLoaded;

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);
            // IsExpanded is bound two-way so the toggle can write back to the source; header and
            // background only follow their sources.
            IsExpandedBindingResolved = await BindingTree.ParsedBinding<bool>(Parent, DataContext, IsExpandedBinding, WriteIsExpanded, ReadIsExpanded, Binding<bool>.TwoWay, "Expander.IsExpanded");
            HeaderBindingResolved = await BindingTree.ParsedBinding<string>(Parent, DataContext, HeaderBinding, WriteHeader, ReadHeader, Binding<string>.OneWay, "Expander.Header");
            BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<Brush>.OneWay, "Expander.Background");

            // Source values are pulled in on the renderer's dispatcher before completion is
            // reported, so the first real render shows bound state.
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(IsExpandedBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(HeaderBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

            // The override below is empty, so completion is signalled only here, after all three
            // bindings are applied.
            base.SetIsFirstInitCompleted();
        }

        protected override void SetIsFirstInitCompleted()
        {
        }

        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;
            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            if (!IsLoaded && IsRendered)
            {
                // A collapsed or invisible expander renders no child, so no child notice would
                // ever arrive. Example: IsExpanded false at first render means loaded immediately,
                // with no child.
                if (IsChildLoaded || !IsVisible || !IsExpanded)
                {
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        // IsExpanded {get{} set {}}
        // ┌ IsExpandedField
        // └ init: IsExpandedField if IsFirstInit

        // IsExpanded {get{} set {}}
        bool IsExpandedField = false;

        void InitIsExpandedField(bool value)
        {
            if (IsFirstInit)
                IsExpandedField = value;
        }
        public bool IsExpanded
        {
            get => IsExpandedField;
            // This is the user-facing path: after changing the field it writes back to the source
            // through the two-way binding. It does not request a render; OnMouseUp does that.
            set
            {
                if (IsExpandedField != value)
                {
                    IsExpandedField = value;
                    BindingTree.UpdateSourceFromProperty(IsExpandedBindingResolved);
                }
            }
        }

        public bool ReadIsExpanded() => IsExpandedField;

        /// <summary>
        /// This is the binding-driven path: it changes the field and re-renders but does not write
        /// back, so a source update is not echoed to the source.
        /// </summary>
        public void WriteIsExpanded(bool value)
        {
            if (IsExpandedField != value)
            {
                IsExpandedField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // Header {get{} set {}}
        // ┌ HeaderField
        // └ init: InitHeaderField(value)
        //   - sets HeaderField if IsFirstInit

        // Header {get{} set}
        void InitHeaderField(string value)
        {
            if (IsFirstInit)
                HeaderField = value;
        }

        public string Header { get => HeaderField; }

        public string ReadHeader() => HeaderField;

        public void WriteHeader(string value)
        {
            if (HeaderField != value)
            {
                HeaderField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // Background {get{} set {}}
        // ┌ BackgroundField
        // └ init: InitBackgroundField(value)
        //   - sets BackgroundField if IsFirstInit

        // Background {get{} set {}}
        void InitBackgroundField(Brush value)
        {
            if (IsFirstInit)
                BackgroundField = value;
        }


        public Brush Background { get => BackgroundField; }

        public Brush ReadBackground() => BackgroundField;

        public void WriteBackground(Brush value)
        {
            if (BackgroundField != value)
            {
                BackgroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // DisplayType => FrameworkElement
        protected override string DisplayType { get => string.Empty; }

        /// <summary>
        /// The background declaration goes before the base style text.
        /// </summary>
        public override string RawStyle => BackgroundString + base.RawStyle;

        /// <summary>
        /// A transparent background emits no CSS; any other brush is formatted into a
        /// background-color declaration.
        /// </summary>
        protected virtual string BackgroundString => Background == Brushes.Transparent ? string.Empty : $"background-color: {Background}; ";

        /// <summary>
        /// Expanded picks the inverse image set, collapsed the normal set; inside each, pressed
        /// beats hover, which beats idle. Example: collapsed, hovered, not pressed gives the normal
        /// hover image.
        /// </summary>
        public string ImageNormalIdle => IsExpanded ? (IsPressed ? "images/popupbutton_inverse_selected.png" : (IsHover ? "images/popupbutton_inverse_hover.png" : "images/popupbutton_inverse_idle.png")) : (IsPressed ? "images/popupbutton_normal_selected.png" : (IsHover ? "images/popupbutton_normal_hover.png" : "images/popupbutton_normal_idle.png"));

        /// <summary>
        /// Only the exact text "Right" reverses the row and puts the button after the header; any
        /// other value, including empty, keeps the button first.
        /// </summary>
        public string HeaderAlignment => ButtonAlignment == "Right" ? "row-reverse" : "row";

        /// <summary>
        /// TrimEnd removes the trailing space the last style fragment leaves.
        /// </summary>
        public string HeaderStyle => RawHeaderStyle.TrimEnd();
        protected virtual string RawHeaderStyle => $"white-space: nowrap; {FontFamilyString}{FontStyleString}{FontWeightString}{FontSizeString}";

        protected virtual string FontFamilyString => ControlTools.FontFamilyString(FontFamily);

        protected virtual string FontStyleString => ControlTools.FontStyleString(FontStyle);

        protected virtual string FontWeightString => ControlTools.FontWeightString(FontWeight);

        protected virtual string FontSizeString => ControlTools.FontSizeString(FontSize);

        /// <summary>
        /// A mouse up on the button toggles through the IsExpanded property, so the source is
        /// updated, and then a render is queued.
        /// </summary>
        public override void OnMouseUp() { base.OnMouseUp(); IsExpanded = !IsExpanded; InvokeAsync(StateHasChanged); }

        public string InnerStyle => RawInnerStyle.TrimEnd();

        /// <summary>
        /// Alignment comes from the child; padding is applied unless the child is collapsed, and
        /// also when there is no child at all.
        /// </summary>
        public virtual string RawInnerStyle => (Child is not null ? FrameworkElement.SingleGridDisplayAlignment(Child) : string.Empty) + (Child is null || Child.Visibility != Visibility.Collapsed ? ControlTools.PaddingString(Padding) : string.Empty) + HitTestString;

        /// <summary>
        /// Hidden when this element is Hidden or its direct parent container reports itself hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                if (Visibility == Visibility.Hidden)
                    return true;
                if (Parent is ILayoutContainer parent && parent.IsHidden)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Holds a single child; a later call replaces the earlier one, and null clears it.
        /// </summary>
        public void AddChild(FrameworkElement? child) => Child = child;

        public void NotifyChildVisibilityChanged(FrameworkElement child, bool force)
        {
            // Re-renders only when InnerStyle may change: a non-stretched child affects alignment,
            // a collapsed child with padding drops the padding, or the caller forces it.
            if (child.HorizontalAlignment != HorizontalAlignment.Stretch || child.VerticalAlignment != VerticalAlignment.Stretch || (child.Visibility == Visibility.Collapsed && !Padding.IsDefault) || force)
                InvokeAsync(StateHasChanged);
        }

        public bool IsChildLoaded;

        /// <summary>
        /// The flag is never reset, so one child notice is enough even if the expander is collapsed
        /// and expanded again.
        /// </summary>
        public void NotifyChildLoaded(FrameworkElement child)
        {
            IsChildLoaded = true;
            NotifyWhenLoaded();
        }

        public FrameworkElement? Child { get; private set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascading itself lets children pick up this expander through their cascading Parent
            // parameter and reach AddChild and NotifyChildLoaded.
            builder.OpenComponent<CascadingValue<Expander>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                // When invisible only the cascading wrapper remains, with no markup.
                if (!IsVisible)
                    return;

                content.OpenElement(3, "div");
                content.AddAttribute(4, "style", "display: flex; flex-direction: column; align-items: stretch; " + FrameworkStyle);
                content.AddAttribute(5, "disabled", IsDisabled);
                content.AddElementReferenceCapture(6, value => Self = value);

                content.OpenElement(7, "div");
                content.AddAttribute(8, "style", "display: flex; flex-direction: " + HeaderAlignment + "; align-items: stretch; pointer-events: visible;");

                content.OpenElement(9, "button");
                content.AddAttribute(10, "type", "button");
                content.AddAttribute(11, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseMove));
                content.AddAttribute(12, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseOut));
                content.AddAttribute(13, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseDown));
                content.AddAttribute(14, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseUp));
                content.AddAttribute(15, "style", "width: 24px; height: 24px; border: none; background: none; background-image: url('" + ImageNormalIdle + "'); background-size: 100% 100%;");
                content.CloseElement();

                // A fixed 5px spacer between the button and the header text.
                content.AddMarkupContent(16, "<div style=\"width: 5px;\"></div>");

                content.OpenElement(17, "span");
                content.AddAttribute(18, "style", "align-self: center; " + HeaderStyle);
                content.AddContent(19, Header);
                content.CloseElement();

                content.CloseElement();

                // Collapsing removes ChildContent from the render tree, so its components are torn
                // down and built again on the next expand.
                if (IsExpanded)
                {
                    content.OpenElement(20, "div");
                    content.AddAttribute(21, "style", InnerStyle);
                    content.AddContent(22, ChildContent);
                    content.CloseElement();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
