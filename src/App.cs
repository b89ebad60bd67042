/*
 * Starts the WPF application by running the tablet-support call, then passing PridaFenModule and a
 * new PridaFenConstructor to _hADvzYPDYavQJyD4QUOnr7HXt2C and calling a method on what that
 * returns. PridaFenModule registers a SingleServerConfigReader under ISingleServerConfigReader,
 * and PridaFenConstructor.Construct resolves that interface to build MainWindow. Run shows the
 * window, and Release disposes it; both need Construct to have run first.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using System.Windows;

namespace PrineBex
{
    public partial class App : Application
    {
        /// <summary>
        /// Entry point wired from App.xaml's Startup attribute; builds the module graph and hands
        /// control to PridaFenConstructor.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Gardalor.GUI.SensorScreenHelper.FixWpfTabletSupportProblems();
            _hADvzYPDYavQJyD4QUOnr7HXt2C._4LZgiuuLLJXdX5tqI6byGN7lyft<PridaFenModule>(new PridaFenConstructor())._xNd1szSE2FNZUfDTVPWuM8x9nSc();
        }
    }

    /// <summary>
    /// A plain holder of public fields with no logic, so every holder of an instance sees the
    /// others' writes directly.
    /// </summary>
    internal sealed class ServerState
    {
        public bool IsRunning;
        public bool IsAvailable;
        public bool WasAvailableAtleastOnce;
        public ServerInfo ServerInfo;
    }

    internal class PridaFenConstructor : _qlBaqWoEVAVH2WZL5dolBUgoo6K
    {
        /// <summary>
        /// Stays null until Construct assigns it.
        /// </summary>
        private MainWindow _mainWindow;

        public void Construct(_hBt1Vhb40848Bmm4EdCs4KiaH5P serviceLocator)
        {
            // The reader is resolved here, so PridaFenModule must already have registered it.
            _mainWindow = new MainWindow(serviceLocator._kaUVJumxgUSoHOwNPLui7u0nTFe<ISingleServerConfigReader>());
        }

        public void Run(_Bwkp3zAiNenZyTlErRVdqYTwPQE appTerminator)
        {
            // Show returns at once, so Run does not wait for the window to close.
            _mainWindow.Show();
        }

        public void Release()
        {
            // Throws NullReferenceException if Construct was never called.
            _mainWindow.Dispose();
        }
    }

    internal class PridaFenModule : _7FrCMdPWuHLz8pDBtRJs3ffESb5
    {
        public override void RegisterSubModules(_z2q7fD0a2i7EH0b48vK2MEXVjMd moduleRegistrator, _igoK7zr5AmVCorS3vJyFHcpU3SE environment)
        {
            moduleRegistrator._PzQA3rSkqvsRApA068wrwyW8vvk<_5alSkwuYT0Tpe2T94hDnL90qODd>();
        }

        public override void RegisterServices(_05Rs5A4l0T40gfNcasbn8zj05hn serviceRegistrator, _igoK7zr5AmVCorS3vJyFHcpU3SE environment)
        {
            // The reader is created here, at registration time, before anything resolves it.
            serviceRegistrator._pkKAmaMW4bTUjCDHBvCfd1lOLrB<ISingleServerConfigReader>(new SingleServerConfigReader());
        }
    }
}
