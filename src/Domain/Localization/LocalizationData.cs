namespace Norsaro.EmployeeDossier.Domain.Localization;

/// <summary>
/// One translation key with its translations in one language.
/// </summary>
public class LocalizationData
{
    public string Key { get; set; } = string.Empty;
    public List<Translation>? Translations { get; set; }
}
