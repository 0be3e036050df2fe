/*
 * Reads the employee's notification profile with one GET to the backend's client and employee
 * profile route, sending the access token. A non-success status gives null.
 */
using Norsaro.EmployeeDossier.Application.Abstraction.Ariadne;
using Norsaro.EmployeeDossier.Domain.Ariadne;

namespace Norsaro.EmployeeDossier.Infrastructure.Ariadne;

public class AriadneService(HttpClient httpClient) : IAriadneService
{
    public Task<AriadneEmployeeNotificationsProfile?> GetProfile(string? accessToken, string? clientId, string? employeeId, string language) =>
        httpClient.GetJsonAsync<AriadneEmployeeNotificationsProfile>($"api/clients/{clientId}/employees/{employeeId}/profile?language={language}", accessToken);
}
