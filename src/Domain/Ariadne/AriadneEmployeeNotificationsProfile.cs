namespace Norsaro.EmployeeDossier.Domain.Ariadne;

/// <summary>
/// The employee's notification profile. Both notification settings hold a ValueListItem code.
/// </summary>
public class AriadneEmployeeNotificationsProfile
{
    public string? EmailAddressPrivate { get; set; }
    public string? NotificationsFromDigitalFile { get; set; }
    public string? EmailAddressForDigitalFileNotifications { get; set; }
}
