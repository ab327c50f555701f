/*
 * Declares markup components that each add one typed value to a CompositeCollection received from
 * an enclosing component. Every class follows the same pattern: a cascading Parent, one parameter
 * holding the value, registration through ResourceTree.AddCollectionItem during OnInitialized, and
 * a Value property that returns that parameter as an object. Only the brush item converts its
 * input, turning the Color string into a SolidColorBrush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.AspNetCore.Components;
using Color = System.Windows.Media.Color;

namespace WpfLayout.Blazor;


/// <summary>
/// Boolean item. CodeGenerator element.
/// </summary>
public class CollectionItemBoolean : ComponentBase, ICollectionItem
{
    [CascadingParameter]
    public CompositeCollection? Parent { get; set; }

    [Parameter]
    public bool Content { get; set; } = false;

    protected override void OnInitialized()
    {
        // Registration runs once per component instance, but Value reads the parameter live, so
        // whoever holds this item sees the current Content each time it reads Value.
        ResourceTree.AddCollectionItem(Parent, this);
        base.OnInitialized();
    }

    public object Value => Content;
}


/// <summary>
/// Brush item. CodeGenerator element.
/// </summary>
public class CollectionItemBrush : ComponentBase, ICollectionItem
{
    [CascadingParameter]
    public CompositeCollection? Parent { get; set; }

    [Parameter]
    public string Color { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        ResourceTree.AddCollectionItem(Parent, this);
        base.OnInitialized();
    }

    /// <summary>
    /// Builds a new brush on every read, so two reads give two distinct brush objects. The Color
    /// string is parsed at read time, not when the parameter is set, so a string that cannot be
    /// parsed only fails here.
    /// </summary>
    public object Value => new SolidColorBrush(System.Windows.Media.Color.FromString(Color));
}


/// <summary>
/// double item. CodeGenerator element.
/// </summary>
public class CollectionItemDouble : ComponentBase, ICollectionItem
{
    [CascadingParameter]
    public CompositeCollection? Parent { get; set; }

    [Parameter]
    public double Content { get; set; } = 0;

    protected override void OnInitialized()
    {
        ResourceTree.AddCollectionItem(Parent, this);
        base.OnInitialized();
    }

    public object Value => Content;
}


/// <summary>
/// Int item. CodeGenerator element.
/// </summary>
public class CollectionItemInt : ComponentBase, ICollectionItem
{
    [CascadingParameter]
    public CompositeCollection? Parent { get; set; }

    [Parameter]
    public int Content { get; set; } = 0;

    protected override void OnInitialized()
    {
        ResourceTree.AddCollectionItem(Parent, this);
        base.OnInitialized();
    }

    public object Value => Content;
}


/// <summary>
/// String item. CodeGenerator element.
/// </summary>
public class CollectionItemString : ComponentBase, ICollectionItem
{
    [CascadingParameter]
    public CompositeCollection? Parent { get; set; }

    [Parameter]
    public string Content { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        ResourceTree.AddCollectionItem(Parent, this);
        base.OnInitialized();
    }

    public object Value => Content;
}


/// <summary>
/// Visibility item. CodeGenerator element.
/// </summary>
public class CollectionItemVisibility : ComponentBase, ICollectionItem
{
    [CascadingParameter]
    public CompositeCollection? Parent { get; set; }

    /// <summary>
    /// Has no initializer, so if the markup omits Content it holds the enum's zero value.
    /// </summary>
    [Parameter]
    public Visibility Content { get; set; }

    protected override void OnInitialized()
    {
        ResourceTree.AddCollectionItem(Parent, this);
        base.OnInitialized();
    }

    public object Value => Content;
}
