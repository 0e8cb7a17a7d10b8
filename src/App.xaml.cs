/*
 * On startup, after base startup, sets up logging to the configured log file, then initializes the
 * product registry.
 */
using System.Windows;

namespace AscentInstaller
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Logger.Initialize(AscentInstaller.Properties.Settings.Default.logfile);
            ProductRegistry.Initialize();
        }
    }
}
