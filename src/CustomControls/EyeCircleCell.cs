using Microsoft.AspNetCore.Components.Web;
using System.Windows;

namespace CustomControls
{
    /// <summary>
    /// Fixed-size 2-D array: x runs over LengthX columns, y over LengthY rows. Bindings compare
    /// arrays by reference, so a change is a new array.
    /// </summary>
    public class BidimensionalArray<T>
    {
        private readonly T[,] Values;

        public BidimensionalArray(int lengthX, int lengthY, T initialValue)
        {
            Values = new T[lengthX, lengthY];
            for (int x = 0; x < lengthX; x++)
                for (int y = 0; y < lengthY; y++)
                    Values[x, y] = initialValue;
        }

        public int LengthX => Values.GetLength(0);
        public int LengthY => Values.GetLength(1);

        public T At(int x, int y) => Values[x, y];

        public void Set(int x, int y, T value) => Values[x, y] = value;

        public static BidimensionalArray<T> Empty { get; } = new BidimensionalArray<T>(0, 0, default!);
    }

    /// <summary>
    /// One cell of an EyeCirclePanel; the panel tells cells apart by reference.
    /// </summary>
    public class EyeCircleCell
    {
        private readonly EyeCirclePanel? Panel;

        public EyeCircleCell(EyeCirclePanel? panel, int x, int y)
        {
            Panel = panel;
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }

        public static EyeCircleCell Empty { get; } = new EyeCircleCell(null, -1, -1);

        public void OnPanelMouseDown(MouseEventArgs args)
        {
            Panel?.OnPanelMouseDown(this);
        }
    }

    public static class EyeCircleControl
    {
        /// <summary>
        /// The glyph shown for a cell type; Empty shows nothing.
        /// </summary>
        public static string TypeToCharacter(EyeCircleType type) => type switch
        {
            EyeCircleType.Open => "\u25CB",
            EyeCircleType.Closed => "\u25CF",
            EyeCircleType.Mixed => "\u25D0",
            EyeCircleType.NormalRight => "\u25D1",
            _ => string.Empty
        };
    }

    public class CircleSelectionChangedEventArgs : RoutedEventArgs
    {
        public CircleSelectionChangedEventArgs(object originalSource, int x, int y) : base(originalSource)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
    }
}
