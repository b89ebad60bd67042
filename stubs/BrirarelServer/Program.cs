// Stands in for the Brirarel Server host program: answers info, unblock and a login's user on 127.0.0.1 at the configured port.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace BrirarelServer
{
    internal sealed class Program : ServiceBase
    {
        private const string ServiceSwitch = "--service";
        private TcpListener _listener;
        private string _state = ConfigurationManager.AppSettings["State"];

        private static void Main(string[] args)
        {
            var server = new Program { ServiceName = "Brirarel Server" };
            if (Array.IndexOf(args, ServiceSwitch) >= 0)
            {
                Run(server);
                return;
            }

            server.OnStart(args);
            Console.WriteLine("Сервер слушает порт " + ((IPEndPoint)server._listener.LocalEndpoint).Port);
            Thread.Sleep(Timeout.Infinite);
        }

        protected override void OnStart(string[] args)
        {
            _listener = new TcpListener(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["Port"]));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        protected override void OnStop()
        {
            _listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }

                try
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    string request = new StreamReader(stream, Encoding.UTF8).ReadLine() ?? string.Empty;
                    byte[] answer = Encoding.UTF8.GetBytes(Answer(request) + "\n");
                    stream.Write(answer, 0, answer.Length);
                }
                catch (IOException e)
                {
                    Console.WriteLine("Ошибка обмена с клиентом: " + e.Message);
                }
                finally
                {
                    client.Close();
                }
            }
        }

        private string Answer(string request)
        {
            string[] words = request.Split(new[] { ' ' }, 2);
            switch (words[0])
            {
                case "info":
                    return StateError() ?? "Ok " + _state + " " + ConfigurationManager.AppSettings["ArchiveOverload"];
                case "unblock":
                    if (_state == "NeedUnblock")
                    {
                        _state = "Correct";
                        return "Ok";
                    }

                    return StateError() ?? "RequestError Сервер не заблокирован";
                case "user" when words.Length > 1:
                    string flags = ConfigurationManager.AppSettings["User." + words[1]];
                    if (flags == null)
                    {
                        return "Auth";
                    }

                    return flags.Contains("Blocked") ? "UserBlocked" : "Ok " + flags.Contains("CanShutdown");
                default:
                    return "RequestError Неизвестный запрос: " + request;
            }
        }

        private string StateError()
        {
            switch (_state)
            {
                case "NeedLicense":
                    return "License";
                case "ArchiveFilesCorrupted":
                    return "ArchiveFilesCorrupted";
                default:
                    return null;
            }
        }
    }
}
