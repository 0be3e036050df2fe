namespace Norsaro.EmployeeDossier.Application.Abstraction.HRCore;

/// <summary>
/// Writes go to the backend's queue; their state is polled until it reports "Finished".
/// </summary>
public interface IGenericWriteService
{
    Task<GenericWriteRequest?> EnqueueWrite<T>(string? accessToken, string? clientId, string? employeeId, T data);
    Task<GenericWriteRequest?> GetWriteState(string? accessToken, string? clientId, string? requestId);
}
