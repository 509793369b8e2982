/*
 * Holds the connection settings of the create-session step and keeps the dependent enable flags in
 * step as settings change. Load reads each setting with defaults, reads proxy server and
 * credentials only for an Http proxy, and ends by choosing the session name. Save writes through
 * SaveCustom and then adds either the site fields in browser mode or the session name. The
 * R-prefixed getters give callers checked values, and passwords go through LoadPasswordField and
 * SetPasswordField.
 */
using System;
using AutoMate.Core;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Exceptions;

using ReflectionUtility;
using AutoMate.Utilities.Helpers;

using AutoMate.Plugins.Crm.Actions;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
    public class CreateSessionBinder : GenericBinder
    {

        /// <summary>
        /// BrowserMode is forced off by Load and only chooses Save's branch; it is never written to
        /// the parameters.
        /// </summary>
        private Boolean _BrowserMode = false;
        public Boolean BrowserMode
        {
            get { return _BrowserMode; }
            set { _BrowserMode = value; RaisePropertyChanged("BrowserMode"); }
        }

        /// <summary>
        /// SiteName and Notes are written only in browser mode, Notes only when non-empty, and Load
        /// reads both back whatever the mode.
        /// </summary>
        private String _SiteName;
        public String SiteName
        {
            get { return _SiteName; }
            set { _SiteName = value; RaisePropertyChanged("SiteName"); }
        }

        private String _Notes;
        public String Notes
        {
            get { return _Notes; }
            set { _Notes = value; RaisePropertyChanged("Notes"); }
        }

        private String _Server;
        public String Server
        {
            get { return _Server; }
            set { _Server = value; RaisePropertyChanged("Server"); }
        }

        private Boolean _Office365 = false;
        public Boolean Office365
        {
            get { return _Office365; }
            // The notification passes the POffice365 constant, whose text matches the property
            // name.
            set { _Office365 = value; RaisePropertyChanged(POffice365); }
        }

        private HttpProtocol _Protocol;

        public HttpProtocol Protocol
        {
            get { return _Protocol; }
            set { _Protocol = value; RaisePropertyChanged("Protocol"); }
        }

        private String _Username;
        public String Username
        {
            get { return _Username; }
            set { _Username = value; RaisePropertyChanged("Username"); }
        }

        private String _Password;
        public String Password
        {
            get { return _Password; }
            // The setter raises no change notification; ProxyPassword behaves the same way.
            set { _Password = value; }
        }

        private String _DomainName;
        public String DomainName
        {
            get { return _DomainName; }
            set { _DomainName = value; RaisePropertyChanged("DomainName"); }
        }

        /// <summary>
        /// Backed by _OrganizationName but exposed and notified as Organization, and stored under
        /// the ORGANIZATION key.
        /// </summary>
        private String _OrganizationName;
        public String Organization
        {
            get { return _OrganizationName; }
            set { _OrganizationName = value; RaisePropertyChanged("Organization"); }
        }

        private Boolean _bAutoDiscover = false;
        public Boolean bAutoDiscover
        {
            get { return _bAutoDiscover; }
            // Auto-discovery sets bEnableSettings to its opposite, so true turns the manual URI
            // settings off and false turns them on.
            set
            {
                _bAutoDiscover = value;
                if (_bAutoDiscover)
                {
                    bEnableSettings = false;
                }
                else
                {
                    bEnableSettings = true;
                }
                RaisePropertyChanged("bAutoDiscover");
            }
        }

        /// <summary>
        /// Starts true to match bAutoDiscover starting false.
        /// </summary>
        private Boolean _bEnableSettings = true;

        public Boolean bEnableSettings
        {
            get { return _bEnableSettings; }
            set { _bEnableSettings = value; RaisePropertyChanged("bEnableSettings"); }
        }

        private String _DiscoveryUri;
        public String DiscoveryUri
        {
            get { return _DiscoveryUri; }
            set { _DiscoveryUri = value; RaisePropertyChanged("DiscoveryUri"); }
        }

        private String _OrganizationUri;
        public String OrganizationUri
        {
            get { return _OrganizationUri; }
            set { _OrganizationUri = value; RaisePropertyChanged("OrganizationUri"); }
        }

        private String _HomeRealmUri;
        public String HomeRealmUri
        {
            get { return _HomeRealmUri; }
            set { _HomeRealmUri = value; RaisePropertyChanged("HomeRealmUri"); }
        }

        private String _AuthType;
        public String AuthType
        {
            get { return _AuthType; }
            set { _AuthType = value; RaisePropertyChanged("AuthType"); }
        }

        private String _Timeout;
        public String Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; RaisePropertyChanged("Timeout"); }
        }

        private ProxyType _ProxyType = ProxyType.Default;

        public ProxyType ProxyType
        {
            get { return _ProxyType; }
            // Any type other than Default and None turns bEnableAuth on. Default or None turns it
            // off, which through bEnableAuth's setter also clears bUseAuth and, through that,
            // bEnableProxyAcct.
            set
            {
                _ProxyType = value;
                if ((_ProxyType != ProxyType.Default) && (_ProxyType != ProxyType.None))
                {
                    bEnableAuth = true;
                }
                else
                {
                    bEnableAuth = false;
                }
                RaisePropertyChanged("ProxyType");
            }
        }

        private String _ProxyServer;
        public String ProxyServer
        {
            get { return _ProxyServer; }
            set { _ProxyServer = value; RaisePropertyChanged("ProxyServer"); }
        }

        private String _ProxyPort;
        public String ProxyPort
        {
            get { return _ProxyPort; }
            set { _ProxyPort = value; RaisePropertyChanged("ProxyPort"); }
        }

        private String _ProxyUser;
        public String ProxyUser
        {
            get { return _ProxyUser; }
            set { _ProxyUser = value; RaisePropertyChanged("ProxyUser"); }
        }

        private String _ProxyPassword;
        public String ProxyPassword
        {
            get { return _ProxyPassword; }
            set { _ProxyPassword = value; }
        }

        private Boolean _bUseAuth = false;
        public Boolean bUseAuth
        {
            get { return _bUseAuth; }
            set
            {
                _bUseAuth = value;
                // The proxy-account fields are enabled only when authentication is requested and
                // ProxyType is neither Default nor None. Example: Http with bUseAuth true gives
                // bEnableProxyAcct true; None gives false whatever bUseAuth is.
                if (_bUseAuth && (ProxyType != ProxyType.Default) && (ProxyType != ProxyType.None))
                {
                    bEnableProxyAcct = true;
                }
                else
                {
                    bEnableProxyAcct = false;
                }
                RaisePropertyChanged("bUseAuth");
            }
        }

        private Boolean _bEnableAuth = false;
        public Boolean bEnableAuth
        {
            get { return _bEnableAuth; }
            set
            {
                _bEnableAuth = value;
                // Turning this off also clears bUseAuth; turning it on leaves bUseAuth as it was.
                if (!_bEnableAuth)
                {
                    bUseAuth = false;
                }
                RaisePropertyChanged("bEnableAuth");
            }
        }

        private Boolean _bEnableProxyAcct = false;
        public Boolean bEnableProxyAcct
        {
            get { return _bEnableProxyAcct; }
            set { _bEnableProxyAcct = value; RaisePropertyChanged("bEnableProxyAcct"); }
        }

        /// <summary>
        /// These are the keys under which each setting is stored in the step parameters; Office365
        /// is the only mixed-case key.
        /// </summary>
        private const String PSiteName = "SITENAME";
        private const String PNotes = "NOTES";
        private const String PProtocol = "PROTOCOL";
        private const String PServer = "SERVER";
        private const String PUsername = "USERNAME";
        private const String PPassword = "PASSWORD";
        private const String PDomainName = "DOMAIN";
        private const String POrganization = "ORGANIZATION";
        private const String PAutoDiscover = "AUTODISCOVER";
        private const String PDiscoveryUri = "DISCOVERYURI";
        private const String POrganizationUri = "ORGANIZATIONURI";
        private const String PHomeRealmUri = "HOMEREALMURI";
        private const String PAuthType = "AUTHTYPE";
        private const String PTimeout = "TIMEOUT";
        private const String PProxyType = "PROXYTYPE";
        private const String PProxyPort = "PROXYPORT";
        private const String PProxyServer = "PROXYSERVER";
        private const String PProxyUser = "PROXYUSERNAME";
        private const String PProxyPassword = "PROXYPASSWORD";
        private const String POffice365 = "Office365";

        /// <summary>
        /// Load uses these when a key is absent. SaveCustom omits Timeout and ProxyPort when they
        /// equal the defaults, so a default value reads back the same.
        /// </summary>
        public const String Default_AuthType = "LiveId";
        public const String Default_Timeout = "120";
        public const String Default_ProxyPort = "808";
        public const ProxyType Default_ProxyType = ProxyType.Default;

        public CreateSessionBinder() : base() { }


        /// <summary>
        /// Whitespace-only counts as missing, and the exception names the SERVER key; the other R
        /// getters follow the same rule for their keys.
        /// </summary>
        public String RServer
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Server)) throw new MissingRequiredParameterException(CreateSessionBinder.PServer);
                return Server;
            }
        }

        public String RUsername
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Username)) throw new MissingRequiredParameterException(CreateSessionBinder.PUsername);
                return Username;
            }
        }
        public String RPassword
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Password)) throw new MissingRequiredParameterException(CreateSessionBinder.PPassword);
                return Password;
            }
        }
        public String ROrganization
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Organization)) throw new MissingRequiredParameterException(CreateSessionBinder.POrganization);
                return Organization;
            }
        }
        public int RTimeout
        {
            get
            {
                // The stored text is converted by GenericBinder.GetInt, which is also given the
                // TIMEOUT key; RProxyPort does the same with PROXYPORT.
                return GenericBinder.GetInt(CreateSessionBinder.PTimeout, this.Timeout);
            }
        }

        public int RProxyPort
        {
            get
            {
                return GenericBinder.GetInt(CreateSessionBinder.PProxyPort, this.ProxyPort);
            }
        }

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            this.SiteName = p.GetString(PSiteName);
            this.Notes = p.GetString(PNotes);
            // Load always clears browser mode, so a following Save takes the session-name branch
            // unless a caller sets it again.
            this.BrowserMode = false;
            // Protocol defaults to Https when the key is absent.
            this.Protocol = p.GetEnum(PProtocol, HttpProtocol.Https);
            this.Server = p.GetString(PServer);
            this.Office365 = p.GetBoolean(POffice365);
            this.Username = p.GetString(PUsername);
            // A password is loaded only when the key exists and its value is non-empty, and any
            // exception leaves Password empty instead of failing the load. When the key is absent,
            // Password keeps the value the binder already had.
            if(p.Has(PPassword))
            {
                try
                {
                    String pwd = p.GetString(PPassword);
                    if (!String.IsNullOrEmpty(pwd))
                        this.Password = LoadPasswordField(p, pwd, context);
                }
                catch { this.Password = String.Empty; }
            }
            this.DomainName = p.GetString(PDomainName);
            this.Organization = p.GetString(POrganization);
            // Assigned through the property, so bEnableSettings follows the loaded value.
            bAutoDiscover = p.GetBoolean(PAutoDiscover);
            this.DiscoveryUri = p.GetString(PDiscoveryUri);
            this.OrganizationUri = p.GetString(POrganizationUri);
            this.HomeRealmUri = p.GetString(PHomeRealmUri);
            this.AuthType = p.GetString(PAuthType, Default_AuthType);
            this.Timeout = p.GetString(PTimeout, Default_Timeout);
            this.ProxyPort = p.GetString(PProxyPort, Default_ProxyPort);
            // Set before the proxy block so its setter has already fixed bEnableAuth, and so
            // bUseAuth's setter below sees Http and turns bEnableProxyAcct on.
            this.ProxyType = p.GetEnum<ProxyType>(PProxyType, Default_ProxyType);
            // Proxy server and credentials are read only for an Http proxy. Authentication is
            // switched on when the proxy user key is present; the password may be absent.
            if (ProxyType == ProxyType.Http)
            {
                this.ProxyServer = p.GetString(PProxyServer);
                if (p.Has(PProxyUser))
                {
                    this.bUseAuth = true;
                    this.ProxyUser = p.GetString(PProxyUser);
                    if (p.Has(PProxyPassword))
                    {
                        try
                        {
                            String pwd = p.GetString(PProxyPassword);
                            if (!String.IsNullOrEmpty(pwd))
                                this.ProxyPassword = LoadPasswordField(p, pwd, context);
                        }
                        catch { this.ProxyPassword = String.Empty; }
                    }
                }
            }

            //Site Load
            if (context.Info.Action.HasSession(p))
                this.SessionName = context.Info.Action.GetSessionName(p);
            else
                this.SessionName = context.Info.Action.DefaultSessionName;
        }

        public override void Save(AmlParam p, IContext context)
        {
            // SaveCustom writes all connection settings first; the branches below add either the
            // site fields or the session name, never both.
            this.SaveCustom(p, context);

            if (this.BrowserMode)
            {
                // In browser mode the site name is written even when empty.
                p.Set(PSiteName, this.SiteName);
                if (!String.IsNullOrEmpty(Notes))
                {
                    p.Set(PNotes, this.Notes);
                }
            }

            if (!this.BrowserMode)
            {
                context.Info.Action.SetSessionName(p, SessionName);
            }
        }

        /// <summary>
        /// Writes the base values and the session name, without any connection settings.
        /// </summary>
        public void SaveSession(AmlParam p, IContext context)
        {
            base.Save(p, context);
            context.Info.Action.SetSessionName(p, SessionName);
        }

        public void SaveCustom(AmlParam p, IContext context)
        {
            base.Save(p, context);
            // Protocol, auto-discover, auth type and proxy type are always written; most other
            // settings are written only when non-blank.
            p.Set(PProtocol, this.Protocol);
            if (!String.IsNullOrWhiteSpace(this.Server)) p.Set(PServer, this.Server);

            if (this.Office365) p.Set(POffice365, this.Office365);

            if (!String.IsNullOrWhiteSpace(this.Username)) p.Set(PUsername, this.Username);
            // The password is written only when a context is present and the password is
            // non-blank. If SetPasswordField throws, an empty PASSWORD is written instead so the
            // save still completes.
            if (context != null && !String.IsNullOrWhiteSpace(this.Password))
            {
                try
                {
                    if (!String.IsNullOrEmpty(Password))
                        this.SetPasswordField(p, Password, PPassword, context);
                }
                catch
                {
                    p.Set(PPassword, "");
                }
            }

            if (!String.IsNullOrWhiteSpace(this.DomainName)) p.Set(PDomainName, this.DomainName);
            if (!String.IsNullOrWhiteSpace(this.Organization)) p.Set(POrganization, this.Organization);
            p.Set(PAutoDiscover, this.bAutoDiscover);
            // With auto-discovery on, the three URIs are not written even if they hold values.
            if (!bAutoDiscover)
            {
                if (!String.IsNullOrEmpty(DiscoveryUri)) p.Set(PDiscoveryUri, this.DiscoveryUri);
                if (!String.IsNullOrEmpty(OrganizationUri)) p.Set(POrganizationUri, this.OrganizationUri);
                if (!String.IsNullOrEmpty(HomeRealmUri)) p.Set(PHomeRealmUri, this.HomeRealmUri);
            }
            // AuthType is written as it stands, even when empty.
            p.Set(PAuthType, AuthType);
            // Timeout is stored only when it differs from the default, compared ignoring case.
            // Example: 120 is skipped and Load restores it from Default_Timeout, while 300 is
            // written.
            if (!String.IsNullOrEmpty(Timeout) && !Timeout.Equals(Default_Timeout, StringComparison.OrdinalIgnoreCase))
            {
                p.Set(PTimeout, this.Timeout);
            }
            p.Set(PProxyType, this.ProxyType);
            // Proxy server, port and credentials are written only for an Http proxy, which matches
            // Load reading them only in that case.
            if (ProxyType == ProxyType.Http)
            {
                if (!String.IsNullOrWhiteSpace(this.ProxyServer)) p.Set(PProxyServer, this.ProxyServer);
                // The port is written only when it differs from 808, using ordinal Equals.
                if (!String.IsNullOrWhiteSpace(ProxyPort) && !ProxyPort.Equals(Default_ProxyPort)) p.Set(PProxyPort, ProxyPort);
                if (this.bUseAuth)
                {
                    // The proxy password is saved only with authentication on. Load reads
                    // PROXYPASSWORD only when PROXYUSERNAME is present, so a password saved with a
                    // blank user is not read back.
                    if (!String.IsNullOrWhiteSpace(this.ProxyUser)) p.Set(PProxyUser, this.ProxyUser);
                    // Unlike the main password, this call has no surrounding catch, so an
                    // exception from SetPasswordField ends the save.
                    if (!String.IsNullOrEmpty(this.ProxyPassword)) SetPasswordField(p, ProxyPassword, PProxyPassword, context);
                }
            }
        }
    }
}
