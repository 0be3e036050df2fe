namespace Norsaro.EmployeeDossier.Domain.Session;

/// <summary>
/// The signed-in employee's session as the backend hands it out.
/// </summary>
public class SessionData
{
    public Employee? Employee { get; set; }
    public string? Language { get; set; }
    public bool PayrollEnabled { get; set; }
    public bool DossierEnabled { get; set; }
}
