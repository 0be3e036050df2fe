/*
 * Translation lookup per culture, for one key or all of them, plus a refresh of the loaded data.
 */
using System.Globalization;

namespace Norsaro.EmployeeDossier.Application.Abstraction.Localization;

public interface ILocalizerService
{
    Task RefreshLocalizationData();
    Dictionary<string, string>? GetAllLocalizations(CultureInfo cultureInfo);
    string? GetValue(CultureInfo cultureInfo, string key);
}
