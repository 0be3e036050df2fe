/*
 * Fetches, per client and language, the value lists whose codes the profile's two notification
 * settings hold.
 */
using Norsaro.EmployeeDossier.Domain.Ariadne;

namespace Norsaro.EmployeeDossier.Application.Abstraction.Ariadne;

public interface IAriadneValueListService
{
    Task<List<ValueListItem>?> GetNotificationsFromDigitalFileValues(string? accessToken, string? clientId, string language);
    Task<List<ValueListItem>?> GetEmailAddressForDigitalFileNotificationsValues(string? accessToken, string? clientId, string language);
}
