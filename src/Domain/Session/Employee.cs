/*
 * Identifies the session's employee by client id and employee id.
 */
namespace Norsaro.EmployeeDossier.Domain.Session;

public class Employee
{
    public string? ClientId { get; set; }
    public string? Id { get; set; }
}
