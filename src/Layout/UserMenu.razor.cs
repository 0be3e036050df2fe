/*
 * Renders the layout's profile menu: a person icon that, for authorized users, opens a personal
 * settings link in a new tab, a Profile item and a Log out link to /Logout. The Profile item
 * appears only when the session has both payroll and dossier enabled. It has no Path, so
 * MenuItemClicked recognises its click by Value and calls OpenProfileDialog. That method loads the
 * employee profile and two value lists in parallel behind a busy dialog, then passes them to
 * ProfileDialog. The component re-renders when the shared AppState raises OnChange; it subscribes
 * after its first render and unsubscribes on dispose.
 */
using Radzen;
using Serilog;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;
using Norsaro.EmployeeDossier.WebAssembly.Client.Dialogs;
using Norsaro.EmployeeDossier.Domain.Ariadne;
using Microsoft.Extensions.Localization;
using Norsaro.EmployeeDossier.Application.Abstraction.Ariadne;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Layout;

public class UserMenu : ComponentBase, IDisposable
{
    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;

    [Inject]
    private IStringLocalizer _localizer { get; set; } = null!;

    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private NotificationService NotificationService { get; set; } = null!;
    
    [Inject]
    private Services.AppStateService AppState { get; set; } = null!;

    [Inject]
    private IAriadneService AriadneService { get; set; } = null!;

    [Inject]
    private IAriadneValueListService AriadneValueListService { get; set; } = null!;

    [Inject]
    private Application.Abstraction.IUserService UserService { get; set; } = null!;

    /// <summary>
    /// Links the Profile item's Value to the check in MenuItemClicked. Both places must use this
    /// constant, or the click opens nothing.
    /// </summary>
    private static string MENU_ITEM_PROFILE = "Profile";

    /// <summary>
    /// Holds the one delegate that OnStateChanged returns, so the -= in Dispose removes exactly the
    /// handler added after the first render. A fresh lambda would not match it.
    /// </summary>
    private Action? _stateChangedHandler;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        builder.AddComponentParameter(2, "class", "m-0 p-0");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<RadzenStack>(4);
            stackBuilder.AddComponentParameter(5, "class", "col-12 p-0 m-0");
            stackBuilder.AddComponentParameter(6, "JustifyContent", JustifyContent.Center);
            stackBuilder.AddComponentParameter(7, "AlignItems", AlignItems.End);
            stackBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(menuBuilder =>
            {
                menuBuilder.OpenComponent<RadzenProfileMenu>(9);
                menuBuilder.AddComponentParameter(10, "class", "profile-menu-view");
                // This single Click handler receives every item in the menu. Items other than
                // Profile pass through MenuItemClicked without effect.
                menuBuilder.AddComponentParameter(11, "Click", EventCallback.Factory.Create<RadzenProfileMenuItem>(this, MenuItemClicked));
                menuBuilder.AddAttribute(12, "Template", (RenderFragment)(templateBuilder =>
                {
                    templateBuilder.OpenComponent<RadzenIcon>(13);
                    templateBuilder.AddComponentParameter(14, "Icon", "person");
                    templateBuilder.AddComponentParameter(15, "Style", "font-size:xx-large;margin-top:5px;margin-right:5px;-webkit-text-stroke: 1px #1a313b;");
                    templateBuilder.CloseComponent();
                }));
                menuBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(authStateBuilder =>
                {
                    authStateBuilder.OpenComponent<CascadingAuthenticationState>(17);
                    authStateBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(authViewBuilder =>
                    {
                        authViewBuilder.OpenComponent<AuthorizeView>(19);
                        authViewBuilder.AddAttribute(20, "Authorized", (RenderFragment<AuthenticationState>)(context => itemsBuilder =>
                        {
                            itemsBuilder.OpenComponent<RadzenProfileMenuItem>(21);
                            itemsBuilder.AddComponentParameter(22, "class", "profile-menu-item profile-menu-item-settings");
                            itemsBuilder.AddComponentParameter(23, "Text", (string)_localizer["General.PersonalSettings"]);
                            itemsBuilder.AddComponentParameter(24, "Target", "_blank");
                            itemsBuilder.AddComponentParameter(25, "Path", "https://user.portal.example/");
                            itemsBuilder.AddComponentParameter(26, "Icon", "person");
                            itemsBuilder.CloseComponent();

                            itemsBuilder.OpenComponent<RadzenProfileMenuItem>(28);
                            // Evaluated on every render, so visibility follows the current session
                            // data whenever the menu re-renders.
                            itemsBuilder.AddComponentParameter(29, "Visible", IsAccessAllowed());
                            itemsBuilder.AddComponentParameter(30, "class", "profile-menu-item profile-menu-item-profile");
                            itemsBuilder.AddComponentParameter(31, "Text", (string)_localizer["General.Profile"]);
                            itemsBuilder.AddComponentParameter(32, "Target", "_blank");
                            // This item has no Path and does nothing by itself; it relies on
                            // MenuItemClicked matching this Value.
                            itemsBuilder.AddComponentParameter(33, "Value", MENU_ITEM_PROFILE);
                            itemsBuilder.AddComponentParameter(34, "Icon", "person");
                            itemsBuilder.CloseComponent();

                            itemsBuilder.OpenComponent<RadzenProfileMenuItem>(36);
                            itemsBuilder.AddComponentParameter(37, "class", "profile-menu-item profile-menu-item-logout");
                            itemsBuilder.AddComponentParameter(38, "Text", (string)_localizer["General.LogOut"]);
                            itemsBuilder.AddComponentParameter(39, "Path", "/Logout");
                            itemsBuilder.AddComponentParameter(40, "Icon", "logout");
                            itemsBuilder.CloseComponent();
                        }));
                        authViewBuilder.CloseComponent();
                    }));
                    authStateBuilder.CloseComponent();
                }));
                menuBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);
        if (firstRender)
        {
            // Subscribes once, after the first render. If the component is disposed before then,
            // the -= in Dispose removes nothing and has no effect.
            AppState.OnChange += OnStateChanged();
        }
    }

    private async Task MenuItemClicked(RadzenProfileMenuItem menuItem)
    {
        // A null item, or any other Value, does nothing here.
        if (menuItem?.Value == MENU_ITEM_PROFILE)
        {
            await OpenProfileDialog();
        }
    }

    /// <summary>
    /// Shows a busy dialog, loads the profile and both value lists in parallel, closes the busy
    /// dialog, then opens the profile dialog. The profile dialog opens only if the session has an
    /// employee and all three loaded.
    /// </summary>
    private async Task OpenProfileDialog()
    {
        // These stay null unless all three requests succeed, and they are read only while
        // openDialog is still true.
        AriadneEmployeeNotificationsProfile? employeeProfile = null;
        List<ValueListItem>? notificationsFromDigitalFileValues = null;
        List<ValueListItem>? emailAddressForDigitalFileNotificationsValues = null;

        //this variable is used to handle errors when fetching employee data
        var openDialog = false;

        try
        {
            // Open is not awaited, so loading continues while the busy dialog is shown. The dialog
            // has no close button and ignores Esc, so only the finally block closes it.
            DialogService.Open<BusyCardPage>("Loading", null, new DialogOptions()
            {
                Width = "150px",
                Height = "150px",
                ShowClose = false,
                ShowTitle = false,
                CloseDialogOnEsc = false,
                CssClass = "rz-border-radius-2 loading-dialog"
            });

            // With no session data or no employee, the requests are skipped and the busy dialog
            // closes. Nothing else is shown, not even an error notification.
            var sessionData = UserService?.GetSessionData();

            openDialog = sessionData?.Employee is not null;

            if (openDialog)
            {
                var accessToken = UserService.GetAccessToken();
                // Language must be a valid culture name; for example, "de-CH" yields the code "DE"
                // used below. A null or unknown name throws here, and the catch block handles it.
                var cultureInfo = new System.Globalization.CultureInfo(sessionData.Language);

                // All three requests start here and run in parallel; none is awaited until
                // Task.WhenAll.
                var employeeProfileTask = AriadneService.GetProfile(
                        accessToken,
                        sessionData.Employee.ClientId,
                        sessionData.Employee.Id,
                        cultureInfo.TwoLetterISOLanguageName.ToUpper());


                var notificationsFromDigitalFileValuesTask = AriadneValueListService.GetNotificationsFromDigitalFileValues(
                    accessToken,
                    sessionData.Employee.ClientId,
                    cultureInfo.TwoLetterISOLanguageName.ToUpper());

                var emailAddressForDigitalFileNotificationsValuesTask = AriadneValueListService.GetEmailAddressForDigitalFileNotificationsValues(
                    accessToken,
                    sessionData.Employee.ClientId,
                    cultureInfo.TwoLetterISOLanguageName.ToUpper());

                // If any request throws, WhenAll rethrows and the catch block handles it. The
                // awaits after it only read results from tasks that have already finished.
                await Task.WhenAll(
                      employeeProfileTask,
                      notificationsFromDigitalFileValuesTask,
                      emailAddressForDigitalFileNotificationsValuesTask);

                // A request that fails gives null, which is handled like an exception.
                employeeProfile = await employeeProfileTask ?? throw new HttpRequestException("The profile could not be loaded.");
                notificationsFromDigitalFileValues = await notificationsFromDigitalFileValuesTask ?? throw new HttpRequestException("A value list could not be loaded.");
                emailAddressForDigitalFileNotificationsValues = await emailAddressForDigitalFileNotificationsValuesTask ?? throw new HttpRequestException("A value list could not be loaded.");
            }
        }
        catch (Exception ex)
        {
            // Without the profile and both lists the dialog stays closed, and the user is told.
            openDialog = false;
            // Logs the full exception, while the user sees only the localized message.
            Log.Error(ex, "Loading the profile failed");
            NotificationService.Notify(NotificationSeverity.Error, _localizer["Profile.Load.Error"]);
        }
        finally
        {
            // Runs on success, on failure and on the no-employee path, so the busy dialog is
            // closed on every path before the profile dialog can open.
            DialogService.Close();
        }

        //open dialog
        if (openDialog)
        {
            // Dictionary keys are matched to ProfileDialog's parameter names by name, so renaming
            // either side breaks the hand-over of the loaded data.
            await DialogService.OpenAsync<ProfileDialog>((string)_localizer["General.Profile"],
                              new Dictionary<string, object> {
                                         { "EmployeeProfile", employeeProfile },
                                         { "NotificationsFromDigitalFileValues", notificationsFromDigitalFileValues },
                                         { "EmailAddressForDigitalFileNotificationsValues", emailAddressForDigitalFileNotificationsValues }
                              }, new DialogOptions()
                              {
                                  ShowClose = true,
                                  ShowTitle = true,
                                  CloseDialogOnEsc = true,
                                  CssClass = "rz-border-radius-2 mobile-full-height",
                              });
        }
    }

    private bool IsAccessAllowed()
    {
        var sessionData = UserService?.GetSessionData();
        // Both flags must be true. Missing session data hides the Profile item.
        return sessionData is not null && sessionData.PayrollEnabled && sessionData.DossierEnabled;
    }
    
    public void Dispose() {
        // Removes the cached delegate added in OnAfterRender.
        AppState.OnChange -= OnStateChanged();
    }

    private Action OnStateChanged()
    {
        // The first call creates the handler and every later call returns the same one.
        // InvokeAsync runs StateHasChanged on the renderer's context, because OnChange can be
        // raised outside this component's own event handling.
        return _stateChangedHandler ??= async () =>
        {
            await InvokeAsync(StateHasChanged);
        };
    }
}
