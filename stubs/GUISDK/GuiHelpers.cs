// Replaces the SDK's GUI helpers: tablet workaround, title, message boxes, configurator launch, theme brushes.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Gardalor.Common;

namespace Gardalor.GUI
{
    public static class SensorScreenHelper
    {
        /// <summary>
        /// Disables WPF's real-time stylus support by removing every tablet device from the stylus logic.
        /// </summary>
        public static void FixWpfTabletSupportProblems()
        {
            TabletDeviceCollection devices = Tablet.TabletDevices;
            if (devices.Count == 0)
            {
                return;
            }

            object stylusLogic = typeof(InputManager).InvokeMember("StylusLogic",
                BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null, InputManager.Current, null);
            if (stylusLogic == null)
            {
                return;
            }

            while (devices.Count > 0)
            {
                stylusLogic.GetType().InvokeMember("OnTabletRemoved",
                    BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null, stylusLogic, new object[] { (uint)0 });
            }
        }
    }

    public static class VersionProvider
    {
        public static string GetVersion()
        {
            return Assembly.GetEntryAssembly()?.GetName().Version.ToString();
        }
    }

    public static class WindowTitleFormatter
    {
        public static string Format(string version, string name)
        {
            return name + " " + version;
        }
    }

    public static class GUIcommon
    {
        public static bool ConfirmDlg(Window owner, string text)
        {
            return MessageBox.Show(owner, text, owner.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public static void ShowInfo(Window owner, string text)
        {
            MessageBox.Show(owner, text, owner.Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowInfo(string text)
        {
            MessageBox.Show(text, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static bool ActivateMainWindowOfProcess(string exeName)
        {
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName));
            Process process = processes.FirstOrDefault(t => t.MainWindowHandle != IntPtr.Zero);
            if (process != null)
            {
                ShowWindow(process.MainWindowHandle, SwRestore);
                SetForegroundWindow(process.MainWindowHandle);
            }

            foreach (Process other in processes)
            {
                other.Dispose();
            }

            return process != null;
        }

        private const int SwRestore = 9;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);
    }

    public sealed class ExternalConfiguratorLauncher
    {
        public bool TryStartConfigurator(int port, bool isNeedLicense)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceFileNames.ConfiguratorExeName);
                Process.Start(path, "/port:" + port + (isNeedLicense ? " /license" : string.Empty))?.Dispose();
                return true;
            }
            catch (Exception e)
            {
                LogManager.LogError(e, "Не удалось запустить конфигуратор");
                return false;
            }
        }
    }
}

namespace GUISDK.Themes
{
    public static class StyleDictionary
    {
        public static readonly Brush YellowBrush = Brushes.Gold;
    }
}

namespace Gardalor.SDK.BasePlugins
{
    public static class SDKCommon
    {
        public const DispatcherPriority DefaultPluginDispatcherPriority = DispatcherPriority.Normal;
    }
}
