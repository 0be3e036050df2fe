/*
 * IStringLocalizer that looks strings up in per-culture dictionaries held by ILocalizerService,
 * using the current thread culture. A missing key comes back as the key itself marked
 * ResourceNotFound, and the lookup also asks the service to reload translations. The formatted
 * indexer builds on the plain one and applies string.Format only to strings that were found.
 */
using Microsoft.Extensions.Localization;
using System.Collections;
using Norsaro.EmployeeDossier.Application.Abstraction.Localization;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Localization;

public class JsonStringLocalizer: IStringLocalizer
{
    private readonly ILocalizerService _localizerService;

    public JsonStringLocalizer(ILocalizerService localizerService)
    {
        _localizerService = localizerService;
    }

    public LocalizedString this[string name]
    {
        get
        {
            var value = GetString(name);

            return GetLocalizedString(name, value);
        }
    }

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            var format = this[name];
            
            // A missing key is returned unformatted. The key text is shown as is, and its
            // arguments are never applied.
            if (format.ResourceNotFound)
            {
                return format;
            }

            var value = string.Format(format.Value, arguments);

            return new LocalizedString(name, value, false);
        }
    }

    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
    {
        var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
        var localizationData = _localizerService.GetAllLocalizations(cultureInfo);

        if (localizationData == null)
        {
            // Thrown only when neither the current culture nor the default culture has cached
            // data. Because this is an iterator, the exception surfaces on the first enumeration,
            // not at the call.
            throw new Exception($"No localization data ({cultureInfo.Name}) found.");
        }
        
        foreach (var data in localizationData)
        {
            yield return new LocalizedString(data.Key, data.Value);
        }
    }
    
    private LocalizedString GetLocalizedString(string key, string? value)
    {
        // Example: key "General.Save" absent gives LocalizedString("General.Save", "General.Save",
        // true).
        return new LocalizedString(key, value ?? key, value == null);
    }
    
    private string? GetString(string key)
    {
        var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
        var value = _localizerService.GetValue(cultureInfo, key);
        
        if (value == null)
        {
            // A miss triggers a reload so that later lookups can find keys added since the cache
            // was filled.
            _localizerService.RefreshLocalizationData();
        }
        
        return value;
    }
}
