namespace Norsaro.EmployeeDossier.WebAssembly.Client.Classes;

/// <summary>
/// Search on the document pages; the pages inject it but do not search yet.
/// </summary>
public interface ISearchHandler
{
}
