/*
 * Reads and changes the culture name stored by browser JavaScript. Only en-US and nl-NL are
 * supported, with en-US as the fallback.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Services
{
    public class UserLocalizationService
    {
        public static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");
        private readonly List<CultureInfo> SupportedCultures = new List<CultureInfo>
            {
            new CultureInfo("en-US"),
            new CultureInfo("nl-NL"),
        };
        private IJSRuntime? _jSRuntime;
        public UserLocalizationService(IJSRuntime jSRuntime)
        {
            _jSRuntime = jSRuntime;
        }
        public async Task<CultureInfo?> GetCurrentLanguageAsync()
        {
            CultureInfo? result = null;
            var res = await _jSRuntime.InvokeAsync<string>("blazorCulture.get");

            if (!string.IsNullOrEmpty(res))
            {
                result = CultureInfo.GetCultureInfo(res);
            }
            // A null or empty stored value yields en-US, so the result is never null despite the
            // nullable type. An invalid name throws.
            return result ?? DefaultCulture;
        }

        /// <summary>
        /// Returns true only when it writes a new culture. For example, "NL-nl" with "en-US" stored
        /// writes "nl-NL" and returns true, while "fr-FR" maps to en-US and returns false if en-US
        /// is already stored.
        /// </summary>
        public async Task<bool> SetCurrentLanguageAsync(string language)
        {
            var changeCookie = false;
            // Null or empty input makes no JavaScript call and returns false.
            if (!string.IsNullOrEmpty(language))
            {
                var resultCulture = await _jSRuntime.InvokeAsync<string>("blazorCulture.get");

                var culture = GetCultureFromLanguage(language) ?? DefaultCulture;
                // The comparison is ordinal, so a stored "en-us" differs from "en-US" and is
                // rewritten.
                changeCookie = !string.Equals(culture.Name, resultCulture);

                if (changeCookie)
                {
                    await _jSRuntime.InvokeVoidAsync("blazorCulture.set", culture.Name);
                }
            }
            return changeCookie;
        }

        private CultureInfo? GetCultureFromLanguage(string language)
        {
            return SupportedCultures.FirstOrDefault(item => string.Equals(language, item.Name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
