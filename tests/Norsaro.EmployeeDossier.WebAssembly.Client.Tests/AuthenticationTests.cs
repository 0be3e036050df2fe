/*
 * Tests the OIDC option setup, logout and the backend's token check, against the backend that
 * AppTestContext runs. SignedOutService replaces the authentication library's service, so the
 * logout callback completes as a successful sign-out without an identity provider.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.WebAssembly.Client.Models;
using Norsaro.EmployeeDossier.WebAssembly.Client.Pages;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;
using Xunit;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Tests;

public class AuthenticationTests : AppTestContext
{
    protected override void AddTestServices(IServiceCollection services) =>
        services.AddScoped<IRemoteAuthenticationService<RemoteAuthenticationState>, SignedOutService>();

    [Theory]
    [InlineData(null, "http://localhost/authentication/login-callback")]
    [InlineData("custom/callback", "http://localhost/custom/callback")]
    [InlineData("https://idp.example/callback", "https://idp.example/callback")]
    public void Redirect_uris_are_made_absolute_against_the_app_base(string? configured, string expected)
    {
        var options = new RemoteAuthenticationOptions<CustomOidcProviderOptions>();
        options.ProviderOptions.ClientId = "employee-dossier";
        options.ProviderOptions.RedirectUri = configured;
        options.ProviderOptions.PostLogoutRedirectUri = configured;

        new CustomDefaultOidcOptionsConfiguration(Services.GetRequiredService<NavigationManager>()).PostConfigure(Options.DefaultName, options);

        Assert.Equal(expected, options.ProviderOptions.RedirectUri);
        Assert.Equal(configured == null ? "http://localhost/authentication/logout-callback" : expected, options.ProviderOptions.PostLogoutRedirectUri);
        Assert.Equal("employee-dossier", options.UserOptions.AuthenticationType);
    }

    [Fact]
    public void Logout_sends_the_browser_to_the_end_session_endpoint_with_the_id_token()
    {
        // Answers the localStorage read of "id_token" with a known value, so the end-session URL
        // can be compared exactly.
        JSInterop.Setup<string?>("localStorage.getItem", "id_token").SetResult("the-id-token");

        Render<Logout>();

        // The endpoint is the one AppTestContext puts in configuration.
        Assert.Equal("http://127.0.0.1:5082/endsession?id_token_hint=the-id-token", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void Logout_succeeded_clears_session_storage_and_cookies_and_returns_to_the_base_address()
    {
        // Void handlers for both JS calls, so each call can be counted afterwards.
        var sessionStorage = JSInterop.SetupVoid("sessionStorage.clear");
        var cookies = JSInterop.SetupVoid("ClearCookie");
        sessionStorage.SetVoidResult();
        cookies.SetVoidResult();
        var navigation = Services.GetRequiredService<NavigationManager>();
        // The page must start on the callback URL. The handler is attached only after this
        // navigation, so it records just the redirect that follows.
        navigation.NavigateTo("authentication/logout-callback?state=signed-out");
        var locations = new List<string>();
        navigation.LocationChanged += (_, location) => locations.Add(location.Location);

        var page = Render<Authentication>(parameters => parameters.Add(p => p.Action, RemoteAuthenticationActions.LogOutCallback));

        // Polls until the async sign-out finishes and the first later navigation is the app base.
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", locations.FirstOrDefault()));
        Assert.Single(sessionStorage.Invocations);
        Assert.Single(cookies.Invocations);
    }

    [Fact]
    public async Task Backend_refuses_a_request_without_the_token_of_an_employee()
    {
        var documents = Services.GetRequiredService<IDocumentService>();

        // No token and a token whose subject has no employee both get 401 and so null;
        // employee-en's token gives its three documents.
        Assert.Null(await documents.GetDocuments(null));
        Assert.Null(await documents.GetDocuments(Token("nobody")));
        Assert.Equal(3, (await documents.GetDocuments(Token("employee-en")))!.Count);
    }

    /// <summary>
    /// The authentication library's answer after the identity provider signed the user out.
    /// </summary>
    private sealed class SignedOutService : IRemoteAuthenticationService<RemoteAuthenticationState>
    {
        /// <summary>
        /// Only sign-out completion is answered. The other methods throw, so a test that reaches
        /// them fails.
        /// </summary>
        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context) =>
            Task.FromResult(new RemoteAuthenticationResult<RemoteAuthenticationState> { Status = RemoteAuthenticationStatus.Success, State = new RemoteAuthenticationState() });

        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context) => throw new NotSupportedException();
        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context) => throw new NotSupportedException();
        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context) => throw new NotSupportedException();
    }
}
