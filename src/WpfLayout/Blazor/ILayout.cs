using Microsoft.AspNetCore.Components;
using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    public interface ILayout
    {
        void SetParent(ILayoutParent parent);

        /// <summary>
        /// Gets onwer Window
        /// </summary>
        ILayoutParent Parent { get; }

        object DataContext { get; }

        /// <summary>
        /// gets the panel where all the contents are located
        /// </summary>
        System.Windows.Controls.Panel RootPanel { get; }

        /// <summary>
        /// Same signature as ILayoutSource.FindChildByName. It is declared again because ILayout
        /// does not extend ILayoutSource.
        /// </summary>
        bool FindChildByName(string name, out System.Windows.FrameworkElement child);
    }
}
