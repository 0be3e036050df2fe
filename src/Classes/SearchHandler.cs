/*
 * Implements ISearchHandler and adds no members of its own.
 */
namespace Norsaro.EmployeeDossier.WebAssembly.Client.Classes;

public class SearchHandler : ISearchHandler
{
}
