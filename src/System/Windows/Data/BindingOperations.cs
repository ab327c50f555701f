/*
 * Exposes one shared sentinel object, creatable only inside its class, as DisconnectedSource.
 */
namespace System.Windows.Data
{
    public class BindingOperations
    {
        private BindingOperations()
        {
        }

        public static object DisconnectedSource 
        { 
            get; 
        } = new BindingOperations();
    }
}
