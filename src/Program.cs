/*
 * Boots the Blazor WebAssembly client. Main installs a Serilog bootstrap logger, builds the host,
 * and hands service registration and pre-run setup to Startup. ConfigureServices must run before
 * Build, and Configure must run after Build because it resolves IJSRuntime and ILocalizerService
 * from the built container. Configure reads the stored culture through JavaScript, writes the
 * default back when none is stored, and makes that culture the default for all threads before
 * RunAsync starts rendering. Any exception in this sequence is logged as fatal, and the logger is
 * flushed on every exit path.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Append.Blazor.Printing;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Norsaro.EmployeeDossier.WebAssembly.Client
{
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
    using Microsoft.Extensions.Options;
    using Radzen;
    using Serilog;
    using System.Net.Http;
    using Norsaro.EmployeeDossier.Application.Abstraction.Localization;
    using Norsaro.EmployeeDossier.Infrastructure;
    using Norsaro.EmployeeDossier.WebAssembly.Client.Localization;
    using Norsaro.EmployeeDossier.WebAssembly.Client.Models;
    using Norsaro.EmployeeDossier.WebAssembly.Client.Services;

    public class Program
    {
        public static async Task Main(string[] args)
        {
            // Assigned before anything else so that failures during host construction are still
            // logged through Serilog.
            Log.Logger = Logging.CreateReloadableLogger();

            try
            {
                Log.Information("Starting web host");
                WebAssemblyHostBuilder builder = CreateHostBuilder(args);
                // Routes renders into the element matching the "#app" selector, and HeadOutlet
                // adds its content at the end of the head element.
                builder.RootComponents.Add<Routes>("#app");
                builder.RootComponents.Add<Microsoft.AspNetCore.Components.Web.HeadOutlet>("head::after");
                var startup = new Startup(builder.Configuration);


                startup.ConfigureServices(builder.Services);

                // Configure logging from appsettings
                builder.Logging.AddConfiguration(builder.Configuration.GetSection("Logging"));

                WebAssemblyHost webApplication = builder.Build();

                // Awaited before RunAsync so the culture and localization data are in place before
                // the first component renders.
                await startup.Configure(webApplication);

                await webApplication.RunAsync();


            }
            catch (Exception ex)
            {
                // A failing startup step ends here, so the app does not run after this fatal entry
                // is logged.
                Log.Fatal(ex, "Host terminated unexpectedly");
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        public static WebAssemblyHostBuilder CreateHostBuilder(string[] args) =>
            WebAssemblyHostBuilder.CreateDefault(args);
    }

    public class Startup(IConfiguration configuration)
    {

        public IConfiguration Configuration { get; } = configuration;

        public void ConfigureServices(IServiceCollection services)
        {

            // Add services to the container.

            // Add Radzen service
            services.AddRadzenComponents();

            // Add Blazor Bootstrap service
            services.AddBlazorBootstrap();
            services.AddScoped<IPrintingService, PrintingService>();

            services.AddLocalization();
            services.AddMemoryCache();
            services.AddSessionStorageServices();
            services.AddInfrastructure(Configuration);
            services.AddScoped<CookieStorageAccessor>();
            services.AddScoped<CommonJsExecutor>();
            services.AddScoped<Classes.ISearchHandler, Classes.SearchHandler>();
            services.AddScoped<ILocalizerService, LocalizerService>();
            // Components that inject the non-generic IStringLocalizer receive a
            // JsonStringLocalizer, one per scope.
            services.AddScoped(typeof(IStringLocalizer), typeof(JsonStringLocalizer));
            // Scoped, which in the browser is one instance for the whole app, so every component
            // shares one loading flag and one document list; it uses the scoped DialogService.
            services.AddScoped<AppStateService>();
            // Transient is enough because the service keeps no state besides the injected
            // IJSRuntime.
            services.AddTransient<UserLocalizationService>();
            services.AddCascadingAuthenticationState();

            // Register a custom configuration that extends the default OIDC options
            services.TryAddEnumerable(
            ServiceDescriptor.Scoped<IPostConfigureOptions<RemoteAuthenticationOptions<CustomOidcProviderOptions>>, CustomDefaultOidcOptionsConfiguration>());

            // Binds the EmployeeDossier:Security section onto the provider options. Redirect paths
            // left empty or relative there are made absolute by
            // CustomDefaultOidcOptionsConfiguration.
            services.AddRemoteAuthentication<RemoteAuthenticationState, RemoteUserAccount, CustomOidcProviderOptions>
                (options => Configuration.GetSection("EmployeeDossier:Security").Bind(options));
        }

        public async Task Configure(WebAssemblyHost app)
        {

            string defaultCulture = UserLocalizationService.DefaultCulture.Name;
            // Get the user's configured culture from Js Interop
            var js = app.Services.GetRequiredService<Microsoft.JSInterop.IJSRuntime>();
            // Returns null when the browser has no stored culture.
            var result = await js.InvokeAsync<string>(
                "blazorCulture.get");

            // A name that is not a valid culture makes GetCultureInfo throw, which aborts startup
            // through Main's catch.
            var culture = CultureInfo.GetCultureInfo(result ?? defaultCulture);

            if(result == null)
            {
                // Writes the default back so later reads, such as those in
                // UserLocalizationService, find a value.
                await js.InvokeVoidAsync("blazorCulture.set", defaultCulture);
            }

            // Setting the defaults rather than the current thread's culture makes the choice apply
            // to every thread created afterwards.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            var localizerService = app.Services.GetRequiredService<ILocalizerService>();
            // Called after the culture defaults are set, so it runs under the chosen culture.
            await localizerService.RefreshLocalizationData();

        }



    }
}
