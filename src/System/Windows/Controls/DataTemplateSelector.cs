namespace System.Windows.Controls
{
    /// <summary>
    /// Base of the selectors an app names in a TemplateSelector resource; created by reflection
    /// through a parameterless constructor.
    /// </summary>
    public class DataTemplateSelector
    {
        /// <summary>
        /// Returns the template for the item, or null when the selector has none.
        /// </summary>
        public virtual DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }
    }
}
