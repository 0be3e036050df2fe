using Norsaro.EmployeeDossier.Domain.Ariadne;

namespace Norsaro.EmployeeDossier.Application.Abstraction.Ariadne;

public interface IAriadneService
{
    /// <summary>
    /// The employee's notification profile; language is a two-letter code such as "NL".
    /// </summary>
    Task<AriadneEmployeeNotificationsProfile?> GetProfile(string? accessToken, string? clientId, string? employeeId, string language);
}
