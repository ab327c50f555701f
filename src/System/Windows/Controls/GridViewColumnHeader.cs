/*
 * Lets a column header act as a dependency object by taking its DataContext and Parent from the
 * list view that owns the column.
 */
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    public class GridViewColumnHeader : DependencyObject
    {
        public GridViewColumnHeader(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumnHeaderRole Role { get; }

        public GridViewColumn Column { get; }

        // **************************************************

        public object DataContext => Column.ParentControl.DataContext;

        public override IFrameworkElementParent Parent
        {
            get
            {
                return Column?.ParentControl?.Parent;
            }
            set
            {
                // Parent is derived from the column, so assigning it throws.
                throw new InvalidOperationException();
            }
        }
    }
}
