using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.Common;
using Gardalor.GUI;
using Gardalor.GUI.Authentication;
using Gardalor.GUI.SelfDiagnostics;
using Gardalor.SDK.BasePlugins;
using Gardalor.SelfDiagnostics.Engine;
using Gardalor.SelfDiagnostics.Issues;
using Gardalor.Util;
using GUISDK.Themes;
using Strings = Localization.Strings;
using WpfMediaBrushes = System.Windows.Media.Brushes;
using WpfVisibility = System.Windows.Visibility;

namespace PrineBex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAuthenticationOwner, ICredentialsAuthorizer, IIssueDetector, IDisposable
    {
        /// <summary>
        /// The order matters. The service name must be read before InitializeMutex, because it is
        /// part of the mutex name, and the mutex check runs before any UI is built, so a second
        /// instance can exit early. The window ends hidden in the tray with the "getting data" text
        /// until the first poll arrives.
        /// </summary>
        public MainWindow(ISingleServerConfigReader singleServerConfigReader)
        {
            _singleServerConfigReader = singleServerConfigReader;

            _serviceSearchName = GetServiceSearchName();

            InitializeMutex();

            InitializeComponent();

            Title = WindowTitleFormatter.Format(VersionProvider.GetVersion(), Strings.PridaFen.MainWindow.ProgramName);

            // UI-thread exceptions are logged and marked handled, so they do not end the process.
            // Exceptions on other threads are only logged.
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Cancellation is requested only from Window_Closing. The worker's UpdateStatus calls
            // go through Dispatcher.Invoke, so they run only when the UI thread processes its
            // queue.
            _refreshWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _refreshWorker.DoWork += refreshWorker_DoWork;
            _refreshWorker.RunWorkerAsync();

            // The balloon text and tooltip start empty and are filled by DisableWindow and
            // ShowBalloonIfTextChanged.
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                BalloonTipTitle = Strings.SystemTray.ToolTipHint,
                BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info,
                BalloonTipText = "",
                Text = "",
                Icon = Properties.Resources.Brirarel,
                Visible = true,
            };
            _notifyIcon.MouseClick += notifyIcon_MouseClick;
            InitContextMenu();

            StateChanged += OnStateChanged;

            TryGetConnectionParametersResult connParams =
                ConnectionParametersProvider.TryGetConnectionParameters(_singleServerConfigReader);
            // Without connection parameters there is no self-diagnostics object or issues view
            // model. Code that uses _selfDiagnostics checks it for null.
            if (connParams == null)
            {
                LogManager.GetLogger("SelfDiagnostics").LogError("Не удалось создать параметры для подключения к серверу");
            }
            else
            {
                // Self-diagnostics gets a client proxy built from the same config reader and is
                // started at once. Its issue list is later read by UpdateStatus to choose the
                // yellow "has issues" state.
                ClientProxyBuilderResult cpbResult = ClientProxyBuilder.Create(connParams, _singleServerConfigReader);

                _selfDiagnostics = new SelfDiagnostics(cpbResult);
                _selfDiagnostics.Start();

                _selfDiagnostics.AttachUiThread(this);
                _issuesContainerViewModel = new IssuesContainerViewModel(_selfDiagnostics)
                {
                    IsResolvedIssuesVisible = false,
                };
                // The issues panel binds to this view model, and resolved issues are filtered out
                // of it.
                StatusInfoNotificationControl.DataContext = _issuesContainerViewModel;
            }

            HideStatusWindow();
            DisableWindow();
        }

        public void Dispose()
        {
            // Only the self-diagnostics is released here. The view model, the mutex and the tray
            // icon are released in Window_Closed and Window_Closing.
            _selfDiagnostics?.Dispose();
        }

        /// <summary>
        /// Raised through OnDetectedIssue. This happens from the polling thread when the service is
        /// missing (on every poll), and from StartServer when the service cannot be started.
        /// </summary>
        public event IssueDetectedHandler IssueHasBeenDetected;

        public event IssueDetectedHandler IssueHasBeenResolvedItself;

        /// <summary>
        /// Holds the latest status text so that it can be applied after the window is restored from
        /// minimized.
        /// </summary>
        private string _cachedServerStateText = string.Empty;

        /// <summary>
        /// Updates to the text are deferred while the window is minimized, and this handler applies
        /// the cached text once the window leaves that state. The sender check keeps it from
        /// running for any object other than a Window.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            if (!(sender is Window window) || window.WindowState == WindowState.Minimized)
            {
                return;
            }

            ServerStatusTextBlock.Text = _cachedServerStateText;
        }

        /// <summary>
        /// The cache is always updated, but the text block is written only when the window is not
        /// minimized. OnStateChanged catches up later.
        /// </summary>
        private void UpdateServerStateText(string newState)
        {
            _cachedServerStateText = newState;
            if (WindowState == WindowState.Minimized)
            {
                return;
            }

            ServerStatusTextBlock.Text = _cachedServerStateText;
        }

        /// <summary>
        /// Returns the first line of the search file when that file exists and the line is not
        /// empty. A missing file, an empty first line or any read error falls back to
        /// DefaultServiceName. The result is used both as the service name and as the suffix of the
        /// mutex name.
        /// </summary>
        private string GetServiceSearchName()
        {
            string result = DefaultServiceName;
            try
            {
                string searchfile = ResourceFileNames.DEFAULT_SERVICE_SEARCH_FILE;
                if (File.Exists(searchfile))
                {
                    using (var sr = new StreamReader(searchfile, Encoding.UTF8))
                    {
                        result = sr.ReadLine();
                        if (string.IsNullOrEmpty(result))
                            result = DefaultServiceName;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.LogError(e, "");
            }

            return result;
        }

        /// <summary>
        /// Builds the tray menu with three entries: Show, a separator (the "-" caption) and Close.
        /// Close asks for confirmation and sets _canClose, which is the only way Window_Closing
        /// lets the window actually close.
        /// </summary>
        private void InitContextMenu()
        {
            var notifyIconMenu = new System.Windows.Forms.ContextMenu();

            var menuItem = new System.Windows.Forms.MenuItem(Strings.PridaFen.MainWindow.MenuItemShow);
            menuItem.Click += (e, args) => ShowStatusWindow();

            notifyIconMenu.MenuItems.Add(menuItem);

            menuItem = new System.Windows.Forms.MenuItem("-");
            notifyIconMenu.MenuItems.Add(menuItem);

            menuItem = new System.Windows.Forms.MenuItem(Strings.PridaFen.MainWindow.MenuItemClose);
            menuItem.Click += (e, args) =>
            {
                if (GUIcommon.ConfirmDlg(this, Strings.PridaFen.MainWindow.ConfirmDlgText))
                {
                    _canClose = true;
                    Close();
                }
            };
            notifyIconMenu.MenuItems.Add(menuItem);

            _notifyIcon.ContextMenu = notifyIconMenu;
        }

        /// <summary>
        /// Creates the named mutex without owning it. createdNew is false when another instance
        /// already holds a handle with that name. In that case the loop releases its own handle,
        /// waits 500 ms and opens the mutex again, up to MaxServerDownCounter (10) times, which is
        /// about 5 seconds. If the name is still taken, the process exits. Any unexpected exception
        /// is logged and startup continues. The handle stays in _mutex for the life of the process,
        /// so the name stays taken.
        /// </summary>
        private void InitializeMutex()
        {
            try
            {
                _mutex = new Mutex(false, "PridaFen" + _serviceSearchName, out bool createdNew);
                if (!createdNew)
                {
                    if (_mutex != null)
                    {
                        LogManager.LogDebug(
                            "mutex занят, производим ожидание.");
                        try
                        {
                            for (int i = 0; i < MaxServerDownCounter; i++)
                            {
                                if (_mutex != null)
                                {
                                    // The handle is released before each retry, so that this
                                    // instance's own handle does not keep the named mutex alive.
                                    _mutex.Dispose();
                                }

                                ThreadUtils.SleepSmart(500);

                                _mutex = new Mutex(false, "PridaFen" + _serviceSearchName, out createdNew);
                                if (_mutex != null && createdNew)
                                {
                                    break;
                                }
                            }

                            if (_mutex != null && createdNew)
                            {
                                LogManager.LogDebug(
                                    "mutex освободился, запускаем приложение.");
                            }
                            else
                            {
                                LogManager.LogInfo(
                                    "mutex не освободился, завершаем приложение.");
                                Environment.Exit(0);
                            }
                        }
                        catch (AbandonedMutexException)
                        {
                            LogManager.LogInfo(
                                "mutex освободился (ожидание закончилось вследствие освобождения семафора), запускаем приложение.");
                        }
                    }
                    else
                    {
                        LogManager.LogInfo(
                            "mutex не проинициализировался, завершаем приложение.");
                        Environment.Exit(0);
                    }
                }
                else
                {
                    LogManager.LogDebug(
                        "mutex свободен, запускаем приложение.");
                }
            }
            catch (Exception e)
            {
                LogManager.LogError(e, "Ошибка при проверке mutex, все равно запускаем приложение.");
            }
        }


        /// <summary>
        /// Only the left button opens the window. The right button is left to the context menu.
        /// </summary>
        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            ShowStatusWindow();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogManager.LogError(e.ExceptionObject as Exception, "");
        }

        private void Current_DispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            LogManager.LogError(e.Exception, "");
            e.Handled = true;
        }

        /// <summary>
        /// Puts the UI into a neutral "getting data" state. It disables Start and Stop, hides
        /// Unblock and clears _currentState, so the next polled state is always treated as new and
        /// fully applied.
        /// </summary>
        private void DisableWindow()
        {
            UpdateServerStateText(Strings.PridaFen.MainWindow.ProcessOfGettingData);
            _notifyIcon.Text = _cachedServerStateText;
            bStart.IsEnabled = false;
            bStop.IsEnabled = false;
            bUnblock.Visibility = WpfVisibility.Hidden;
            _currentState = null;
        }

        /// <summary>
        /// Applies one polled state on the UI thread. A pending skip drops this state once, and a
        /// state equal to the last applied one changes nothing. When the server runs but does not
        /// answer, only the stuck-server counters change. Otherwise the buttons, the status text,
        /// the indicators and the balloon are refreshed.
        /// </summary>
        private void UpdateStatus(ServerState state)
        {
            if (_skipOneUpdate)
            {
                _skipOneUpdate = false;
                return;
            }

            if (_currentState == state)
            {
                return;
            }

            _currentState = state;

            ServerInfo serverInfo = state.ServerInfo;

            // The chain evaluates serverInfo.IsAvailable() only after IsRunning and IsAvailable
            // hold. UpdateServerState sets IsAvailable true only together with a non-null
            // ServerInfo.
            UiServerStatus uiServerStatus = state.IsRunning && state.IsAvailable && serverInfo.IsAvailable() ? UiServerStatus.RunningAndCorrect : UiServerStatus.Corrupted;

            // Any unresolved self-diagnostics issue turns a green status into yellow. It never
            // changes a red one.
            if (_selfDiagnostics != null && _selfDiagnostics.Issues.Any(t => t.IssueStatus != IssueStatus.Resolved) && uiServerStatus == UiServerStatus.RunningAndCorrect)
                uiServerStatus = UiServerStatus.RunningAndHasIssues;

            // The brush is set only when the computed status changes. The initial Undefined value
            // makes the first computed status always get drawn.
            if (_uiServerStatus != uiServerStatus)
            {
                _uiServerStatus = uiServerStatus;
                SetServerStatusIndicator(uiServerStatus);
            }

            // A state that is running but unreachable counts toward a forced reset, at 5 seconds
            // per poll. A server that has answered at least once is killed after more than 120
            // such polls (about 10 minutes). A server that never answered is killed after more
            // than 2160 polls (about 3 hours). The state itself is not shown, and the method
            // returns.
            if (state.IsRunning && !state.IsAvailable)
            {
                if (state.WasAvailableAtleastOnce)
                {
                    _notAvailableCounterWithOnceAvailable++;
                }

                _notAvailableCounterWithoutOnceAvailable++;

                if (_notAvailableCounterWithOnceAvailable > MaxNotAvailableCounterWithOnceAvailable
                    || _notAvailableCounterWithoutOnceAvailable > MaxNotAvailableCounterWithoutOnceAvailable)
                {
                    LogManager.GetLogger().LogInfo(
                        "%%% Производится сброс процесса сервера по причине долгого отсутствия доступа для клиентских подключений.");

                    // All matching processes are killed first, and then each one gets up to 60
                    // seconds to exit before its handle is disposed. After that the window shows
                    // "getting data", the next poll result is skipped, and both counters start
                    // over.
                    Process[] ourProcesses =
                        _managedProcessService.TryGetBrirarelServerProcess(
                            new ProcessNameFilter(ServerPaths.BrirarelServerPath));

                    if (ourProcesses != null)
                    {
                        foreach (Process proc in ourProcesses)
                        {
                            proc.Kill();
                        }

                        foreach (Process ourProcess in ourProcesses)
                        {
                            ourProcess.WaitForExit(60000);
                            ourProcess.Dispose();
                        }
                    }

                    DisableWindow();
                    _skipOneUpdate = true;
                    _notAvailableCounterWithOnceAvailable = 0;
                    _notAvailableCounterWithoutOnceAvailable = 0;
                }

                return;
            }

            // Any reachable or stopped state breaks the run of unreachable polls, so both counters
            // restart from zero.
            _notAvailableCounterWithOnceAvailable = 0;
            _notAvailableCounterWithoutOnceAvailable = 0;

            bStart.IsEnabled = !state.IsRunning;
            bStop.IsEnabled = state.IsRunning;
            bUnblock.Visibility = WpfVisibility.Hidden;
            if (!state.IsRunning)
            {
                UpdateServerStateText(Strings.PridaFen.MainWindow.ServerIsStopped);
                _newBalloonText = _cachedServerStateText;

                tbArcOverload.Fill = WpfMediaBrushes.LimeGreen;
                tbArcOverloadPanel.Visibility = WpfVisibility.Hidden;
            }
            else
            {
                // This branch is reached only when the server is running and reachable, so
                // serverInfo is not null here.
                var serverStateText = serverInfo.GetServerStateText();
                var balloonText = serverInfo.GetBalloonText();


                // For a Correct server with unresolved issues, the balloon shows the issues
                // message in place of the server's own text.
                if (serverInfo.ServerState == ServerStates.Correct && _selfDiagnostics != null && _selfDiagnostics.Issues.Any(t => t.IssueStatus != IssueStatus.Resolved))
                {
                    balloonText = Strings.GUI.SelfDiagnostics.ServerHasIssuesStatus;
                }

                SetBalloonText(balloonText);
                SetArchiveOverloadIndicator(serverInfo);
                UpdateServerStateText(serverStateText);
            }

            SetConfiguratorButtonMode(state);

            ShowBalloonIfTextChanged();
        }

        /// <summary>
        /// The configurator button switches to "install licence" only when the server reports
        /// NeedLicense. A null ServerInfo gives false through the null-conditional, which keeps the
        /// normal caption.
        /// </summary>
        private void SetConfiguratorButtonMode(ServerState state)
        {
            var serverInfo = state.ServerInfo;
            var isNeedLicence = serverInfo?.ServerState == ServerStates.NeedLicense;
            BConfiguratorTextBlock.Text = !isNeedLicence ? Strings.PridaFen.MainWindow.RunConfigurator : Strings.PridaFen.MainWindow.InstallLicence;
            BConfigurator.ToolTip = !isNeedLicence ? Strings.PridaFen.MainWindow.RunConfiguratorTooltip : Strings.PridaFen.MainWindow.InstallLicenceTooltip;
        }

        /// <summary>
        /// Null or empty text is ignored, so the previous pending balloon text is kept.
        /// </summary>
        private void SetBalloonText(string balloonText)
        {
            if (string.IsNullOrEmpty(balloonText))
            {
                return;
            }

            _newBalloonText = balloonText;
        }

        /// <summary>
        /// A balloon appears only when the pending text differs from the last one shown, so a
        /// repeated state does not pop it up again. The tray tooltip follows the balloon text,
        /// except while the status is RunningAndHasIssues.
        /// </summary>
        private void ShowBalloonIfTextChanged()
        {
            if (_newBalloonText == _curBalloonText)
            {
                return;
            }

            _notifyIcon.BalloonTipText = _newBalloonText;
            _notifyIcon.ShowBalloonTip(1000);

            if (_uiServerStatus != UiServerStatus.RunningAndHasIssues)
            {
                _notifyIcon.Text = _newBalloonText;
            }

            _curBalloonText = _newBalloonText;
        }

        /// <summary>
        /// Maps the three computed statuses to green, red and yellow. Undefined is never passed in
        /// by UpdateStatus, and it would reach the throwing default.
        /// </summary>
        private void SetServerStatusIndicator(UiServerStatus uiServerStatus)
        {
            switch (uiServerStatus)
            {
                case UiServerStatus.RunningAndCorrect:
                    ServerStatusImage.Fill = WpfMediaBrushes.LimeGreen;
                    break;
                case UiServerStatus.Corrupted:
                    ServerStatusImage.Fill = WpfMediaBrushes.Red;
                    break;
                case UiServerStatus.RunningAndHasIssues:
                    ServerStatusImage.Fill = StyleDictionary.YellowBrush;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(uiServerStatus), uiServerStatus, null);
            }
        }

        /// <summary>
        /// The archive overload panel is shown only for a Correct server whose subsystems report
        /// overload. Every other case resets it to hidden and green. Unblock is only ever made
        /// visible here, for NeedUnblock, after UpdateStatus has hidden it.
        /// </summary>
        private void SetArchiveOverloadIndicator(ServerInfo serverInfo)
        {
            if (serverInfo.ServerState == ServerStates.Correct)
            {
                if (serverInfo.SubSystemStates.ArchiveOverload)
                {
                    tbArcOverload.Fill = WpfMediaBrushes.Red;
                    tbArcOverloadPanel.Visibility = WpfVisibility.Visible;
                }
                else
                {
                    tbArcOverload.Fill = WpfMediaBrushes.LimeGreen;
                    tbArcOverloadPanel.Visibility = WpfVisibility.Hidden;
                }
            }
            else
            {
                tbArcOverloadPanel.Visibility = WpfVisibility.Hidden;
                tbArcOverload.Fill = WpfMediaBrushes.LimeGreen;
            }

            if (serverInfo.ServerState == ServerStates.NeedUnblock)
            {
                bUnblock.Visibility = WpfVisibility.Visible;
            }
        }

        /// <summary>
        /// Static because it reads the static config reader. Any exception while reading the
        /// configuration is logged, and port 8080 is returned instead.
        /// </summary>
        private static int GetServerPort()
        {
            try
            {
                return _singleServerConfigReader.GetServerPort();
            }
            catch (Exception e)
            {
                LogManager.LogError(e, "Ошибка при загрузке серверной конфигурации.");
            }

            return 8080;
        }

        /// <summary>
        /// Runs on the worker thread until cancellation. Each cycle builds a state, then waits
        /// synchronously while UpdateStatus applies it on the UI thread, then sleeps
        /// AskInfoInterval (5 seconds). An exception in one cycle is logged and the loop goes on.
        /// </summary>
        private void refreshWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (!_refreshWorker.CancellationPending)
                {
                    try
                    {
                        ServerState serverState = UpdateServerState();
                        Dispatcher.Invoke(new Action<ServerState>(UpdateStatus), SDKCommon.DefaultPluginDispatcherPriority, serverState);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError(ex, "");
                    }

                    ThreadUtils.SleepSmart(AskInfoInterval);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex, "");
            }
        }

        /// <summary>
        /// Builds one snapshot. IsRunning comes from the process list or from the service status,
        /// and IsAvailable comes from a server-info request on the local port. Licence and
        /// corrupted-archive errors still count as available, with a synthetic ServerInfoEx
        /// carrying that state. A StopPending service yields a not-running state, and the next
        /// UpdateStatus is skipped. WasAvailableAtleastOnce is carried over from _currentState,
        /// which DisableWindow clears.
        /// </summary>
        private ServerState UpdateServerState()
        {
            var result = new ServerState();

            bool hasOurProcesses = IsHasOurProcess();
            if (!hasOurProcesses)
            {
                result.IsRunning = false;

                // Auto-restart is armed only after the server has been seen running, because
                // _isServerManuallyStopped starts true and is set again by StopServer. After more
                // than 10 polls in a row with no process (about 55 seconds), StartServer is
                // invoked on the UI thread on every poll, until a running process or service
                // resets the counter.
                if (!_isServerManuallyStopped)
                {
                    _serverDownCounter++;
                    if (_serverDownCounter > MaxServerDownCounter)
                    {
                        try
                        {
                            // StartServer rethrows on failure. The exception comes back through
                            // Dispatcher.Invoke and is logged here, so polling continues.
                            Dispatcher.Invoke(new Action(StartServer), SDKCommon.DefaultPluginDispatcherPriority);
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogError(ex, "");
                        }
                    }
                }
            }


            using ServiceController sc = new ServiceController(_serviceSearchName);
            // A missing service raises AbsentService on every poll. The state stays not running.
            bool hasService = HasServiceInSystem(sc);
            if (!hasService)
                OnDetectedIssue(new BaseIssue(IssueCode.AbsentService));

            if (hasService &&
                (hasOurProcesses || sc.Status == ServiceControllerStatus.Running))
            {
                if (sc.Status != ServiceControllerStatus.StopPending)
                {
                    _isServerManuallyStopped = false;
                    _serverDownCounter = 0;
                    result.IsRunning = true;
                    result.IsAvailable = true;

                    try
                    {
                        // A null reply means the server could not be reached. The other outcomes
                        // are mapped by the catch clauses below.
                        ServerInfo serverInfo = (ServerInfo)ServerRequestSender.Ask(
                            new ServerInfoRequest(ConnectionStringBuilder.GetConnectionString("127.0.0.1", GetServerPort())));
                        result.ServerInfo = serverInfo;

                        if (serverInfo == null)
                        {
                            result.IsAvailable = false;
                        }
                    }
                    catch (ServerLicenseException)
                    {
                        //Нужна активация ключа
                        result.ServerInfo = new ServerInfoEx { ServerState = ServerStates.NeedLicense };
                    }
                    catch (ServerArchiveFilesCorrupted)
                    {
                        result.ServerInfo = new ServerInfoEx { ServerState = ServerStates.ArchiveFilesCorrupted };
                    }
                    catch (ServerConnectionException)
                    {
                        result.IsAvailable = false;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError(ex, "");
                        result.IsAvailable = false;
                    }
                }
                else
                {
                    _skipOneUpdate = true;
                }
            }

            result.WasAvailableAtleastOnce = result.IsAvailable ||
                                             _currentState != null && _currentState.WasAvailableAtleastOnce;

            return result;
        }


        /// <summary>
        /// Only the count of matching processes matters here, so every returned handle is disposed
        /// at once.
        /// </summary>
        private bool IsHasOurProcess()
        {
            Process[] ourProcesses =
                _managedProcessService.TryGetBrirarelServerProcess(
                    new ProcessNameFilter(ServerPaths.BrirarelServerPath));

            var hasOurProcesses = ourProcesses != null && ourProcesses.Length > 0;
            if (ourProcesses != null)
            {
                //Для запущенных клиентских процессов сервера вызываем Dispose.
                foreach (Process brirarelServerExeProcess in ourProcesses)
                {
                    brirarelServerExeProcess.Dispose();
                }
            }

            return hasOurProcesses;
        }

        /// <summary>
        /// Closing from the window frame only hides it to the tray. A real close, allowed by the
        /// tray menu through _canClose, stops the poll loop and removes the tray icon before the
        /// window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_canClose)
            {
                _refreshWorker.CancelAsync();
                _notifyIcon.Dispose();
            }
            else
            {
                HideStatusWindow();
            }

            e.Cancel = !_canClose;
        }

        /// <summary>
        /// Runs on the UI thread. It asks the service to stop, then polls every 100 ms until no
        /// matching process is left, pumping Windows Forms messages between checks so the UI keeps
        /// responding. Setting _isServerManuallyStopped at the end keeps the poll loop from
        /// restarting the server.
        /// </summary>
        private void StopServer()
        {
            DisableWindow();

            using ServiceController sc = new ServiceController(_serviceSearchName);
            if (sc.Status != ServiceControllerStatus.Stopped)
            {
                sc.Stop();
            }

            //Фильтр по имени процесса, чтобы сбросить наши процессы
            ProcessNameFilter ourNameFilter = new ProcessNameFilter(ServerPaths.BrirarelServerPath);
            Process[] brirarelServerProcessesOurs = _managedProcessService.TryGetBrirarelServerProcess(ourNameFilter);

            while (brirarelServerProcessesOurs is { Length: > 0 })
            {
                ThreadUtils.SleepSmart(100);
                System.Windows.Forms.Application.DoEvents();

                foreach (Process brirarelServerExeProcess in brirarelServerProcessesOurs)
                {
                    brirarelServerExeProcess.Dispose();
                }

                brirarelServerProcessesOurs = _managedProcessService.TryGetBrirarelServerProcess(ourNameFilter);
            }

            _isServerManuallyStopped = true;
        }

        /// <summary>
        /// Starts the service if it is not running and shows "getting data" until the next poll. On
        /// failure, it raises CantStartService and rethrows. From a button click, the exception
        /// reaches the dispatcher handler, which logs it.
        /// </summary>
        private void StartServer()
        {
            using ServiceController sc = new ServiceController(_serviceSearchName);
            try
            {
                if (sc.Status != ServiceControllerStatus.Running)
                    sc.Start();
                DisableWindow();
            }
            catch (Exception)
            {
                // выкидывание исключения, если не смогли стартануть службу
                var issue = new BaseIssue(IssueCode.CantStartService);

                OnDetectedIssue(issue);

                throw;
            }
        }

        private void bStart_Click(object sender, RoutedEventArgs e)
        {
            StartServer();
        }

        /// <summary>
        /// Servers in NeedLicense, NeedUnblock or ArchiveFilesCorrupted are stopped without login,
        /// and a NeedUnblock server is first sent an unblock request. Any other running server is
        /// stopped only after Authenticate succeeds, and Authenticate uses this window as its owner
        /// and calls back TryAuthorize.
        /// </summary>
        private void bStop_Click(object sender, RoutedEventArgs e)
        {
            if (_currentState.ServerInfo == null)
            {
                LogManager.GetLogger().LogInfo("Попытка остановить зависший сервер.");
            }

            if (_currentState == null || !_currentState.IsRunning || _currentState.ServerInfo == null)
            {
                return;
            }

            int serverPort = GetServerPort();

            if (_currentState.ServerInfo.ServerState == ServerStates.NeedUnblock)
            {
                ServerRequestSender.Execute(
                    new UnblockServerRequest(ConnectionStringBuilder.GetConnectionString("127.0.0.1", serverPort)));
            }

            if (_currentState.ServerInfo.ServerState == ServerStates.NeedLicense ||
                _currentState.ServerInfo.ServerState == ServerStates.NeedUnblock ||
                _currentState.ServerInfo.ServerState == ServerStates.ArchiveFilesCorrupted)
            {
                StopServer();
                return;
            }

            var serverName = ConnectionStringBuilder.GetConnectionString("127.0.0.1", serverPort);

            IAuthenticationService service = AuthenticationServiceFactory.Create();

            AuthCredentials credentials;
            AuthenticationInfo authenticationInfo = new AuthenticationInfo(Strings.Configurator.ConfigStorage.ServerNameClose, serverName);

            if (!service.Authenticate(this, this, authenticationInfo, out credentials))
            {
                return;
            }

            StopServer();
        }

        /// <summary>
        /// Called back during authentication. It loads the user from the server's database config
        /// under the given login, and accepts the user only when that user exists and their group
        /// has CanShutdown. Every refusal or error shows a message and returns false, so the stop
        /// is cancelled.
        /// </summary>
        public bool TryAuthorize(AuthCredentials credentials)
        {
            try
            {
                var provider = new ConfigProvider(ConnectionStringBuilder.GetConnectionString("127.0.0.1", GetServerPort()), credentials.Login, 30000);
                User user = provider.GetSingleUserConfig(ClientsConfigPriority.DataBase)
                    .GetAuthorizedUser(credentials.Login);

                if (user == null || !user.Group.CanShutdown)
                {
                    GUIcommon.ShowInfo(this, Strings.PridaFen.MainWindow.CurrentUserCantShutdown);
                    return false;
                }

                return true;
            }
            catch (ConfigProviderAuthException ex)
            {
                LogManager.LogError(ex, "Обнаружена ошибка при авторизации");
                GUIcommon.ShowInfo(this, Strings.Configurator.CamDiagnostic.ConnectionStatus.AuthorizedError);
                return false;
            }
            catch (ConfigProviderUserBlockedException)
            {
                GUIcommon.ShowInfo(Strings.ConfigStorage.Errors.UserBlocked);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex, "21r4gtfrehgtrhtr");
                GUIcommon.ShowInfo(this, Strings.Configurator.ConfigStorage.ErrorCheckUser);
                return false;
            }
        }
        /// <summary>
        /// Execute returns the failure as an exception object rather than throwing it. It is thrown
        /// here so that the catch clauses below map its type to a user message. On success, the
        /// window shows "getting data" until the next poll.
        /// </summary>
        private void bUnblock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Exception result = ServerRequestSender.Execute(
                    new UnblockServerRequest(ConnectionStringBuilder.GetConnectionString("127.0.0.1", GetServerPort())));

                if (result != null)
                {
                    throw result;
                }

                DisableWindow();
            }
            catch (ServerLicenseException)
            {
                GUIcommon.ShowInfo(this, Strings.Common.MsgIncorrectLicense);
            }
            catch (ServerNotConfiguredException)
            {
                GUIcommon.ShowInfo(this, Strings.Common.MsgNotConfigured);
            }
            catch (ServerNotAuthentificatedException)
            {
                GUIcommon.ShowInfo(this, Strings.Common.MsgWrongAuthentificate);
            }
            catch (ServerAccessDeniedException)
            {
                GUIcommon.ShowInfo(this, Strings.Common.MsgNotAuthorizated);
            }
            catch (ServerRequestErrorException invalidRequestException)
            {
                GUIcommon.ShowInfo(this, invalidRequestException.Message);
            }
            catch (ServerConnectionException)
            {
                GUIcommon.ShowInfo(this, Strings.Common.MsgServerUnavailable);
            }
            catch (ServerArchiveFilesCorrupted)
            {
                GUIcommon.ShowInfo(this, Strings.Common.MsgArchiveFilesCorrupted);
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex, "");
                GUIcommon.ShowInfo(this, Strings.Common.MsgServerUnavailable);
            }
        }

        /// <summary>
        /// Releases the view model, the self-diagnostics and the mutex, logging any failure. It
        /// then ends the process with exit code 0, which also ends the polling thread.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                _issuesContainerViewModel?.Dispose();
                _selfDiagnostics?.Dispose();

                _mutex?.Dispose();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex, "");
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// Reading Status fails when no service with that name exists. Any exception from it is
        /// taken to mean the service is absent.
        /// </summary>
        private static bool HasServiceInSystem(ServiceController serviceController)
        {
            var hasService = true;
            try
            {
                _ = serviceController.Status;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex, "no service detected");
                hasService = false;
            }
            return hasService;
        }

        /// <summary>
        /// If the configurator is already running, its window is brought forward and nothing is
        /// launched. Otherwise this window hides and the configurator starts in licence mode when
        /// the server needs a licence. The window comes back if the launch fails.
        /// </summary>
        private void BConfigurator_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GUIcommon.ActivateMainWindowOfProcess(ResourceFileNames.ConfiguratorExeName))
                {
                    return;
                }

                HideStatusWindow();

                int serverPort = GetServerPort();
                var externalConfiguratorLauncher = new ExternalConfiguratorLauncher();
                bool isNeedLicense = _currentState?.ServerInfo?.ServerState == ServerStates.NeedLicense;
                if (!externalConfiguratorLauncher.TryStartConfigurator(serverPort, isNeedLicense))
                {
                    ShowStatusWindow();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex, string.Empty);
            }
        }

        private void HideStatusWindow()
        {
            Hide();
        }

        /// <summary>
        /// The default path calls Show. Setting WindowState to Normal restores a minimized window,
        /// and that triggers OnStateChanged, which applies the cached status text.
        /// </summary>
        private void ShowStatusWindow(bool activateWindow = false)
        {
            if (activateWindow)
            {
                Visibility = WpfVisibility.Visible;
                Activate();
            }
            else
            {
                Show();
            }

            WindowState = WindowState.Normal;
        }

        private void OnDetectedIssue(BaseIssue e)
        {
            IssueHasBeenDetected?.Invoke(e);
        }

        /// <summary>
        /// Starts true, so no auto-restart happens before the server has been seen running once.
        /// </summary>
        private bool _isServerManuallyStopped = true;

        #region Fields
        /// <summary>
        /// Poll period in milliseconds. The counter limits below are counted in these 5-second
        /// polls.
        /// </summary>
        private const int AskInfoInterval = 5000;
        /// <summary>
        /// The last state applied by UpdateStatus. Null means nothing is applied yet, or the window
        /// was reset by DisableWindow.
        /// </summary>
        private ServerState _currentState;

        /// <summary>
        /// When set, the next UpdateStatus call does nothing except clear it.
        /// </summary>
        private bool _skipOneUpdate;
        //использую для того чтобы дождаться стартапа сервера
        private int _notAvailableCounterWithoutOnceAvailable;
        //использую для того чтобы зафиксить повисший сервер, который хотя бы однажды уходил в online
        private int _notAvailableCounterWithOnceAvailable;
        //Можно закрывать окно (только из трея работает)
        private bool _canClose;
        private readonly BackgroundWorker _refreshWorker;
        private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Consecutive polls with no server process while not manually stopped. It is reset when
        /// the server is seen running.
        /// </summary>
        private int _serverDownCounter;
        /// <summary>
        /// Used both as the auto-restart threshold in polls and as the number of mutex retries at
        /// startup.
        /// </summary>
        private const int MaxServerDownCounter = 10;
        // 3h
        private const int MaxNotAvailableCounterWithoutOnceAvailable = 2160;
        /// <summary>
        /// 120 polls of 5 seconds is about 10 minutes.
        /// </summary>
        private const int MaxNotAvailableCounterWithOnceAvailable = 120;
        /// <summary>
        /// The balloon text last shown, compared with _newBalloonText to avoid repeat balloons.
        /// </summary>
        private string _curBalloonText = "";
        private string _newBalloonText = "";
        private const string DefaultServiceName = "Brirarel Server";
        /// <summary>
        /// Set once in the constructor by GetServiceSearchName.
        /// </summary>
        private readonly string _serviceSearchName;
        private Mutex _mutex;
        private UiServerStatus _uiServerStatus = UiServerStatus.Undefined;
        private readonly IssuesContainerViewModel _issuesContainerViewModel;
        /// <summary>
        /// Static so that the static GetServerPort can use it. It is assigned in the constructor.
        /// </summary>
        private static ISingleServerConfigReader _singleServerConfigReader;

        /// <summary>
        /// Null when connection parameters could not be built. Every use checks for that.
        /// </summary>
        private readonly SelfDiagnostics _selfDiagnostics;

        private readonly Gardalor.GUI.MainWindow.Plugin.IManagedProcessService _managedProcessService = ProjectDependencyModule.Instance.ManagedProcessService;

        #endregion

    }
}
