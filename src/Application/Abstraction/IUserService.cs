using System.Security.Claims;
using Norsaro.EmployeeDossier.Domain.Session;

namespace Norsaro.EmployeeDossier.Application.Abstraction;

/// <summary>
/// Holds the signed-in user, with the access token in its ClaimTypes.Authentication claim, and the
/// session the backend hands out for that user.
/// </summary>
public interface IUserService
{
    Task SetUser(ClaimsPrincipal user);
    ClaimsPrincipal? GetUser();
    string? GetAccessToken();
    SessionData? GetSessionData();
}
