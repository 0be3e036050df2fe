/*
 * Builds the Serilog bootstrap logger that Main installs. It records Debug and above, limits
 * Microsoft sources to Warning, and writes to the console and to a daily rolling file.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Services
{
    public static class Logging
    {
        /// <summary>
        /// CreateBootstrapLogger returns a logger that can later be reconfigured in place rather
        /// than replaced.
        /// </summary>
        public static Serilog.ILogger CreateReloadableLogger() =>
         new LoggerConfiguration()
             .MinimumLevel.Debug()
             .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
             .Enrich.FromLogContext()
             .WriteTo.Console(
                 Serilog.Events.LogEventLevel.Verbose,
                 "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                 // The browser's console has no colours to set, so the theme stays plain.
                 theme: Serilog.Sinks.SystemConsole.Themes.ConsoleTheme.None)
             .WriteTo.File("logs\\startup_.log",
                 Serilog.Events.LogEventLevel.Verbose,
                 "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                 fileSizeLimitBytes: 1073741824,
                 retainedFileCountLimit: 31,
                 rollingInterval: RollingInterval.Day)
             .CreateBootstrapLogger();
    }
}
