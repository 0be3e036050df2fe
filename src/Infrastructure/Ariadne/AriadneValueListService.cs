/*
 * Fetches the two notification value lists from the backend. Each is one GET to
 * api/clients/{clientId}/valuelists/ followed by the list's name, with the language in the query
 * string. Both go through GetJsonAsync, so a non-success status gives null rather than an
 * exception.
 */
using Norsaro.EmployeeDossier.Application.Abstraction.Ariadne;
using Norsaro.EmployeeDossier.Domain.Ariadne;

namespace Norsaro.EmployeeDossier.Infrastructure.Ariadne;

public class AriadneValueListService(HttpClient httpClient) : IAriadneValueListService
{
    public Task<List<ValueListItem>?> GetNotificationsFromDigitalFileValues(string? accessToken, string? clientId, string language) =>
        httpClient.GetJsonAsync<List<ValueListItem>>($"api/clients/{clientId}/valuelists/NotificationsFromDigitalFile?language={language}", accessToken);

    public Task<List<ValueListItem>?> GetEmailAddressForDigitalFileNotificationsValues(string? accessToken, string? clientId, string language) =>
        httpClient.GetJsonAsync<List<ValueListItem>>($"api/clients/{clientId}/valuelists/EmailAddressForDigitalFileNotifications?language={language}", accessToken);
}
