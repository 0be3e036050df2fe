/*
 * One value-list entry: the Code a setting stores, plus Description.
 */
namespace Norsaro.EmployeeDossier.Domain.Ariadne;

public class ValueListItem
{
    public string? Code { get; set; }
    public string? Description { get; set; }
}
