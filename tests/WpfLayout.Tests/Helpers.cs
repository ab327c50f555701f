using System.Collections;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WpfLayout.Blazor;

namespace WpfLayout.Tests;

/// <summary>Appends the parameter on read and takes it off on write.</summary>
public class SuffixConverter : IValueConverter
{
    public static string Suffix(object? parameter) => parameter is IEnumerable items and not string ? string.Concat(items.Cast<object>()) : $"{parameter}";
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => $"{value}{Suffix(parameter)}";
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => $"{value}".Replace(Suffix(parameter), "");
}

/// <summary>Picks the "Named" template for a person called Bob, else "Plain".</summary>
public class PersonSelector : DataTemplateSelector
{
    public override DataTemplate? SelectTemplate(object item, DependencyObject container) =>
        ResourceTree.FindResource(container, item is Person { Name: "Bob" } ? "Named" : "Plain") as DataTemplate;
}

/// <summary>
/// A data template host, as an app writes one: shows its data context and reports itself loaded
/// to the control that hosts it.
/// </summary>
public class ItemHost : ComponentBase, IDataTemplateHost
{
    [Parameter] public IDataTemplateParent Parent { get; set; } = null!;
    [Parameter] public object DataContext { get; set; } = null!;
    [Parameter] public object HostReference { get; set; } = null!;
    [Parameter] public int HostIndex { get; set; }
    public FrameworkElement Root => null!;
    protected virtual string Prefix => "item:";

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
            Parent.NotifyTemplateLoaded(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "b");
        builder.AddContent(1, Prefix + (DataContext is Person person ? person.Name : DataContext));
        builder.CloseElement();
    }
}

public class NamedHost : ItemHost
{
    protected override string Prefix => "named:";
}

/// <summary>
/// A control template host, as an app writes one: shows the templated control's content through a
/// ContentPresenter and reports itself loaded once the presenter has.
/// </summary>
public class ControlHost : ComponentBase, IControlTemplateHost, IFrameworkElementParent
{
    [Parameter] public IControlTemplateParent Parent { get; set; } = null!;
    [Parameter] public object DataContext { get; set; } = null!;
    [Parameter] public object Content { get; set; } = null!;
    public bool IsEnabled { get; private set; }
    public FrameworkElement Root { get; private set; } = null!;

    public void SetIsEnabled(bool value) => IsEnabled = value;
    public void AddChild(FrameworkElement child) => Root = child;
    public void NotifyChildVisibilityChanged(FrameworkElement child, bool force) { }
    public void NotifyChildLoaded(FrameworkElement child) => Parent.NotifyTemplateLoaded(this);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<ControlHost>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ContentPresenter>(3);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
