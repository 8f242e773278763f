// Stand-in for Microsoft.Identity.Client (MSAL): the sign-in service cannot be reached here.
// Written from the callers only (exportThread in src/MainWindow.8.cs). The application knows one
// account, the local user (Environment.UserName), and a silent token request for it gives a
// fresh, opaque access token string; for no account it fails as a real silent request does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        /// <summary>The account's user name (here: the local user).</summary>
        string Username { get; }

        /// <summary>Where the account signs in (here: "localhost").</summary>
        string Environment { get; }
    }

    public interface IPublicClientApplication
    {
        /// <summary>The accounts known to the application: the local user.</summary>
        Task<IEnumerable<IAccount>> GetAccountsAsync();

        /// <summary>A token request for the account that needs no user interaction.</summary>
        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
    }

    public sealed class PublicClientApplicationBuilder
    {
        readonly string clientId;

        PublicClientApplicationBuilder(string clientId)
        {
            this.clientId = clientId;
        }

        /// <summary>Any client id is taken (the caller passes the user box, which may be empty).</summary>
        public static PublicClientApplicationBuilder Create(string clientId)
        {
            return new PublicClientApplicationBuilder(clientId ?? string.Empty);
        }

        public IPublicClientApplication Build()
        {
            return new LocalPublicClientApplication(clientId);
        }
    }

    public sealed class AcquireTokenSilentParameterBuilder
    {
        readonly LocalPublicClientApplication application;
        readonly string[] scopes;
        readonly IAccount account;
        bool forceRefresh;

        internal AcquireTokenSilentParameterBuilder(LocalPublicClientApplication application, IEnumerable<string> scopes, IAccount account)
        {
            this.application = application;
            this.scopes = (scopes ?? Enumerable.Empty<string>()).ToArray();
            this.account = account;
        }

        /// <summary>True: do not give a cached token, make a new one.</summary>
        public AcquireTokenSilentParameterBuilder WithForceRefresh(bool forceRefresh)
        {
            this.forceRefresh = forceRefresh;
            return this;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return Task.Run(() => application.AcquireSilent(scopes, account, forceRefresh));
        }
    }

    public sealed class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, IAccount account, DateTimeOffset expiresOn, IEnumerable<string> scopes)
        {
            AccessToken = accessToken;
            Account = account;
            ExpiresOn = expiresOn;
            Scopes = scopes.ToArray();
        }

        public string AccessToken { get; private set; }
        public IAccount Account { get; private set; }
        public DateTimeOffset ExpiresOn { get; private set; }
        public IEnumerable<string> Scopes { get; private set; }
    }

    sealed class LocalAccount : IAccount
    {
        internal LocalAccount(string username)
        {
            Username = username;
        }

        public string Username { get; private set; }
        public string Environment { get { return "localhost"; } }
    }

    sealed class LocalPublicClientApplication : IPublicClientApplication
    {
        readonly string clientId;
        readonly IAccount localAccount = new LocalAccount(System.Environment.UserName);
        readonly object gate = new object();
        AuthenticationResult cached;

        internal LocalPublicClientApplication(string clientId)
        {
            this.clientId = clientId;
        }

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            return Task.FromResult<IEnumerable<IAccount>>(new[] { localAccount });
        }

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account)
        {
            return new AcquireTokenSilentParameterBuilder(this, scopes, account);
        }

        internal AuthenticationResult AcquireSilent(string[] scopes, IAccount account, bool forceRefresh)
        {
            if (account == null || account.Username != localAccount.Username)
                throw new InvalidOperationException("No signed-in account was given, so no token can be had without user interaction.");
            lock (gate)
            {
                bool sameScopes = cached != null && cached.Scopes.SequenceEqual(scopes);
                if (forceRefresh || !sameScopes || cached.ExpiresOn <= DateTimeOffset.UtcNow.AddMinutes(5))
                {
                    // An opaque token: client, user and a random part, base64 encoded.
                    string raw = clientId + "|" + account.Username + "|" + Guid.NewGuid().ToString("N");
                    string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(raw));
                    cached = new AuthenticationResult(token, account, DateTimeOffset.UtcNow.AddHours(1), scopes);
                }
                return cached;
            }
        }
    }
}
