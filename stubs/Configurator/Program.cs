// Stands in for the configurator host program: a window that shows the server port and the mode it was started with.
using System;
using System.Linq;
using System.Windows.Forms;
using Strings = Localization.Strings;

namespace Configurator
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string port = args.FirstOrDefault(t => t.StartsWith("/port:"))?.Substring("/port:".Length);
            string mode = args.Contains("/license") ? Strings.Configurator.StartParameters.LicenseMode : Strings.Configurator.StartParameters.SettingsMode;
            var text = new Label
            {
                Text = Strings.Configurator.StartParameters.Port + port + Environment.NewLine + mode,
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
            };
            var form = new Form { Text = Strings.PridaFen.MainWindow.RunConfigurator, Width = 360, Height = 140 };
            form.Controls.Add(text);
            Application.Run(form);
        }
    }
}
