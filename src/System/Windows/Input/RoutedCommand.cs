namespace System.Windows.Input
{
    /// <summary>
    /// A command named by its key; CommandBindingTree finds the CommandBinding of the same key.
    /// </summary>
    public class RoutedCommand
    {
        public RoutedCommand(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public class ExecutedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The parameter is kept by reference, so a handler may fill the object it is given.
        /// </summary>
        public ExecutedRoutedEventArgs(object originalSource, object parameter) : base(originalSource)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(object originalSource, string key) : base(originalSource)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public MouseButtonEventArgs(object originalSource) : base(originalSource)
        {
        }
    }
}
