using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    public static class SelectorTools
    {
        /// <summary>
        /// Finds the element whose ElementName is name: the root itself, or below it through
        /// layout sources and panel children.
        /// </summary>
        public static bool FindChildByName(FrameworkElement root, string name, out FrameworkElement? child)
        {
            if (root.ElementName == name)
            {
                child = root;
                return true;
            }

            if (root is ILayoutSource layoutSource && layoutSource.FindChildByName(name, out child))
                return true;

            if (root is Panel panel)
            {
                foreach (var panelChild in panel.Children)
                {
                    if (FindChildByName(panelChild, name, out child))
                        return true;
                }
            }

            child = null;
            return false;
        }
    }
}
