namespace WpfLayout.Blazor
{
    /// <summary>
    /// Same signature as ILayout.FindChildByName. ILayout does not inherit this interface.
    /// </summary>
    public interface ILayoutSource
    {
        /// <summary>
        /// enumerates all child components
        /// </summary>
        /// <param name="name">child name</param>
        /// <param name="child">return a child</param>
        bool FindChildByName(string name, out System.Windows.FrameworkElement child);
    }
}
