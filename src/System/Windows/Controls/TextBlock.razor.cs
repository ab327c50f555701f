/*
 * Renders text as a span inside a div, with its text, foreground and background supplied by
 * one-way bindings. Init and fallback parameters set these values only during first init;
 * OnFirstInit then resolves the bindings, pulls in their source values and marks init complete.
 * Each Write method stores a new value and re-renders only when the value differs. Font,
 * decoration, color and size styles go on the span, while background, alignment, wrapping, size
 * and opacity go on the div. When invisible, nothing is rendered and the element reference is
 * reset.
 */
using System.Threading.Tasks;
using System.Windows.Media;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    /// <summary>
    /// Corresponds to the MS WPF class: System.Windows.Controls.TextBlock
    /// </summary>
    public class TextBlock : ControlElement
    {
        [CascadingParameter] public override IFrameworkElementParent? Parent { get; set; }
        /// <summary>
        /// Text and its fallback write the same field and only during first init, so when both are
        /// given the one assigned last stands.
        /// </summary>
        [Parameter] public string TextInit { set => InitTextField(value); }
        [Parameter] public string TextFallbackValue { set => InitTextField(value); }
        /// <summary>
        /// A size of 0 adds nothing to IsDefaultStyle's check.
        /// </summary>
        [Parameter] public int FontSize { get; set; }
        [Parameter] public string ForegroundColor { set => InitForegroundField(SolidColorBrush.FromString(value)); }
        [Parameter] public Brush ForegroundFallbackValue { set => InitForegroundField(value); }
        [Parameter] public string BackgroundColor { set => InitBackgroundField(SolidColorBrush.FromString(value)); }
        [Parameter] public Brush BackgroundFallbackValue { set => InitBackgroundField(value); }
        [Parameter] public string TextBinding { get; set; } = string.Empty;
        [Parameter] public string FontFamily { get; set; } = string.Empty;
        [Parameter] public string FontStyle { get; set; } = string.Empty;
        [Parameter] public string FontWeight { get; set; } = string.Empty;
        [Parameter] public TextAlignment TextAlignment { get; set; }
        [Parameter] public bool TextWrap { get; set; } = false;
        [Parameter] public string ForegroundBinding { get; set; } = string.Empty;
        [Parameter] public string BackgroundBinding { get; set; } = string.Empty;
        [Parameter] public string TextDecorations { get; set; } = string.Empty;

        public Binding<string> TextBindingResolved { get; set; } = Binding<string>.None;
        private string TextField = string.Empty;
        public Binding<Brush> ForegroundBindingResolved { get; set; } = Binding<Brush>.None;
        /// <summary>
        /// Black and Transparent are also the values for which ForegroundString and
        /// BackgroundString emit no CSS.
        /// </summary>
        private Brush ForegroundField = Brushes.Black;
        public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;
        private Brush BackgroundField = Brushes.Transparent;

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);
            TextBindingResolved = await BindingTree.ParsedBinding<string>(Parent, DataContext, TextBinding,
                WriteText, ReadText, Binding<string>.OneWay, "TextBlock.Text");
            ForegroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, ForegroundBinding,
                WriteForeground, ReadForeground, Binding<Brush>.OneWay, "TextBlock.Foreground");
            BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding,
                WriteBackground, ReadBackground, Binding<Brush>.OneWay, "TextBlock.Background");
            // The three source values are applied one after another on the component's dispatcher
            // before init is marked complete.
            await InvokeAsync(new Action(() => { BindingTree.UpdatePropertyFromSource(TextBindingResolved); }));
            await InvokeAsync(new Action(() => { BindingTree.UpdatePropertyFromSource(ForegroundBindingResolved); }));
            await InvokeAsync(new Action(() => { BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved); }));

            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Empty so that only the explicit base call at the end of OnFirstInit marks init complete.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
            // Do nothing.
        }

        private void InitTextField(string value)
        {
            if (IsFirstInit)
            {
                TextField = value;
            }
        }

        public string Text => TextField;

        public string ReadText()
        {
            return TextField;
        }

        /// <summary>
        /// Called by the text binding; an unchanged string causes no re-render.
        /// </summary>
        public void WriteText(string value)
        {
            if (TextField != value)
            {
                TextField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void InitForegroundField(Brush value)
        {
            if (IsFirstInit)
            {
                ForegroundField = value;
            }
        }

        public Brush Foreground => ForegroundField;

        public Brush ReadForeground()
        {
            return ForegroundField;
        }

        public void WriteForeground(Brush value)
        {
            if (ForegroundField != value)
            {
                ForegroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void InitBackgroundField(Brush value)
        {
            if (IsFirstInit)
            {
                BackgroundField = value;
            }
        }

        public Brush Background => BackgroundField;

        public Brush ReadBackground()
        {
            return BackgroundField;
        }

        public void WriteBackground(Brush value)
        {
            if (BackgroundField != value)
            {
                BackgroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        protected override string DisplayType => "block";

        /// <summary>
        /// Counts as default only when no font family, style, weight or size is given and the base
        /// style is default as well.
        /// </summary>
        public override bool IsDefaultStyle => FontFamily.Length == 0 && FontStyle.Length == 0 && FontWeight.Length == 0 && FontSize == 0 && base.IsDefaultStyle;

        /// <summary>
        /// Every fragment ends with "; ", so TrimEnd drops the trailing space after the last one,
        /// and an all-empty style becomes an empty string.
        /// </summary>
        public string TextBlockStyle => RawTextBlockStyle.TrimEnd();

        protected virtual string RawTextBlockStyle => $"{FontFamilyString}{FontStyleString}{FontWeightString}{FontSizeString}{TextDecorationsString}{ForegroundString}{WidthString}{HeightString}";

        protected virtual string FontFamilyString => ControlTools.FontFamilyString(FontFamily);
        protected virtual string FontStyleString => ControlTools.FontStyleString(FontStyle);
        protected virtual string FontWeightString => ControlTools.FontWeightString(FontWeight);
        protected virtual string FontSizeString => ControlTools.FontSizeString(FontSize);
        protected virtual string TextDecorationsString => ControlTools.TextDecorationsString(TextDecorations);
        /// <summary>
        /// A black foreground emits no color declaration, so the span takes its color from the CSS
        /// it inherits.
        /// </summary>
        protected virtual string ForegroundString => Foreground != Brushes.Black ? $"color: {Foreground}; " : string.Empty;

        public string TextBlockDivStyle => RawTextBlockDivStyle.TrimEnd();

        protected virtual string RawTextBlockDivStyle => $"{BackgroundString}{TextAlignmentString}{WrapString}{WidthString}{HeightString}{OpacityStringWithoutBackground}";

        protected virtual string BackgroundString => Background != Brushes.Transparent ? $"background-color: {Background}; " : string.Empty;
        protected virtual string TextAlignmentString
        {
            get
            {
                string alignment = TextAlignment switch { TextAlignment.Center => "center", TextAlignment.Right => "right", TextAlignment.Justify => "justify", _ => "left" };
                // Left emits nothing; Center, for example, gives "text-align: center; ".
                return TextAlignment != TextAlignment.Left ? $"text-align: {alignment}; " : string.Empty;
            }
        }
        /// <summary>
        /// Without wrapping, text stays on one line and any overflow is cut off with no ellipsis.
        /// </summary>
        protected virtual string WrapString => !TextWrap ? "white-space: nowrap; overflow: hidden; text-overflow: clip; " : string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsVisible)
            {
                builder.OpenElement(0, "div");
                // The visibility fragment comes first and is followed by a display: block
                // declaration, with the div's own style appended after it.
                builder.AddAttribute(1, "style", VisibilityString + "; display: block; " + TextBlockDivStyle);
                builder.AddElementReferenceCapture(2, value => Self = value);
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "style", TextBlockStyle);
                builder.AddContent(5, Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // With no div rendered there is nothing for Self to capture, so the stored
                // reference is reset instead.
                ResetSelf();
            }
        }
    }
}
