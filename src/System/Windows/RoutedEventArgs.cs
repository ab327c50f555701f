namespace System.Windows
{
    /// <summary>
    /// Defines descriptive, strongly-typed state for <see cref="T:System.Windows.RoutedEvent" /> events that do not use event handler signatures that exactly match <see cref="T:System.Windows.RoutedEventHandler" />.
    /// </summary>
    public class RoutedEventArgs
    {
        /// <summary>
        /// The source is stored once and cannot be changed afterward; null is not rejected.
        /// </summary>
        public RoutedEventArgs(object originalSource)
        {
            OriginalSource = originalSource;
        }

        /// <summary>
        /// Gets the original reporting source as it was before any potential rerouting of the routed event.
        /// </summary>
        /// 
        /// <returns>
        /// The original reporting source as it was before any potential rerouting of the routed event.
        /// </returns>
        public object OriginalSource { get; }
    }
}
