/*
 * Displays a block of text whose content, foreground and background are either set once from
 * parameters or kept in sync through one-way bindings. Initial values arrive through set-only
 * parameters, which write the backing fields only during first init. OnFirstInit then resolves the
 * three bindings and pushes their source values through WriteText, WriteForeground and
 * WriteBackground, each of which queues a re-render on change. Rendering puts an inner div, styled
 * for size, font, colours and opacity, inside an outer div that controls visibility and wrapping,
 * and inserts the text as raw HTML.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout;
using WpfLayout.Blazor;

namespace CustomControls
{
    public class HtmlTextBlock : ControlElement
    {
        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }
        [Parameter]
        public string TextBinding { get; set; } = string.Empty;
        /// <summary>
        /// TextInit and TextFallbackValue both feed InitTextField, so if both are given the later
        /// assignment wins; after first init neither has any effect.
        /// </summary>
        [Parameter]
        public string TextInit
        {
            set { InitTextField(value); }
        }
        [Parameter]
        public string TextFallbackValue
        {
            set { InitTextField(value); }
        }
        [Parameter]
        public string FontFamily { get; set; } = string.Empty;
        [Parameter]
        public int FontSize { get; set; }
        [Parameter]
        public string FontStyle { get; set; } = string.Empty;
        [Parameter]
        public string FontWeight { get; set; } = string.Empty;
        /// <summary>
        /// Parsed with SolidColorBrush.FromString; like ForegroundFallbackValue, it only takes
        /// effect during first init.
        /// </summary>
        [Parameter]
        public string ForegroundColor
        {
            set { InitForegroundField(System.Windows.Media.SolidColorBrush.FromString(value)); }
        }
        [Parameter]
        public System.Windows.Media.Brush ForegroundFallbackValue
        {
            set { InitForegroundField(value); }
        }
        [Parameter]
        public string ForegroundBinding { get; set; } = string.Empty;
        [Parameter]
        public string BackgroundColor
        {
            set { InitBackgroundField(System.Windows.Media.SolidColorBrush.FromString(value)); }
        }
        [Parameter]
        public System.Windows.Media.Brush BackgroundFallbackValue
        {
            set { InitBackgroundField(value); }
        }
        [Parameter]
        public string BackgroundBinding { get; set; } = string.Empty;
        [Parameter]
        public bool TextWrap { get; set; }

        /// <summary>
        /// Bindings are parsed after FirstInit has set up Parent and DataContext. Source values are
        /// pushed in before first init is marked complete, so a bound value replaces any initial
        /// parameter value.
        /// </summary>
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            TextBindingResolved = await BindingTree.ParsedBinding<string>(Parent, DataContext, TextBinding, WriteText, ReadText, Binding<string>.OneWay, "HtmlTextBlock.Text");
            ForegroundBindingResolved = await BindingTree.ParsedBinding<System.Windows.Media.Brush>(Parent, DataContext, ForegroundBinding, WriteForeground, ReadForeground, Binding<System.Windows.Media.Brush>.OneWay, "HtmlTextBlock.Foreground");
            BackgroundBindingResolved = await BindingTree.ParsedBinding<System.Windows.Media.Brush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<System.Windows.Media.Brush>.OneWay, "HtmlTextBlock.Background");

            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(TextBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ForegroundBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Empty, so that only the explicit base call at the end of OnFirstInit marks completion.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        public Binding<string> TextBindingResolved { get; set; } = Binding<string>.None;
        private string TextField = string.Empty;

        /// <summary>
        /// Writes only while IsFirstInit is true; later parameter assignments are ignored.
        /// </summary>
        private void InitTextField(string value)
        {
            if(IsFirstInit)
            {
                TextField = value;
            }
        }

        public string Text { get => TextField; }
        /// <summary>
        /// Inserted as unescaped markup, so any HTML in Text is rendered and each newline becomes a
        /// closing paragraph tag: "a\nb" renders as "a&lt;/p&gt;b".
        /// </summary>
        public MarkupString RawText { get => new MarkupString(Text.Replace("\n", "</p>")); }

        public string ReadText() { return TextField; }
        /// <summary>
        /// Strings compare by value, so an equal new string causes no re-render; the brush writers
        /// below compare by reference instead.
        /// </summary>
        public void WriteText(string value)
        {
            if(TextField != value)
            {
                TextField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        public Binding<System.Windows.Media.Brush> ForegroundBindingResolved { get; set; } = Binding<System.Windows.Media.Brush>.None;
        /// <summary>
        /// Black foreground and Transparent background are the defaults when neither a parameter
        /// nor a binding supplies a value.
        /// </summary>
        private System.Windows.Media.Brush ForegroundField = System.Windows.Media.Brushes.Black;

        private void InitForegroundField(System.Windows.Media.Brush value)
        {
            if(IsFirstInit)
            {
                ForegroundField = value;
            }
        }

        public System.Windows.Media.Brush Foreground { get => ForegroundField; }

        public System.Windows.Media.Brush ReadForeground() { return ForegroundField; }
        public void WriteForeground(System.Windows.Media.Brush value)
        {
            if(!ReferenceEquals(ForegroundField, value))
            {
                ForegroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        public Binding<System.Windows.Media.Brush> BackgroundBindingResolved { get; set; } = Binding<System.Windows.Media.Brush>.None;
        private System.Windows.Media.Brush BackgroundField = System.Windows.Media.Brushes.Transparent;

        private void InitBackgroundField(System.Windows.Media.Brush value)
        {
            if(IsFirstInit)
            {
                BackgroundField = value;
            }
        }

        public System.Windows.Media.Brush Background { get => BackgroundField; }

        public System.Windows.Media.Brush ReadBackground() { return BackgroundField; }
        public void WriteBackground(System.Windows.Media.Brush value)
        {
            if(!ReferenceEquals(BackgroundField, value))
            {
                BackgroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        protected override string DisplayType
        {
            get => "block";
        }

        /// <summary>
        /// Trimmed so the style attribute does not end with the trailing space of its last
        /// fragment.
        /// </summary>
        public string TextBlockStyle { get => RawTextBlockStyle.TrimEnd(); }

        protected virtual string RawTextBlockStyle
        {
            get
            {
                // The family comes from FontFamilyString; the rest of the font and the colour from
                // FontToStyle.
                return WidthString + HeightString + FontFamilyString + ControlTools.FontToStyle(string.Empty, FontStyle, FontWeight, FontSize, Foreground) + BackgroundString + OpacityStringWithoutBackground;
            }
        }

        /// <summary>
        /// Returns nothing for Transparent, so no background-color is emitted at all.
        /// </summary>
        protected virtual string BackgroundString
        {
            get => Background != System.Windows.Media.Brushes.Transparent ? "background-color: " + Background + "; " : string.Empty;
        }

        protected virtual string FontFamilyString
        {
            get
            {
                if(FontFamily.Length > 0)
                {
                    return "font-family: " + FontFamily + "; ";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Used on the outer div: without TextWrap the text stays on one line and any overflow is
        /// clipped with no ellipsis.
        /// </summary>
        protected virtual string WrapString
        {
            get
            {
                if(!TextWrap)
                {
                    return "white-space: nowrap; overflow: hidden; text-overflow: clip; ";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The outer div carries visibility and wrapping, and the inner one the text style. Self
        /// captures the outer div, and ResetSelf is called instead when the control is hidden.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if(IsVisible)
            {
                __builder.AddContent(0, "    ");
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "style", VisibilityString + "; display: block; " + WrapString);
                __builder.AddElementReferenceCapture(3, __value => { Self = __value; });
                __builder.AddMarkupContent(4, "\r\n        ");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "style", TextBlockStyle);
                __builder.AddMarkupContent(7, "\r\n            ");
                __builder.AddContent(8, RawText);
                __builder.AddMarkupContent(9, "\r\n        ");
                __builder.CloseElement();
                __builder.AddMarkupContent(10, "\r\n    ");
                __builder.CloseElement();
                __builder.AddMarkupContent(11, "\r\n");
            }
            else
            {
                ResetSelf();
            }
        }
    }
}
