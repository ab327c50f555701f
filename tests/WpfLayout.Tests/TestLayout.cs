/*
 * Stands in for an app's page layout. LayoutTest.Host renders it with a view model and child
 * content, and it cascades itself so the elements inside add themselves as children and register
 * resources and command bindings on it. Each child that reports loaded raises LoadedCount, which
 * Host waits on before a test acts. Given a Page, it also enters the binding tree as a root layout
 * and attaches to that page. TestPage records the attached layout and flips IsLoaded once
 * notified.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Windows;
using System.Windows.Controls;
using WpfLayout.Blazor;

namespace WpfLayout.Tests;

/// <summary>
/// The host's part, as an app writes it: a layout holding the view model, resources, command
/// bindings and named handlers, cascaded to the elements inside it.
/// </summary>
public class TestLayout : ComponentBase, ILayout, IFrameworkElementParent, IResourceContainer, IEventContainer, ICommandBindingContainer
{
    [Parameter] public object ViewModel { get; set; } = new();
    [Parameter] public ILayoutParent? Page { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    public ILayoutParent Parent { get; private set; } = null!;
    public object DataContext => ViewModel;
    public List<FrameworkElement> Children { get; } = new();
    /// <summary>
    /// Casts the first added child, so it throws while no child exists or when that child is not a
    /// Panel; FindChildByName searches only from here down.
    /// </summary>
    public Panel RootPanel => (Panel)Children[0];
    public int LoadedCount { get; private set; }
    public Dictionary<object, IResource> ResourceList { get; } = new();
    public List<CommandBinding> CommandBindingList { get; } = new();
    /// <summary>
    /// Kept in call order, one entry per handler call, with sender and arguments for tests to
    /// inspect.
    /// </summary>
    public List<(string Name, object Sender, RoutedEventArgs Args)> Calls { get; } = new();

    protected override void OnInitialized()
    {
        // Only with a page does the layout register in the binding tree and attach itself to that
        // page.
        if (Page is not null)
        {
            BindingTree.AddRootLayout(this);
            BindingTree.AddPage(Page);
            Page.SetAttachedLayout(this);
        }
    }

    public void SetParent(ILayoutParent parent) => Parent = parent;
    public bool FindChildByName(string name, out FrameworkElement child) => SelectorTools.FindChildByName(RootPanel, name, out child!);
    public void AddChild(FrameworkElement child) => Children.Add(child);
    public void NotifyChildVisibilityChanged(FrameworkElement child, bool force) { }
    public void NotifyChildLoaded(FrameworkElement child)
    {
        LoadedCount++;
        // Parent is null until SetParent runs; before then a load is only counted.
        Parent?.NotifyLayoutLoaded(this);
    }
    /// <summary>
    /// Assigning by key lets a later resource with the same key replace the earlier one.
    /// </summary>
    public void AddResource(object key, IResource resource) => ResourceList[key] = resource;
    public IResource FindResource(string resourceName) => ResourceTree.FindResource(this, resourceName)!;
    public void AddCommandBinding(CommandBinding commandBinding) => CommandBindingList.Add(commandBinding);

    /// <summary>Every named handler and command of the tests lands here.</summary>
    public void Record(object sender, RoutedEventArgs args) => Calls.Add((nameof(Record), sender, args));
    public void Other(object sender, RoutedEventArgs args) => Calls.Add((nameof(Other), sender, args));

    /// <summary>A save command handler: names the file and gives its bytes.</summary>
    public void Fill(object sender, RoutedEventArgs args)
    {
        // Throws InvalidCastException unless args is an ExecutedRoutedEventArgs whose Parameter is
        // a FileDialogResult.
        var result = (FileDialogResult)((System.Windows.Input.ExecutedRoutedEventArgs)args).Parameter;
        result.FilePath = "out.txt";
        result.ContentBytes = new byte[] { 1, 2 };
        Calls.Add((nameof(Fill), sender, args));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<TestLayout>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "ChildContent", ChildContent);
        builder.CloseComponent();
    }
}

public class TestPage : ILayoutParent
{
    public ILayout? Layout { get; private set; }
    public bool IsLoaded { get; private set; }
    public void SetAttachedLayout(ILayout layout) => Layout = layout;
    public Task NotifyLayoutLoaded(ILayout layout)
    {
        IsLoaded = true;
        return Task.CompletedTask;
    }
}
