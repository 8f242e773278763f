// Stand-in for Microsoft.Identity.Client (MSAL): the sign-in service cannot be reached here.
// Written from the callers only (ConnectExchangeClient in
// src/MainWindow.SignInDatabaseAndFilter.cs). The application knows one account, the local user
// (Environment.UserName), and each silent token request for it gives a new, opaque access token
// string (the caller always forces a refresh, so nothing is cached); for no account it fails as a
// real silent request does.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        /// <summary>The account's user name (here: the local user).</summary>
        string Username { get; }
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
        readonly IAccount account;

        internal AcquireTokenSilentParameterBuilder(LocalPublicClientApplication application, IAccount account)
        {
            this.application = application;
            this.account = account;
        }

        /// <summary>Nothing is cached here, so every request gives a new token anyway.</summary>
        public AcquireTokenSilentParameterBuilder WithForceRefresh(bool forceRefresh)
        {
            return this;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return Task.Run(() => application.AcquireSilent(account));
        }
    }

    public sealed class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; private set; }
    }

    sealed class LocalAccount : IAccount
    {
        internal LocalAccount(string username)
        {
            Username = username;
        }

        public string Username { get; private set; }
    }

    sealed class LocalPublicClientApplication : IPublicClientApplication
    {
        readonly string clientId;
        readonly IAccount localAccount = new LocalAccount(Environment.UserName);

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
            return new AcquireTokenSilentParameterBuilder(this, account);
        }

        internal AuthenticationResult AcquireSilent(IAccount account)
        {
            if (account == null || account.Username != localAccount.Username)
                throw new InvalidOperationException("No signed-in account was given, so no token can be had without user interaction.");
            // An opaque token: client, user and a random part, base64 encoded.
            string raw = clientId + "|" + account.Username + "|" + Guid.NewGuid().ToString("N");
            return new AuthenticationResult(Convert.ToBase64String(Encoding.UTF8.GetBytes(raw)));
        }
    }
}
