/*
 * Declares the enums, event delegates and small interfaces that the layout components share.
 * Several are placed in System.Windows namespaces, so code written against those namespace names
 * resolves to these definitions. Most enums are plain ordinal lists whose first member is the
 * default value. The message box enums pin explicit values. Each delegate pairs a sender object
 * with a typed args argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// None comes first with value 0, so an Orientation field that is never assigned reads as None.
    /// </summary>
    public enum Orientation
    {
        None,       // not specified
        Horizontal, 
        Vertical   
    }

    /// <summary>
    /// The members are not numbered explicitly, so VerticalNoWrap (0) is the default mode.
    /// </summary>
    public enum PanelMode
    {
        VerticalNoWrap,
        VerticalWrap,
        HorizontalNoWrap,
        HorizontalWrap
    }

    /// <summary>
    /// Disabled is 0, so it is the value of an unset ScrollBarVisibility.
    /// </summary>
    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible        
    }

    /// <summary>
    /// Default is 0 and differs from Left, so an unset alignment can be told apart from an explicit
    /// Left.
    /// </summary>
    public enum TextAlignment
    {
        Default,
        Left,
        Center,
        Right,
        Justify
    }

    /// <summary>
    /// Alignment of a panel wrapper's content.
    /// </summary>
    public enum CssAlignment
    {
        Stretch,
        Center
    }

    /// <summary>
    /// As with TextAlignment, Default (0) stands apart from every explicit choice, including
    /// Stretch.
    /// </summary>
    public enum VerticalAlignment
    {
        Default,
        Top,
        Center,
        Bottom,
        Stretch
    }
}
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed,
    }
}
namespace System.Windows
{   
    /// <summary>
    /// Values run OK=0 and OKCancel=1, then jump to YesNoCancel=3 and YesNo=4; code that casts
    /// integers must use these exact numbers.
    /// </summary>
    public enum MessageBoxButton
    {
        OK,
        OKCancel,
        YesNoCancel = 3,
        YesNo = 4,
    }
}
namespace System.Windows
{
    /// <summary>
    /// Several names share one value: Hand, Stop and Error are all 0x10, Exclamation and Warning
    /// are 0x30, and Asterisk and Information are 0x40. Comparing against any alias therefore
    /// matches the others, and ToString may return any of them.
    /// </summary>
    public enum MessageBoxImage
    {
        None = 0,
        Hand = 0x10,
        Question = 0x20,
        Exclamation = 0x30,
        Asterisk = 0x40,
        Stop = 0x10,
        Error = 0x10,
        Warning = 0x30,
        Information = 0x40
    }
}
namespace System.Windows
{
    /// <summary>
    /// Implicit numbering gives OK=1 and Cancel=2, and No follows Yes=6 to become 7.
    /// </summary>
    public enum MessageBoxResult
    {
        None = 0,
        OK,
        Cancel,
        Yes=6,
        No
    }
}
namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender,RoutedEventArgs e);
}
namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
namespace System.Windows.Controls
{
    public enum GridViewColumnHeaderRole
    {
        Normal,
        Floating,
        Padding
    }
}
namespace System.Windows.Controls
{
    /// <summary>
    /// Items is the non-generic ICollection, so callers get untyped elements and a Count but no
    /// indexer.
    /// </summary>
    public interface ICollectionControl
    {
        ICollection Items { get; }
    }
}
namespace System.Windows.Controls.Primitives
{
    public enum PlacementMode
    {
        MousePoint,
        RelativePoint,
        Bottom
    }
}
namespace CustomControls
{
    public delegate void CircleSelectionChangedEventHandler(object sender, CircleSelectionChangedEventArgs e);
    public enum EyeCircleType
    {
        Open,
        Closed,
        Mixed,
        Empty,
        NormalRight,
    }
}
namespace WpfLayout
{
    public delegate void FileAddedEventHandler(object sender, FileAddedEventArgs args);
    public enum FileDialogMode
    {
        None,
        Open,
        OpenMultiple,
        Save
    }
}
namespace System.Windows.Input
{
    public delegate void ExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs args);
    public interface ICommandSource
    {
        string CommandKey { get; }
        object CommandParameter { get; }
    }
}
namespace System.Windows.Input
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}
namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
namespace System.Windows.Data
{
    /// <summary>
    /// Every value, parameter and result is nullable, so implementations must handle null in both
    /// directions.
    /// </summary>
    public interface IValueConverter
    {
        object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture);
        object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture);
    }
}
