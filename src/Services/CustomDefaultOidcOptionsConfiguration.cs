/*
 * Fills in OIDC settings that are still unset after configuration binding. AuthenticationType
 * falls back to the client id, and redirect URIs that are empty or relative are made absolute
 * against the app's base URI. PostConfigure applies this only to the default-named options
 * instance.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Options;
using System;
using Norsaro.EmployeeDossier.WebAssembly.Client.Models;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Services
{
    public class CustomDefaultOidcOptionsConfiguration : IPostConfigureOptions<RemoteAuthenticationOptions<CustomOidcProviderOptions>>
    {
        private readonly Microsoft.AspNetCore.Components.NavigationManager _navigationManager;

        public CustomDefaultOidcOptionsConfiguration(Microsoft.AspNetCore.Components.NavigationManager navigationManager)
        {
            _navigationManager = navigationManager;
        }

        public void Configure(RemoteAuthenticationOptions<CustomOidcProviderOptions> options)
        {
            var userOptions = options.UserOptions;
            // ??= keeps any AuthenticationType already set in configuration.
            userOptions.AuthenticationType ??= options.ProviderOptions.ClientId;

            // Apply the application base URI to the absolute login redirect URIs
            var loginCallbackUri = options.ProviderOptions.RedirectUri;
            if (string.IsNullOrEmpty(loginCallbackUri) ||
                !Uri.TryCreate(loginCallbackUri, UriKind.Absolute, out _))
            {
                // Null becomes the default login callback path. An empty string stays empty, so
                // ToAbsoluteUri turns it into the base URI itself.
                loginCallbackUri ??= RemoteAuthenticationDefaults.LoginCallbackPath;
                // A relative value is joined to the base URI, so the default path becomes the app
                // base followed by authentication/login-callback.
                options.ProviderOptions.RedirectUri = _navigationManager.ToAbsoluteUri(loginCallbackUri).AbsoluteUri;
            }

            var logoutCallbackUri = options.ProviderOptions.PostLogoutRedirectUri;
            if (string.IsNullOrEmpty(logoutCallbackUri) ||
                !Uri.TryCreate(logoutCallbackUri, UriKind.Absolute, out _))
            {
                // Sign-out uses the same fallback, with the default logout callback path.
                logoutCallbackUri ??= RemoteAuthenticationDefaults.LogoutCallbackPath;
                options.ProviderOptions.PostLogoutRedirectUri = _navigationManager.ToAbsoluteUri(logoutCallbackUri).AbsoluteUri;
            }
        }

        public void PostConfigure(string name, RemoteAuthenticationOptions<CustomOidcProviderOptions> options)
        {
            // Named instances other than the default are left untouched.
            if (string.Equals(name, Options.DefaultName))
            {
                Configure(options);
            }
        }
    }
}
