/*
 * Posts write data of any type as JSON to the employee's writes route, and reads a write's state
 * by its request id. Both replies come back as GenericWriteRequest, or null on a non-success
 * status.
 */
using Norsaro.EmployeeDossier.Application.Abstraction.HRCore;

namespace Norsaro.EmployeeDossier.Infrastructure.HRCore;

public class GenericWriteService(HttpClient httpClient) : IGenericWriteService
{
    public Task<GenericWriteRequest?> EnqueueWrite<T>(string? accessToken, string? clientId, string? employeeId, T data) =>
        httpClient.PostJsonAsync<GenericWriteRequest>($"api/clients/{clientId}/employees/{employeeId}/writes", accessToken, data);

    public Task<GenericWriteRequest?> GetWriteState(string? accessToken, string? clientId, string? requestId) =>
        httpClient.GetJsonAsync<GenericWriteRequest>($"api/clients/{clientId}/writes/{requestId}", accessToken);
}
