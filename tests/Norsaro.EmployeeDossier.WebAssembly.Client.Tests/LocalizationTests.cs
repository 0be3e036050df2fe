/*
 * Checks the string localizer and the localizer service: how arguments are formatted, what a
 * missing key returns, and how a culture without cached strings falls back. It also checks when a
 * session language is written to the browser culture store through JS interop.
 */
using System.Globalization;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Norsaro.EmployeeDossier.Application.Abstraction.Localization;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;
using Xunit;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Tests;

public class LocalizationTests : AppTestContext
{
    [Fact]
    public void Localizer_formats_arguments_and_returns_a_missing_key_as_not_found()
    {
        var localizer = Services.GetRequiredService<IStringLocalizer>();

        // The argument fills the key's placeholder.
        Assert.Equal("abc is not a valid year.", localizer["PayrollFile.InvalidYear", "abc"].Value);
        var missing = localizer["No.Such.Key", "abc"];
        // A missing key comes back as the key itself, with no formatting even though an argument
        // was passed.
        Assert.Equal("No.Such.Key", missing.Value);
        Assert.True(missing.ResourceNotFound);
    }

    [Fact]
    public void Uncached_culture_falls_back_to_en_US_for_all_strings_but_not_for_one_value()
    {
        var localizerService = Services.GetRequiredService<ILocalizerService>();
        var german = new CultureInfo("de-DE");

        // German has no cached strings. The full dictionary falls back to en-US, but a single
        // lookup returns null instead, while nl-NL yields the Dutch value.
        Assert.Equal("Home", localizerService.GetAllLocalizations(german)!["General.Home"]);
        Assert.Equal("Jaar", localizerService.GetValue(new CultureInfo("nl-NL"), "General.Year"));
        Assert.Null(localizerService.GetValue(german, "General.Home"));
    }

    [Theory]
    [InlineData("nl-NL", "fr-FR", "en-US")]
    [InlineData("en-US", "NL-nl", "nl-NL")]
    [InlineData("nl-NL", "nl-NL", null)]
    public async Task Session_language_is_stored_as_the_browser_culture_when_it_changes(string stored, string language, string? expected)
    {
        JSInterop.Setup<string>("blazorCulture.get").SetResult(stored);
        // Every set call is accepted and recorded, so Invocations shows which culture name was
        // written.
        var set = JSInterop.SetupVoid("blazorCulture.set", _ => true);
        set.SetVoidResult();

        var changed = await Services.GetRequiredService<UserLocalizationService>().SetCurrentLanguageAsync(language);

        Assert.Equal(expected != null, changed);
        Assert.Equal(expected == null ? [] : [expected], set.Invocations.Select(invocation => (string)invocation.Arguments[0]!));
    }
}
