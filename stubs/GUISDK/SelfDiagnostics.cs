// Replaces the SDK's self-diagnostics: the issues a window detects, the engine that keeps them, and their list in the window.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.SDK.BasePlugins;
using Gardalor.SelfDiagnostics.Issues;
using Strings = Localization.Strings;

namespace Gardalor.SelfDiagnostics.Issues
{
    public enum IssueCode
    {
        AbsentService,
        CantStartService,
    }

    public enum IssueStatus
    {
        Open,
        Resolved,
    }

    public class BaseIssue
    {
        public BaseIssue(IssueCode code)
        {
            Code = code;
        }

        public IssueCode Code { get; }

        public IssueStatus IssueStatus { get; internal set; }

        public string Text => Code == IssueCode.AbsentService ? Strings.GUI.SelfDiagnostics.AbsentService : Strings.GUI.SelfDiagnostics.CantStartService;
    }
}

namespace Gardalor.SelfDiagnostics.Engine
{
    public delegate void IssueDetectedHandler(BaseIssue issue);

    public interface IIssueDetector
    {
        event IssueDetectedHandler IssueHasBeenDetected;

        event IssueDetectedHandler IssueHasBeenResolvedItself;

        Dispatcher Dispatcher { get; }
    }

    public sealed class SelfDiagnostics : IDisposable
    {
        private const int CheckIntervalMs = 5000;
        private readonly string _connectionString;
        private readonly List<BaseIssue> _issues = new List<BaseIssue>();
        private Dispatcher _dispatcher;
        private Timer _timer;

        public SelfDiagnostics(ClientProxyBuilderResult clientProxy)
        {
            _connectionString = clientProxy.ConnectionString;
        }

        public event Action IssuesChanged;

        public IEnumerable<BaseIssue> Issues => _issues;

        public void AttachUiThread(IIssueDetector detector)
        {
            _dispatcher = detector.Dispatcher;
            detector.IssueHasBeenDetected += issue => OnUiThread(() => Add(issue));
            detector.IssueHasBeenResolvedItself += issue => OnUiThread(() => Resolve(t => t.Code == issue.Code));
        }

        public void Start()
        {
            _timer = new Timer(state => CheckServer(), null, CheckIntervalMs, CheckIntervalMs);
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        private void CheckServer()
        {
            if (!(ServerRequestSender.Execute(new ServerInfoRequest(_connectionString)) is ServerConnectionException))
            {
                OnUiThread(() => Resolve(t => true));
            }
        }

        private void OnUiThread(Action action)
        {
            _dispatcher?.BeginInvoke(action, SDKCommon.DefaultPluginDispatcherPriority);
        }

        private void Add(BaseIssue issue)
        {
            if (_issues.Any(t => t.Code == issue.Code && t.IssueStatus != IssueStatus.Resolved))
            {
                return;
            }

            _issues.Add(issue);
            IssuesChanged?.Invoke();
        }

        private void Resolve(Func<BaseIssue, bool> filter)
        {
            foreach (BaseIssue issue in _issues.Where(t => t.IssueStatus != IssueStatus.Resolved && filter(t)))
            {
                issue.IssueStatus = IssueStatus.Resolved;
            }

            IssuesChanged?.Invoke();
        }
    }
}

namespace Gardalor.GUI.SelfDiagnostics
{
    using Engine = Gardalor.SelfDiagnostics.Engine;

    public sealed class IssuesContainerViewModel : IDisposable
    {
        private readonly Engine.SelfDiagnostics _selfDiagnostics;
        private bool _isResolvedIssuesVisible;

        public IssuesContainerViewModel(Engine.SelfDiagnostics selfDiagnostics)
        {
            _selfDiagnostics = selfDiagnostics;
            _selfDiagnostics.IssuesChanged += Refresh;
            Refresh();
        }

        public ObservableCollection<BaseIssue> Issues { get; } = new ObservableCollection<BaseIssue>();

        public bool IsResolvedIssuesVisible
        {
            get => _isResolvedIssuesVisible;
            set
            {
                _isResolvedIssuesVisible = value;
                Refresh();
            }
        }

        public void Dispose()
        {
            _selfDiagnostics.IssuesChanged -= Refresh;
        }

        private void Refresh()
        {
            Issues.Clear();
            foreach (BaseIssue issue in _selfDiagnostics.Issues.Where(t => IsResolvedIssuesVisible || t.IssueStatus != IssueStatus.Resolved))
            {
                Issues.Add(issue);
            }
        }
    }

    public class IssuesContainerControl : UserControl
    {
        public IssuesContainerControl()
        {
            var list = new ItemsControl { DisplayMemberPath = nameof(BaseIssue.Text) };
            list.SetBinding(ItemsControl.ItemsSourceProperty, nameof(IssuesContainerViewModel.Issues));
            Content = list;
        }
    }
}
