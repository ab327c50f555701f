/*
 * A text input component that wraps an HTML input in a styled div and links its Text, Foreground
 * and Background to data bindings. On first init it resolves the three bindings, pulls their
 * initial values from the sources, attaches handlers named by the event parameters, and only then
 * marks init complete. Source values arrive through the Write methods, which request a render.
 * Typed text arrives through the Text setter via the input's oninput binder, which writes it back
 * to the source. The init and fallback parameters seed the fields only during first init.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Windows.Media;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

public class TextBox : ControlElement
{
	protected override async Task OnFirstInit()
	{
		// Awaited before any binding is resolved, because the resolution reads Parent and
		// DataContext.
		await FirstInit(Parent);

		// Only Text is TwoWay, with WriteText taking source values and ReadText supplying the
		// value sent back; both brushes are OneWay, from source to control only.
		TextBindingResolved = await BindingTree.ParsedBinding<string>(Parent, DataContext, TextBinding,
			value => WriteText(value), () => ReadText(), Binding<string>.TwoWay, "TextBox.Text");

		ForegroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, ForegroundBinding,
			value => WriteForeground(value), () => ReadForeground(), Binding<Brush>.OneWay, "TextBox.Foreground");

		BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding,
			value => WriteBackground(value), () => ReadBackground(), Binding<Brush>.OneWay, "TextBox.Background");

		// Each initial pull runs through InvokeAsync, on the component's dispatcher, so the Write
		// method it ends in runs there too.
		await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(TextBindingResolved));
		await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ForegroundBindingResolved));
		await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

		// Attached after the initial pulls above, so a TextChanged raised by WriteText during
		// those pulls reaches none of these named handlers.
		GotFocus  += EventTools.ResolveHandler<RoutedEventHandler>(this, GotFocusEvent);
		LostFocus += EventTools.ResolveHandler<RoutedEventHandler>(this, LostFocusEvent);

		KeyDown     += EventTools.ResolveHandler<System.Windows.Input.KeyEventHandler>(this, KeyDownEvent);
		TextChanged += EventTools.ResolveHandler<RoutedEventHandler>(this, TextChangedEvent);

		// Calls the base version directly because the override below does nothing; completion is
		// signalled only once the bindings and handlers are in place.
		base.SetIsFirstInitCompleted();
	}

	/// <summary>
	/// Empty, so a call through this virtual leaves completion unsignalled; only the direct base
	/// call at the end of OnFirstInit marks it.
	/// </summary>
	protected override void SetIsFirstInitCompleted()
	{
		// Do nothing
	}

	// Property Text

	private void InitTextField(string value)
	{
		// The value is kept only while IsFirstInit is true, and later sets are ignored. TextInit
		// and TextFallbackValue both write here, so when both are given, the one set last wins.
		if (IsFirstInit)
		{
			TextField = value!;
		}
	}

	public string Text
	{
		get => TextField;

		set
		{
			// Setter is the user-edit path: it writes back to the binding source and raises
			// TextChanged but requests no render, since the input already shows the value.
			if (TextField != value)
			{
				TextField = value!;

				BindingTree.UpdateSourceFromProperty(TextBindingResolved);
				NotifyTextChanged();
			}
		}
	}

	public string ReadText()
	{
		return TextField;
	}

	/// <summary>
	/// Source-to-control path; renders and raises TextChanged only on a real change, so the
	/// source echoing a typed value raises nothing more.
	/// </summary>
	public void WriteText(string value)
	{
		if (TextField != value)
		{
			TextField = value!;

			// The render is requested before TextChanged is raised; the handlers already read the
			// new TextField, which was assigned just above.
			TaskDispatcher.StateHasChangedAsync(this);
			NotifyTextChanged();
		}
	}

	// Property Foreground

	private void InitForegroundField(Brush value)
	{
		if (IsFirstInit)
		{
			ForegroundField = value;
		}
	}

	/// <summary>
	/// Read-only from outside; it changes only through WriteForeground or the color and fallback
	/// parameters during first init.
	/// </summary>
	public Brush Foreground => ForegroundField;

	public Brush ReadForeground()
	{
		return ForegroundField;
	}

	public void WriteForeground(Brush value)
	{
		// An unchanged value requests no render.
		if (ForegroundField != value)
		{
			ForegroundField = value;

			TaskDispatcher.StateHasChangedAsync(this);
		}
	}

	// Property Background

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

	/// <summary>
	/// A single shared instance that every TextBox starts with as its BorderThickness.
	/// </summary>
	public static Thickness DefaultTextBoxThickness { get; } = new Thickness(1);

	// Type

	protected override string DisplayType => string.Empty;

	// Styles

	public override string RawStyle => "display: flex; flex-direction: row; justify-items: stretch; align-items: center; " + base.RawStyle;

	/// <summary>
	/// Gives the base style no height; the height is put on the inner input by InputHeightString
	/// instead.
	/// </summary>
	protected override string HeightString => string.Empty;

	// Input Style

	public string InputStyle => RawInputStyle.TrimEnd();

	protected virtual string RawInputStyle
	{
		get
		{
			// Every piece ends in "; " or is empty. For example, Height 20 with IsReadOnly ends
			// the string with "height: 20px; border: 0; ", and InputStyle then trims the trailing
			// space.
			return
				$"width: 100%; {FontFamilyString}{FontStyleString}{FontWeightString}{FontSizeString}{InputHeightString}{BorderStyle}";
		}
	}

	protected virtual string FontFamilyString => ControlTools.FontFamilyString(FontFamily);

	protected virtual string FontStyleString => ControlTools.FontStyleString(FontStyle);

	protected virtual string FontWeightString => ControlTools.FontWeightString(FontWeight);

	protected virtual string FontSizeString => ControlTools.FontSizeString(FontSize);

	protected virtual string InputHeightString
	{
		get
		{
			// A NaN Height emits no height rule, so the input keeps its natural height.
			if (double.IsNaN(Height))
			{
				return string.Empty;
			}

			// The invariant culture keeps the decimal point a dot, so 20.5 gives "20.5px" even
			// under a culture that uses a comma.
			return "height: " + Height.ToString(CultureInfo.InvariantCulture) + "px; ";
		}
	}

	protected virtual string BorderStyle
	{
		get
		{
			// Editable boxes keep the browser's default input border; read-only ones remove it.
			if (!IsReadOnly)
			{
				return string.Empty;
			}

			return "border: 0; ";
		}
	}

	// Gotten Focus

	protected void OnGotFocus(FocusEventArgs args)
	{
		NotifyGotFocus();
	}

	protected void NotifyGotFocus()
	{
		if (GotFocus is not null)
		{
			GotFocus(this, new RoutedEventArgs(this));
		}
	}

	public event RoutedEventHandler GotFocus;

	// Lost Focus

	protected void OnBlur(FocusEventArgs args)
	{
		NotifyLostFocus();
	}

	protected void NotifyLostFocus()
	{
		if (LostFocus is not null)
		{
			LostFocus(this, new RoutedEventArgs(this));
		}
	}

	public event RoutedEventHandler LostFocus;

	// Key Down

	public void OnKeyDown(KeyboardEventArgs args)
	{
		// Passes on only the key name, such as "Enter"; modifier state is dropped.
		NotifyKeyDown(args.Key);
	}

	protected void NotifyKeyDown(string key)
	{
		if (KeyDown is not null)
		{
			KeyDown(this, new System.Windows.Input.KeyEventArgs(this, key));
		}
	}

	public event System.Windows.Input.KeyEventHandler KeyDown;

	// Text Changed

	protected void NotifyTextChanged()
	{
		if (TextChanged is not null)
		{
			TextChanged(this, new RoutedEventArgs(this));
		}
	}

	public event RoutedEventHandler TextChanged;

	// HTML

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// When hidden, no markup is emitted and ResetSelf runs instead of capturing an element
		// reference.
		if (IsVisible)
		{
			#region Markup

			__builder.AddContent(0, "    ");
			__builder.OpenElement(1, "div");
			__builder.AddAttribute(2, "style", "pointer-events: visible; box-sizing: border-box; " + FrameworkStyle);
			__builder.AddElementReferenceCapture(3, __value => {Self = __value;});
			__builder.AddMarkupContent(4, "\r\n        ");
			__builder.OpenElement(5, "input");
			__builder.AddAttribute(6, "type", "text");
			__builder.AddAttribute(7, "style", InputStyle);
			__builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, OnKeyDown));
			__builder.AddAttribute(9, "onfocus", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, OnGotFocus));
			__builder.AddAttribute(10, "onblur", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, OnBlur));
			// The value and oninput pair forms a manual two-way bind: each keystroke runs the Text
			// setter, and SetUpdatesAttributeName tells the renderer that the browser changes
			// value itself.
			__builder.AddAttribute(11, "value", BindConverter.FormatValue(Text));
			__builder.AddAttribute(12, "oninput", EventCallback.Factory.CreateBinder(this, __value => Text = __value, Text));
			__builder.SetUpdatesAttributeName("value");
			__builder.CloseElement();
			__builder.AddMarkupContent(13, "\r\n    ");
			__builder.CloseElement();
			__builder.AddMarkupContent(14, "\r\n");

			#endregion
		}
		else
		{
			ResetSelf();
		}
	}

	// Parameter Parent

	[CascadingParameter]
	public override IFrameworkElementParent Parent { get; set; }

	// Parameter Text

	[Parameter]
	public string TextBinding { get; set; } = string.Empty;

	/// <summary>
	/// Starts as None and is replaced during OnFirstInit.
	/// </summary>
	public Binding<string> TextBindingResolved { get; set; } = Binding<string>.None;

	private string TextField = string.Empty;

	[Parameter]
	public string TextInit
	{
		set {InitTextField(value);}
	}

	[Parameter]
	public string TextFallbackValue
	{
		set {InitTextField(value);}
	}

	[Parameter]
	public int FontSize { get; set; }

	[Parameter]
	public string FontFamily { get; set; } = string.Empty;

	[Parameter]
	public string FontStyle { get; set; } = string.Empty;

	[Parameter]
	public string FontWeight { get; set; } = string.Empty;

	// Parameter Foreground

	[Parameter]
	public string ForegroundBinding { get; set; } = string.Empty;

	public Binding<Brush> ForegroundBindingResolved { get; set; } = Binding<Brush>.None;

	/// <summary>
	/// Black until the ForegroundColor or fallback parameter sets it during first init, or the
	/// binding source writes it.
	/// </summary>
	private Brush ForegroundField = Brushes.Black;

	[Parameter]
	public string ForegroundColor
	{
		// Parsed from a color string by SolidColorBrush.FromString; like the fallback, it only
		// takes effect during first init.
		set {InitForegroundField(SolidColorBrush.FromString(value));}
	}

	[Parameter]
	public Brush ForegroundFallbackValue
	{
		set {InitForegroundField(value);}
	}

	// Parameter Background

	[Parameter]
	public string BackgroundBinding { get; set; } = string.Empty;

	public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;

	/// <summary>
	/// Transparent until the background parameters set it during first init, or the binding source
	/// writes it.
	/// </summary>
	private Brush BackgroundField = Brushes.Transparent;

	[Parameter]
	public string BackgroundColor
	{
		set {InitBackgroundField(SolidColorBrush.FromString(value));}
	}

	[Parameter]
	public Brush BackgroundFallbackValue
	{
		set {InitBackgroundField(value);}
	}

	// Parameter BorderBrush

	[Parameter]
	public Brush BorderBrush { get; set; } = Brushes.Transparent;

	[Parameter]
	public string BorderBrushColor
	{
		// Not limited to first init: each set replaces BorderBrush directly.
		set {BorderBrush = SolidColorBrush.FromString(value);}
	}

	// Parameter BorderThickness

	[Parameter]
	public Thickness BorderThickness { get; set; } = DefaultTextBoxThickness;

	// Parameter IsReadOnly

	[Parameter]
	public bool IsReadOnly { get; set; }

	// Parameter Events

	[Parameter]
	public string GotFocusEvent { get; set; } = string.Empty;

	/// <summary>
	/// Like the other event-name parameters, it is read only in OnFirstInit, so changing it later
	/// attaches no new handler.
	/// </summary>
	[Parameter]
	public string LostFocusEvent { get; set; } = string.Empty;

	[Parameter]
	public string KeyDownEvent { get; set; } = string.Empty;

	[Parameter]
	public string TextChangedEvent { get; set; } = string.Empty;

}
