/*
 * Holds the example page's state as bindable properties. Each setter stores its value through Set,
 * which raises PropertyChanged so bound views can read the value again. The two lists and the
 * context menu are fixed at construction.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;

namespace Example;

public class ViewModel : INotifyPropertyChanged
{
    private string name = "Ada";
    private bool agree;
    /// <summary>
    /// Both indices start at -1, outside the three-item lists' index range of 0 to 2.
    /// </summary>
    private int colorIndex = -1;
    private int fruitIndex = -1;
    private int counter;

    public string Name { get => name; set => Set(ref name, value); }
    public bool Agree { get => agree; set => Set(ref agree, value); }
    public List<string> Colors { get; } = new() { "Red", "Green", "Blue" };
    public int ColorIndex { get => colorIndex; set => Set(ref colorIndex, value); }
    public List<string> Fruits { get; } = new() { "Apple", "Banana", "Cherry" };
    public int FruitIndex { get => fruitIndex; set => Set(ref fruitIndex, value); }
    public int Counter { get => counter; set => Set(ref counter, value); }

    public ContextMenu Menu { get; } = new()
    {
        Items =
        {
            new MenuItem { Header = "Say hello", Command = new RoutedCommand("Hello") },
            new MenuItem { Header = "Reset counter", Command = new RoutedCommand("Reset") },
        }
    };

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores the value and raises PropertyChanged on every call, whether or not the value changed.
    /// CallerMemberName fills in the calling property's name, so Name's setter reports "Name".
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
