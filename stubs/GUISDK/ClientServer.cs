// Replaces the SDK's client library: one request line and one answer line over TCP to the Brirarel server.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Gardalor.Common;
using Gardalor.ConfigProviding;
using Strings = Localization.Strings;

namespace Gardalor.ClientServer
{
    public enum ServerStates
    {
        Correct,
        NeedLicense,
        NeedUnblock,
        ArchiveFilesCorrupted,
    }

    public class SubSystemStates
    {
        public bool ArchiveOverload { get; set; }
    }

    public class ServerInfo
    {
        public ServerStates ServerState { get; set; }

        public SubSystemStates SubSystemStates { get; set; } = new SubSystemStates();

        public bool IsAvailable()
        {
            return ServerState == ServerStates.Correct;
        }

        public string GetServerStateText()
        {
            switch (ServerState)
            {
                case ServerStates.Correct:
                    return SubSystemStates.ArchiveOverload ? Strings.ServerInfo.StateArchiveOverload : Strings.ServerInfo.StateCorrect;
                case ServerStates.NeedLicense:
                    return Strings.ServerInfo.StateNeedLicense;
                case ServerStates.NeedUnblock:
                    return Strings.ServerInfo.StateNeedUnblock;
                default:
                    return Strings.ServerInfo.StateArchiveFilesCorrupted;
            }
        }

        public string GetBalloonText()
        {
            return IsAvailable() && !SubSystemStates.ArchiveOverload ? Strings.ServerInfo.BalloonCorrect : Strings.ServerInfo.BalloonHasProblem + GetServerStateText();
        }
    }

    public class ServerInfoEx : ServerInfo
    {
    }

    public sealed class ProcessNameFilter
    {
        public ProcessNameFilter(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public static class ServerPaths
    {
        public static readonly string BrirarelServerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrirarelServer.exe");
    }

    public sealed class TryGetConnectionParametersResult
    {
        public string Host { get; set; }

        public int Port { get; set; }
    }

    public static class ConnectionParametersProvider
    {
        public static TryGetConnectionParametersResult TryGetConnectionParameters(ISingleServerConfigReader reader)
        {
            try
            {
                return new TryGetConnectionParametersResult { Host = "127.0.0.1", Port = reader.GetServerPort() };
            }
            catch (Exception e)
            {
                LogManager.LogError(e, "Не удалось прочитать порт сервера");
                return null;
            }
        }
    }

    public sealed class ClientProxyBuilderResult
    {
        public string ConnectionString { get; set; }
    }

    public static class ClientProxyBuilder
    {
        public static ClientProxyBuilderResult Create(TryGetConnectionParametersResult parameters, ISingleServerConfigReader reader)
        {
            return new ClientProxyBuilderResult { ConnectionString = ClientLib.ConnectionStringBuilder.GetConnectionString(parameters.Host, parameters.Port) };
        }
    }

    public class ServerConnectionException : Exception
    {
        public ServerConnectionException(Exception inner) : base(inner?.Message, inner)
        {
        }
    }

    public class ServerLicenseException : Exception
    {
    }

    public class ServerNotConfiguredException : Exception
    {
    }

    public class ServerNotAuthentificatedException : Exception
    {
    }

    public class ServerAccessDeniedException : Exception
    {
    }

    public class ServerArchiveFilesCorrupted : Exception
    {
    }

    public class ServerRequestErrorException : Exception
    {
        public ServerRequestErrorException(string message) : base(message)
        {
        }
    }
}

namespace Gardalor.ClientServer.ClientLib
{
    public static class ConnectionStringBuilder
    {
        public static string GetConnectionString(string host, int port)
        {
            return host + ":" + port;
        }
    }

    public abstract class ServerRequest
    {
        protected ServerRequest(string connectionString, string command)
        {
            ConnectionString = connectionString;
            Command = command;
        }

        public string ConnectionString { get; }

        public string Command { get; }

        internal virtual object ReadAnswer(string answer)
        {
            return answer;
        }
    }

    public sealed class ServerInfoRequest : ServerRequest
    {
        public ServerInfoRequest(string connectionString) : base(connectionString, "info")
        {
        }

        internal override object ReadAnswer(string answer)
        {
            string[] values = answer.Split(' ');
            return new ServerInfoEx
            {
                ServerState = (ServerStates)Enum.Parse(typeof(ServerStates), values[0]),
                SubSystemStates = { ArchiveOverload = bool.Parse(values[1]) },
            };
        }
    }

    public sealed class UnblockServerRequest : ServerRequest
    {
        public UnblockServerRequest(string connectionString) : base(connectionString, "unblock")
        {
        }
    }

    public static class ServerRequestSender
    {
        private const int TimeoutMs = 10000;

        public static object Ask(ServerRequest request)
        {
            string[] answer = Exchange(request.ConnectionString, request.Command, TimeoutMs);
            switch (answer[0])
            {
                case "Ok":
                    return request.ReadAnswer(answer[1]);
                case "License":
                    throw new ServerLicenseException();
                case "NotConfigured":
                    throw new ServerNotConfiguredException();
                case "NotAuthentificated":
                    throw new ServerNotAuthentificatedException();
                case "AccessDenied":
                    throw new ServerAccessDeniedException();
                case "ArchiveFilesCorrupted":
                    throw new ServerArchiveFilesCorrupted();
                default:
                    throw new ServerRequestErrorException(answer[1]);
            }
        }

        public static Exception Execute(ServerRequest request)
        {
            try
            {
                Ask(request);
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Sends one line and returns the answer line split into its kind ("Ok" or an error) and the rest.
        /// </summary>
        internal static string[] Exchange(string connectionString, string request, int timeoutMs)
        {
            string[] hostAndPort = connectionString.Split(':');
            string answer;
            try
            {
                using (var client = new TcpClient { ReceiveTimeout = timeoutMs, SendTimeout = timeoutMs })
                {
                    client.Connect(hostAndPort[0], int.Parse(hostAndPort[1]));
                    NetworkStream stream = client.GetStream();
                    byte[] line = Encoding.UTF8.GetBytes(request + "\n");
                    stream.Write(line, 0, line.Length);
                    answer = new StreamReader(stream, Encoding.UTF8).ReadLine();
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                throw new ServerConnectionException(e);
            }

            if (answer == null)
            {
                throw new ServerConnectionException(null);
            }

            string[] parts = answer.Split(new[] { ' ' }, 2);
            return new[] { parts[0], parts.Length > 1 ? parts[1] : string.Empty };
        }
    }
}
