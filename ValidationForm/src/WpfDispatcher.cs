/*
 * Creates a WPF Application when none exists yet, set to shut down only explicitly so that closing
 * its windows does not end it.
 */
using System.Windows;

namespace ValidationForm
{
    public class WpfDispatcher
    {
        public static void Initialize()
        {
            if (Application.Current == null)
            {
                // create the Application object
                Application app = new Application();
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }
        }
    }
}
