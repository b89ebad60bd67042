// Replaces the SDK's Localization.Strings: the texts that the program and the SDK replacement show.
namespace Localization
{
    public static class Strings
    {
        public static class PridaFen
        {
            public static class MainWindow
            {
                public const string ProgramName = "Монитор Brirarel Server";
                public const string MenuItemShow = "Показать";
                public const string MenuItemClose = "Закрыть";
                public const string ConfirmDlgText = "Закрыть монитор сервера?";
                public const string ProcessOfGettingData = "Получение данных...";
                public const string ServerIsStopped = "Сервер остановлен";
                public const string RunConfigurator = "Конфигуратор";
                public const string RunConfiguratorTooltip = "Запустить конфигуратор";
                public const string InstallLicence = "Установить лицензию";
                public const string InstallLicenceTooltip = "Запустить конфигуратор для установки лицензии";
                public const string CurrentUserCantShutdown = "У пользователя нет прав на остановку сервера";
                public const string Start = "Запустить";
                public const string Stop = "Остановить";
                public const string Unblock = "Разблокировать";
            }
        }

        public static class SystemTray
        {
            public const string ToolTipHint = "Brirarel Server";
        }

        public static class GUI
        {
            public static class SelfDiagnostics
            {
                public const string ServerHasIssuesStatus = "Сервер работает, обнаружены проблемы";
                public const string AbsentService = "Служба сервера не установлена";
                public const string CantStartService = "Не удалось запустить службу сервера";
            }
        }

        public static class ServerInfo
        {
            public const string StateCorrect = "Сервер работает";
            public const string StateArchiveOverload = "Сервер работает, архив перегружен";
            public const string StateNeedLicense = "Требуется лицензия";
            public const string StateNeedUnblock = "Сервер заблокирован";
            public const string StateArchiveFilesCorrupted = "Файлы архива повреждены";
            public const string BalloonCorrect = "Сервер работает нормально";
            public const string BalloonHasProblem = "Внимание: ";
        }

        public static class Authentication
        {
            public const string Server = "Сервер: ";
            public const string Login = "Имя пользователя:";
            public const string Ok = "ОК";
            public const string Cancel = "Отмена";
        }

        public static class Configurator
        {
            public static class ConfigStorage
            {
                public const string ServerNameClose = "Остановка сервера";
                public const string ErrorCheckUser = "Не удалось проверить пользователя";
            }

            public static class CamDiagnostic
            {
                public static class ConnectionStatus
                {
                    public const string AuthorizedError = "Неверное имя пользователя";
                }
            }

            public static class StartParameters
            {
                public const string Port = "Порт сервера: ";
                public const string LicenseMode = "Режим: установка лицензии";
                public const string SettingsMode = "Режим: настройка сервера";
            }
        }

        public static class ConfigStorage
        {
            public static class Errors
            {
                public const string UserBlocked = "Пользователь заблокирован";
            }
        }

        public static class Common
        {
            public const string MsgIncorrectLicense = "Неверная лицензия сервера";
            public const string MsgNotConfigured = "Сервер не настроен";
            public const string MsgWrongAuthentificate = "Ошибка аутентификации на сервере";
            public const string MsgNotAuthorizated = "Нет доступа к серверу";
            public const string MsgServerUnavailable = "Сервер недоступен";
            public const string MsgArchiveFilesCorrupted = "Файлы архива сервера повреждены";
        }
    }
}
