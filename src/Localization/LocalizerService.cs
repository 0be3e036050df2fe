/*
 * Keeps translations in IMemoryCache, one dictionary per culture under the key "locale_" plus the
 * culture name. RefreshLocalizationData fetches all localizations from ILocalizationsService,
 * keyed by culture name, and rebuilds each culture's dictionary from the first translation of
 * every entry. GetAllLocalizations falls back to UserLocalizationService.DefaultCulture when the
 * requested culture is not cached. GetValue has no fallback and returns null for an unknown
 * culture or key.
 */
using System.Globalization;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.JSInterop;
using Norsaro.EmployeeDossier.Application.Abstraction.Localization;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Localization;

public class LocalizerService : ILocalizerService
{
    private readonly ILocalizationsService _localizationsService;
    private readonly IMemoryCache _cache;

    public LocalizerService(IMemoryCache cache,
        ILocalizationsService localizationsService)
    {
        _cache = cache;
        _localizationsService = localizationsService;
    }

    public async Task RefreshLocalizationData()
    {
        RefreshData(await _localizationsService.GetLocalizations(null));
    }

    public Dictionary<string, string>? GetAllLocalizations(CultureInfo cultureInfo)
    {
        if (!_cache.TryGetValue(GetLocaleKey(cultureInfo), out Dictionary<string, string> localizationData))
        {
            _cache.TryGetValue(GetLocaleKey(UserLocalizationService.DefaultCulture), out localizationData);
        }

        return localizationData;
    }

    public string? GetValue(CultureInfo cultureInfo, string key)
    {
        string? value = null;
        var isStored = _cache.TryGetValue(GetLocaleKey(cultureInfo), out Dictionary<string, string> localizationData) && localizationData.TryGetValue(key, out value);
        
        return value;
    }
    
    private string GetLocaleKey(CultureInfo cultureInfo)
    {
        // Example: culture "en-US" maps to cache key "locale_en-US".
        return "locale_" + cultureInfo.Name;
    }
    
    private void RefreshData(CultureInfo cultureInfo, List<Domain.Localization.LocalizationData> translations)
    {
        if (cultureInfo == null)
        {
            throw new ArgumentNullException(nameof(cultureInfo));
        }
        
        if (translations == null)
        {
            throw new ArgumentNullException(nameof(translations));
        }
        
        var data = new Dictionary<string, string>();
        
        foreach (var item in translations)
        {
            // Dictionary.Add throws on a key repeated within one culture. An entry with no
            // translations is stored as null, which GetValue returns as a miss.
            data.Add(item.Key, GetTranslation(item.Translations));
        }
        
        // The whole dictionary for the culture is replaced, so keys missing from the new data
        // disappear.
        _cache.Remove(GetLocaleKey(cultureInfo));
        _cache.Set(GetLocaleKey(cultureInfo), data);
    }
    
    private void RefreshData(Dictionary<string, List<Domain.Localization.LocalizationData>> localizations)
    {
        if (localizations != null)
        {
            foreach (var localization in localizations)
            {
                // GetCultureInfo throws CultureNotFoundException for a name the runtime does not
                // know, which stops the remaining cultures from being refreshed.
                var cultureInfo = CultureInfo.GetCultureInfo(localization.Key);
                RefreshData(cultureInfo, localization.Value);
            }
        }
    }
    
    private string? GetTranslation(List<Domain.Localization.Translation>? value)
    {
        if (value == null || value.Count == 0)
        {
            return null;
        }
        
        // Only the first translation of an entry is used.
        return value.FirstOrDefault()?.Value;
    }
}
