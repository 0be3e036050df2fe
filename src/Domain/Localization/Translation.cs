/*
 * One translated text of a key, kept in LocalizationData.Translations.
 */
namespace Norsaro.EmployeeDossier.Domain.Localization;

public class Translation
{
    public string? Value { get; set; }
}
