using Norsaro.EmployeeDossier.Application.Abstraction.Localization;
using Norsaro.EmployeeDossier.Domain.Localization;

namespace Norsaro.EmployeeDossier.Infrastructure.Localization;

/// <summary>
/// Translations are read before sign-in, so they are asked for without a token.
/// </summary>
public class LocalizationsService(HttpClient httpClient) : ILocalizationsService
{
    public Task<Dictionary<string, List<LocalizationData>>?> GetLocalizations(string? language) =>
        httpClient.GetJsonAsync<Dictionary<string, List<LocalizationData>>>(language is null ? "api/localizations" : $"api/localizations?language={language}", null);
}
