// Replaces the SDK's configuration access: the server's port from its own settings, and a login's user from the server.
using System;
using System.Configuration;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;

namespace Gardalor.ConfigProviding
{
    public interface ISingleServerConfigReader
    {
        int GetServerPort();
    }

    public sealed class SingleServerConfigReader : ISingleServerConfigReader
    {
        public int GetServerPort()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ServerPaths.BrirarelServerPath);
            return int.Parse(configuration.AppSettings.Settings["Port"].Value);
        }
    }
}

namespace Gardalor.Config
{
    public enum ClientsConfigPriority
    {
        DataBase,
    }

    public sealed class UserGroup
    {
        public bool CanShutdown { get; set; }
    }

    public sealed class User
    {
        public string Login { get; set; }

        public UserGroup Group { get; set; }
    }

    public sealed class SingleUserConfig
    {
        private readonly User _user;

        internal SingleUserConfig(User user)
        {
            _user = user;
        }

        public User GetAuthorizedUser(string login)
        {
            return _user.Login == login ? _user : null;
        }
    }

    public sealed class ConfigProvider
    {
        private readonly string _connectionString;
        private readonly string _login;
        private readonly int _timeoutMs;

        public ConfigProvider(string connectionString, string login, int timeoutMs)
        {
            _connectionString = connectionString;
            _login = login;
            _timeoutMs = timeoutMs;
        }

        public SingleUserConfig GetSingleUserConfig(ClientsConfigPriority priority)
        {
            string[] answer = ServerRequestSender.Exchange(_connectionString, "user " + _login, _timeoutMs);
            switch (answer[0])
            {
                case "Ok":
                    return new SingleUserConfig(new User { Login = _login, Group = new UserGroup { CanShutdown = bool.Parse(answer[1]) } });
                case "Auth":
                    throw new ConfigProviderAuthException();
                case "UserBlocked":
                    throw new ConfigProviderUserBlockedException();
                default:
                    throw new ServerRequestErrorException(answer[1]);
            }
        }
    }

    public class ConfigProviderAuthException : Exception
    {
    }

    public class ConfigProviderUserBlockedException : Exception
    {
    }
}
