/*
 * Registers the Infrastructure services in the container. All six take the one scoped HttpClient,
 * so within a scope they share it, and their relative api/... paths resolve against the configured
 * backend address.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Application.Abstraction.Ariadne;
using Norsaro.EmployeeDossier.Application.Abstraction.HRCore;
using Norsaro.EmployeeDossier.Application.Abstraction.Localization;
using Norsaro.EmployeeDossier.Infrastructure.Ariadne;
using Norsaro.EmployeeDossier.Infrastructure.HRCore;
using Norsaro.EmployeeDossier.Infrastructure.Localization;
using Norsaro.EmployeeDossier.Infrastructure.Security;

namespace Norsaro.EmployeeDossier.Infrastructure;

public static class DependencyInjection
{
    /// <summary>
    /// Registers the services that read from and write to the employee dossier backend at
    /// "EmployeeDossier:Api:BaseAddress".
    /// </summary>
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        // The ! only quiets the compiler. A missing key reaches new Uri as null and throws when
        // the HttpClient is first resolved, not at registration. The address should end in a
        // slash, as the tests set it, so that relative paths append to it instead of replacing its
        // last segment.
        services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(configuration["EmployeeDossier:Api:BaseAddress"]!) });
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IDocumentService, DocumentService>();
        services.AddScoped<IAriadneService, AriadneService>();
        services.AddScoped<IAriadneValueListService, AriadneValueListService>();
        services.AddScoped<IGenericWriteService, GenericWriteService>();
        services.AddScoped<ILocalizationsService, LocalizationsService>();
        return services;
    }
}
