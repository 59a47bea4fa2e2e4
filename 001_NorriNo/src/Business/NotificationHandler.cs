using System;
using System.Threading.Tasks;

using PelbeRa.Core.Requests;

using NorriNo.Models;
using NorriNo.Toolkit;

namespace NorriNo.Business
{
    /// <summary>
    /// Keeps the push token and registers every account for push notifications once both the
    /// token and the accounts are ready.
    /// </summary>
    public sealed class NotificationHandler
    {
        private static readonly NotificationHandler _instance = new NotificationHandler();

        bool _tokenReady;
        bool _accountsReady;

        public static NotificationHandler Instance
        {
            get { return _instance; }
        }

        private NotificationHandler()
        {
        }

        /// <summary>
        /// Null until the platform hands a token over (or when it could not get one).
        /// </summary>
        public string Token { get; private set; }

        public void TokenReady(string token)
        {
            Logger.LogInfo("NotificationHandler.TokenReady: " + (string.IsNullOrEmpty(token) ? "no token" : "token received"));
            Token = token;
            _tokenReady = true;
            RegisterAllIfReady();
        }

        public void AccountsReady()
        {
            Logger.LogFunction();
            _accountsReady = true;
            RegisterAllIfReady();
        }

        void RegisterAllIfReady()
        {
            if (!_tokenReady || !_accountsReady)
            {
                return;
            }

            Task.Run(async () =>
            {
                foreach (var account in AccountManager.Instance.GetAccountsList())
                {
                    try
                    {
                        await RegisterForNotifications(account);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("NotificationHandler: failed to register " + account.EmployeeGuid);
                        Logger.LogException(ex);
                    }
                }
            });
        }

        public async Task RegisterForNotifications(Account account)
        {
            if (account == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(Token))
            {
                Logger.LogInfo("RegisterForNotifications: no token yet, registration waits for it");
                return;
            }

            bool allowed = true;
            var dependencyService = AppGlobals.Instance.vCDependencyService;
            if (dependencyService != null)
            {
                allowed = await dependencyService.IsPushNotificationAllowed();
            }

            await NorriNoService.Instance.RegisterForNotifications(account, Token, allowed);
        }

        public async Task UnregisterForNotifications(Account account)
        {
            // The server needs the registration id; without a token there is nothing registered.
            if (account == null || string.IsNullOrEmpty(Token))
            {
                return;
            }

            await NorriNoService.Instance.UnregisterForNotifications(account, Token);
        }

        /// <summary>
        /// Answers a server request for the device's position: takes a fix within timeoutSeconds
        /// and sends it, or reports that none was found.
        /// </summary>
        public async Task HandlePositionLookupAsync(int timeoutSeconds, Guid customerGuid, Guid employeeGuid, int clockEventId, int gpsId)
        {
            Logger.LogFunction();

            PelbeRa.Core.Models.Location location = null;
            try
            {
                location = await LocationService.Instance.GetLocationForClockInOutAsync(timeoutSeconds);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            var status = location != null ? UpdateLookupPositionRequest.GpsStatus.Final : UpdateLookupPositionRequest.GpsStatus.NotFound;
            await NorriNoService.Instance.UpdateLookupPosition(customerGuid, employeeGuid, clockEventId, gpsId, status, location);
        }
    }
}
