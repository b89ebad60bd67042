// Replaces the SDK's start-up framework: modules, their services, and the constructor that the program hands in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.GUI.MainWindow.Plugin;

namespace Gardalor.GUI
{
    public static class _hADvzYPDYavQJyD4QUOnr7HXt2C
    {
        public static ModuleApplication<TModule> _4LZgiuuLLJXdX5tqI6byGN7lyft<TModule>(_qlBaqWoEVAVH2WZL5dolBUgoo6K constructor)
            where TModule : _7FrCMdPWuHLz8pDBtRJs3ffESb5, new()
        {
            return new ModuleApplication<TModule>(constructor);
        }
    }

    public sealed class ModuleApplication<TModule> where TModule : _7FrCMdPWuHLz8pDBtRJs3ffESb5, new()
    {
        private readonly _qlBaqWoEVAVH2WZL5dolBUgoo6K _constructor;

        internal ModuleApplication(_qlBaqWoEVAVH2WZL5dolBUgoo6K constructor)
        {
            _constructor = constructor;
        }

        public void _xNd1szSE2FNZUfDTVPWuM8x9nSc()
        {
            var environment = new _igoK7zr5AmVCorS3vJyFHcpU3SE();
            var moduleRegistrator = new _z2q7fD0a2i7EH0b48vK2MEXVjMd(environment);
            moduleRegistrator.Add(new TModule());

            var services = new ServiceContainer();
            foreach (_7FrCMdPWuHLz8pDBtRJs3ffESb5 module in moduleRegistrator.Modules)
            {
                module.RegisterServices(services, environment);
            }

            _constructor.Construct(services);
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => _constructor.Release();
            _constructor.Run(new _Bwkp3zAiNenZyTlErRVdqYTwPQE());
        }
    }

    public interface _qlBaqWoEVAVH2WZL5dolBUgoo6K
    {
        void Construct(_hBt1Vhb40848Bmm4EdCs4KiaH5P serviceLocator);

        void Run(_Bwkp3zAiNenZyTlErRVdqYTwPQE appTerminator);

        void Release();
    }

    public abstract class _7FrCMdPWuHLz8pDBtRJs3ffESb5
    {
        public virtual void RegisterSubModules(_z2q7fD0a2i7EH0b48vK2MEXVjMd moduleRegistrator, _igoK7zr5AmVCorS3vJyFHcpU3SE environment)
        {
        }

        public virtual void RegisterServices(_05Rs5A4l0T40gfNcasbn8zj05hn serviceRegistrator, _igoK7zr5AmVCorS3vJyFHcpU3SE environment)
        {
        }
    }

    public sealed class _z2q7fD0a2i7EH0b48vK2MEXVjMd
    {
        private readonly _igoK7zr5AmVCorS3vJyFHcpU3SE _environment;

        internal _z2q7fD0a2i7EH0b48vK2MEXVjMd(_igoK7zr5AmVCorS3vJyFHcpU3SE environment)
        {
            _environment = environment;
        }

        internal List<_7FrCMdPWuHLz8pDBtRJs3ffESb5> Modules { get; } = new List<_7FrCMdPWuHLz8pDBtRJs3ffESb5>();

        public void _PzQA3rSkqvsRApA068wrwyW8vvk<T>() where T : _7FrCMdPWuHLz8pDBtRJs3ffESb5, new()
        {
            if (Modules.All(t => t.GetType() != typeof(T)))
            {
                Add(new T());
            }
        }

        internal void Add(_7FrCMdPWuHLz8pDBtRJs3ffESb5 module)
        {
            Modules.Add(module);
            module.RegisterSubModules(this, _environment);
        }
    }

    public interface _hBt1Vhb40848Bmm4EdCs4KiaH5P
    {
        T _kaUVJumxgUSoHOwNPLui7u0nTFe<T>();
    }

    public interface _05Rs5A4l0T40gfNcasbn8zj05hn
    {
        void _pkKAmaMW4bTUjCDHBvCfd1lOLrB<T>(T service);
    }

    internal sealed class ServiceContainer : _hBt1Vhb40848Bmm4EdCs4KiaH5P, _05Rs5A4l0T40gfNcasbn8zj05hn
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public T _kaUVJumxgUSoHOwNPLui7u0nTFe<T>()
        {
            if (!_services.TryGetValue(typeof(T), out object service))
            {
                throw new InvalidOperationException("Сервис не зарегистрирован: " + typeof(T).FullName);
            }

            return (T)service;
        }

        public void _pkKAmaMW4bTUjCDHBvCfd1lOLrB<T>(T service)
        {
            _services[typeof(T)] = service;
        }
    }

    public sealed class _igoK7zr5AmVCorS3vJyFHcpU3SE
    {
    }

    public sealed class _Bwkp3zAiNenZyTlErRVdqYTwPQE
    {
    }

    public class ProjectDependencyModule : _7FrCMdPWuHLz8pDBtRJs3ffESb5
    {
        public ProjectDependencyModule()
        {
            Instance = this;
        }

        public static ProjectDependencyModule Instance { get; private set; }

        public IManagedProcessService ManagedProcessService { get; } = new ManagedProcessService();
    }

    public sealed class _5alSkwuYT0Tpe2T94hDnL90qODd : ProjectDependencyModule
    {
    }
}

namespace Gardalor.GUI.MainWindow.Plugin
{
    public interface IManagedProcessService
    {
        Process[] TryGetBrirarelServerProcess(ProcessNameFilter filter);
    }

    public sealed class ManagedProcessService : IManagedProcessService
    {
        public Process[] TryGetBrirarelServerProcess(ProcessNameFilter filter)
        {
            try
            {
                var result = new List<Process>();
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(filter.Path)))
                {
                    if (string.Equals(process.MainModule?.FileName, filter.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Add(process);
                    }
                    else
                    {
                        process.Dispose();
                    }
                }

                return result.ToArray();
            }
            catch (Exception e)
            {
                LogManager.LogError(e, "Не удалось получить список процессов сервера");
                return null;
            }
        }
    }
}
