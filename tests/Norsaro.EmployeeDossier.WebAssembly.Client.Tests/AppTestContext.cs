using System.Buffers.Text;
using System.Globalization;
using System.Security.Claims;
using System.Text;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Application.Abstraction.Localization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Tests;

/// <summary>
/// Renders the app's components with the services that Startup and AddInfrastructure register,
/// against the backend stand-in on a free loopback port, with the translations loaded as
/// Startup.Configure loads them. JS interop answers what a test sets up and defaults otherwise.
/// </summary>
public abstract class AppTestContext : BunitContext, IAsyncLifetime
{
    private readonly WebApplication _backend = EmployeeDossierApi.Program.Build(["--urls=http://127.0.0.1:0"]);
    protected BunitAuthorizationContext Authorization { get; private set; } = null!;
    protected string? SignedInSubject { get; private set; }

    /// <summary>
    /// Requests under this path get 500 from the backend, as when it fails, and are counted.
    /// </summary>
    protected string? FailingPath { get; set; }
    protected int FailedRequests { get; private set; }

    public async Task InitializeAsync()
    {
        _backend.Use(async (context, next) =>
        {
            if (FailingPath is null || !context.Request.Path.StartsWithSegments(FailingPath))
            {
                await next(context);
                return;
            }
            FailedRequests++;
            context.Response.StatusCode = 500;
        });
        await _backend.StartAsync();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["EmployeeDossier:Api:BaseAddress"] = _backend.Urls.First() + "/",
            ["EmployeeDossier:Security:ProviderOptions:ClientId"] = "employee-dossier",
            ["EmployeeDossier:Security:ProviderOptions:EndSessionEndpoint"] = "http://127.0.0.1:5082/endsession"
        }).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        new Startup(configuration).ConfigureServices(Services);
        Services.AddScoped<IAccessTokenProvider>(_ => new SubjectTokenProvider(this));
        AddTestServices(Services);
        Authorization = AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
        await Services.GetRequiredService<ILocalizerService>().RefreshLocalizationData();
    }

    /// <summary>
    /// Stands in for what the browser's authentication library answers, where a test needs it.
    /// </summary>
    protected virtual void AddTestServices(IServiceCollection services)
    {
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        await _backend.DisposeAsync();
    }

    /// <summary>
    /// Signs in at the identity provider: the authentication state holds the user. With
    /// loadSession, the user is handed on to IUserService as MainLayout does after sign-in.
    /// </summary>
    protected async Task SignIn(string subject = "employee-en", bool loadSession = true)
    {
        SignedInSubject = subject;
        Authorization.SetAuthorized(subject);
        if (loadSession)
        {
            var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, subject)], "test"));
            user.AddIdentity(new ClaimsIdentity([new Claim(ClaimTypes.Authentication, Token(subject))]));
            await Services.GetRequiredService<IUserService>().SetUser(user);
        }
    }

    /// <summary>
    /// An access token naming the subject, as the identity provider issues it (unsigned here).
    /// </summary>
    protected static string Token(string subject) =>
        $"e30.{Base64Url.EncodeToString(Encoding.UTF8.GetBytes($"{{\"sub\":\"{subject}\"}}"))}.signature";

    private sealed class SubjectTokenProvider(AppTestContext context) : IAccessTokenProvider
    {
        public ValueTask<AccessTokenResult> RequestAccessToken() =>
            ValueTask.FromResult(new AccessTokenResult(AccessTokenResultStatus.Success,
                new AccessToken { Value = Token(context.SignedInSubject!), Expires = DateTimeOffset.Now.AddHours(1) }, null, null));

        public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) => RequestAccessToken();
    }
}
