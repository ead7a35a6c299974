/*
 * Keeps the command-line arguments given at startup in Parameters before the base startup runs.
 */
using System.Windows;

namespace ControlServiceUI
{
    public partial class App : Application
    {
        public string[]? Parameters { get; set; }
        protected override void OnStartup(StartupEventArgs e)
        {
            Parameters = e.Args;
            base.OnStartup(e);
        }
    }
}
