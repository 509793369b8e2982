using System;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Binders.DynamicsCrm;
using AutoMate.Plugins.Crm.Client;
using AutoMate.Plugins.Crm.Constructs;
using R = AutoMate.Resources.Plugins.Crm.R;

namespace AutoMate.Plugins.Crm.Core
{
    /// <summary>
    /// What the steps share: the session text of a description, the connection settings, opening a
    /// connection or finding a session, and turning failures into the action's errors.
    /// </summary>
    public static class Utilities
    {
        public static string GetSessionString(AmlParam p, ActionInfo action)
        {
            return action.HasSession(p) ? String.Format(R.ActivitySDSession, action.GetSessionName(p)) : String.Empty;
        }

        /// <summary>
        /// The connection settings of a step; the required getters throw before any server call.
        /// </summary>
        public static ServerConstruct GetServer(CreateSessionBinder binder)
        {
            return new ServerConstruct
            {
                ServerAddress = binder.RServer,
                Username = binder.RUsername,
                Password = binder.RPassword,
                Domain = binder.DomainName,
                Protocol = binder.Protocol,
                IsOffice365 = binder.Office365,
                AutoDiscover = binder.bAutoDiscover,
                OrganizationName = binder.bAutoDiscover ? binder.ROrganization : binder.Organization,
                DiscoveryUri = binder.DiscoveryUri,
                OrganizationUri = binder.OrganizationUri,
                HomeRealmUri = binder.HomeRealmUri,
                AuthType = binder.AuthType,
                Timeout = binder.RTimeout,
                Proxy = new ProxyConstruct
                {
                    Type = binder.ProxyType,
                    Server = binder.ProxyServer,
                    Port = binder.RProxyPort,
                    Username = binder.ProxyUser,
                    Password = binder.ProxyPassword,
                },
            };
        }

        /// <summary>
        /// Connects a client with the step's own settings. A failure while auto-discovery is on is
        /// AutoDiscoveryFailed.
        /// </summary>
        public static CrmClient Connect(CreateSessionBinder binder)
        {
            var server = GetServer(binder);
            var client = new DynamicsCrmClient(server);
            Guard(() =>
            {
                try
                {
                    client.Connect();
                }
                catch (Exception e) when (server.AutoDiscover && !(e is TimeoutException))
                {
                    throw new ActivityException(CrmErrors.AutoDiscoveryFailed, R.ErrorAutoDiscoveryFailed + " " + e.Message);
                }
            });
            return client;
        }

        public static CrmClient GetSession(IContext context, String name)
        {
            object session;
            if (!context.Sessions.TryGetValue(name, out session))
                throw new ActivityException(CrmErrors.Session, String.Format(R.ErrorSession, name));
            return (CrmClient)session;
        }

        /// <summary>
        /// Runs job on the step's session, or on a connection of the step's own that is closed
        /// afterwards.
        /// </summary>
        public static void Run(ServerControlBinder binder, IContext context, Action<CrmClient> job)
        {
            if (binder.Provider == ConnectionType.Session_Based)
            {
                var session = GetSession(context, binder.SessionName);
                Guard(() => job(session));
                return;
            }
            using (var client = Connect(binder))
                Guard(() => job(client));
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (AutoMateException)
            {
                throw;
            }
            catch (TimeoutException e)
            {
                throw new ActivityException(CrmErrors.TimeOut, R.ErrorTimeOut + " " + e.Message);
            }
            catch (Exception e)
            {
                throw new ActivityException(CrmErrors.CrmFailed, R.ErrorCrmFailed + " " + e.Message);
            }
        }
    }
}
