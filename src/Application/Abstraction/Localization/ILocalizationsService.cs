using Norsaro.EmployeeDossier.Domain.Localization;

namespace Norsaro.EmployeeDossier.Application.Abstraction.Localization;

public interface ILocalizationsService
{
    /// <summary>
    /// Translations keyed by culture name, e.g. "nl-NL"; a null language asks for every language.
    /// </summary>
    Task<Dictionary<string, List<LocalizationData>>?> GetLocalizations(string? language);
}
