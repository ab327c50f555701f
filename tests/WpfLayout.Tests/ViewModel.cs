/*
 * Gives the tests their bindable data. Notifier raises PropertyChanged named after the calling
 * property on each Set, and Person and ViewModel keep their state through it. ResetCollection
 * replaces its contents silently, then sends one reset notice.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WpfLayout.Tests;

public class Notifier : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// There is no equality check, so reassigning the same value still raises PropertyChanged;
    /// CallerMemberName fills name with the property whose setter called.
    /// </summary>
    protected void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>Tells that every property may have changed.</summary>
    public void ChangedAll() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
}

public class Person : Notifier
{
    private string name = "Ada";
    public string Name { get => name; set => Set(ref name, value); }
}

public class Employee : Person
{
}

public class ViewModel : Notifier
{
    private Person person = new();
    private string text = "hello";
    private bool flag;
    private bool? maybe;
    private int index = -1;
    private double number;
    private object? item;
    /// <summary>
    /// Replacing the list through Items notifies, but adding to it or removing from it does not,
    /// since List raises no collection events.
    /// </summary>
    private List<string> items = new() { "one", "two", "three" };

    public Person Person { get => person; set => Set(ref person, value); }
    public string Text { get => text; set => Set(ref text, value); }
    public bool Flag { get => flag; set => Set(ref flag, value); }
    public bool? Maybe { get => maybe; set => Set(ref maybe, value); }
    public int Index { get => index; set => Set(ref index, value); }
    public double Number { get => number; set => Set(ref number, value); }
    public object? Item { get => item; set => Set(ref item, value); }
    public List<string> Items { get => items; set => Set(ref items, value); }
    /// <summary>
    /// These stay null until a test assigns them, and their setters raise no notification.
    /// </summary>
    public CustomControls.BidimensionalArray<CustomControls.EyeCircleType> Types { get; set; } = null!;
    public CustomControls.BidimensionalArray<System.Windows.Media.Brush> Colors { get; set; } = null!;
    public CustomControls.BidimensionalArray<string> Tips { get; set; } = null!;
    public CustomControls.BidimensionalArray<bool> Mask { get; set; } = null!;
    public CustomControls.BidimensionalArray<bool> Highlight { get; set; } = null!;
    /// <summary>
    /// Bob comes first, so PersonSelector picks the Named template for the first person and Plain
    /// for Ann.
    /// </summary>
    public List<Person> People { get; } = new() { new() { Name = "Bob" }, new() { Name = "Ann" } };
}

/// <summary>A list changed without notice and then announced as a reset, as a sorted view is.</summary>
public class ResetCollection : System.Collections.ObjectModel.ObservableCollection<string>
{
    public void ResetTo(params string[] words)
    {
        // Changing the inner Items list raises no events, so bound views see only the single Reset
        // raised after refilling.
        Items.Clear();
        foreach (var word in words)
            Items.Add(word);
        OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    }
}
