using System;
using WpfLayout.Blazor;

namespace System.Windows.Data
{
    /// <summary>
    /// Similar to Wpf Binding-errors.
    /// </summary>
    public class BindingException : Exception
    {
        /// <summary>
        /// Carries only a message, with no inner exception.
        /// </summary>
        public BindingException(string message) : base(message)
        {
        }
    }
}
