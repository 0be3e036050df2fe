using System.Security.Claims;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Domain.Session;

namespace Norsaro.EmployeeDossier.Infrastructure.Security;

public class UserService(HttpClient httpClient) : IUserService
{
    private ClaimsPrincipal? _user;
    private SessionData? _sessionData;

    /// <summary>
    /// Keeps the user and loads the session with the access token of its Authentication claim.
    /// </summary>
    public async Task SetUser(ClaimsPrincipal user)
    {
        _user = user;
        _sessionData = await httpClient.GetJsonAsync<SessionData>("api/session", GetAccessToken());
    }

    public ClaimsPrincipal? GetUser() => _user;

    public string? GetAccessToken() => _user?.FindFirst(ClaimTypes.Authentication)?.Value;

    public SessionData? GetSessionData() => _sessionData;
}
