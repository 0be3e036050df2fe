/*
 * Shows a dialog for editing an employee's notification profile, with drop-down options supplied
 * by the caller. Saving checks the private email address, takes the client and employee ids from
 * the session, enqueues the profile as a write and polls that write's state until it reports
 * finished or ten seconds pass. The dialog then closes and returns the profile to its opener.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using Radzen.Blazor;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Application.Abstraction.HRCore;
using Norsaro.EmployeeDossier.Domain.Ariadne;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Dialogs
{
    public partial class ProfileDialog : ComponentBase
    {
        [Inject] IUserService UserService { get; set; }
        [Inject] IGenericWriteService GenericWriteService { get; set; }
        [Inject] DialogService DialogService { get; set; }
        [Inject] NotificationService NotificationService { get; set; }
        [Inject] IStringLocalizer _localizer { get; set; }

        /// <summary>
        /// The default instance gives the form a profile to bind, and gives IsEmailValid one to
        /// read, when the opener supplies none.
        /// </summary>
        [Parameter] public AriadneEmployeeNotificationsProfile EmployeeProfile { get; set; } = new AriadneEmployeeNotificationsProfile();
        [Parameter] public List<ValueListItem> NotificationsFromDigitalFileValues { get; set; }
        [Parameter] public List<ValueListItem> EmailAddressForDigitalFileNotificationsValues { get; set; }

        private RadzenDropDown<string> NotificationsFromDigitalFileDropDown { get; set; }
        private RadzenDropDown<string> EmailAddressForDigitalFileNotificationsDropDown { get; set; }

        private bool IsBusy { get; set; } = false;

        private bool IsEmailValid()
        {
            // An empty or null private address counts as valid, so the field is optional; a
            // non-empty value must parse as a MailAddress, so text without an @ is rejected.
            return string.IsNullOrEmpty(EmployeeProfile.EmailAddressPrivate) || MailAddress.TryCreate(EmployeeProfile.EmailAddressPrivate, out MailAddress emailAddress);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        private async Task CancelClick()
        {
            // Closing without a result returns null to the opener, which can tell a cancel apart
            // from a save.
            DialogService.Close();
        }

        private async Task SaveClick()
        {
            try
            {
                IsBusy = true;
                // An invalid address or missing session data leaves the dialog open without any
                // message; a failed enqueue is handled like an exception.
                if (IsEmailValid())
                {
                    var employeeData = UserService?.GetSessionData();
                    if (employeeData?.Employee != null)
                    {
                        var accessToken = UserService.GetAccessToken();
                        // A null enqueue result becomes an exception, so the check below is always
                        // true when reached.
                        var result = await GenericWriteService.EnqueueWrite(accessToken, employeeData.Employee.ClientId, employeeData.Employee.Id, EmployeeProfile) ?? throw new HttpRequestException("The profile could not be saved.");
                        if (result != null)
                        {
                            var cancellationTokenSource = new CancellationTokenSource();
                            cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(10));
                            // Polling ends on a null result, on a status that equals "Finished"
                            // exactly (case matters), or after ten seconds. A timeout still closes
                            // the dialog as saved.
                            while(result != null && (result.Status == null || !result.Status.Status.Equals("Finished")) && !cancellationTokenSource.IsCancellationRequested)
                            {
                                // Each poll uses the request id of the previous result.
                                result = await GenericWriteService.GetWriteState(accessToken, employeeData.Employee.ClientId, result.RequestId);
                                // Polls run about every 100 ms, plus call time, so there are at
                                // most about a hundred.
                                await Task.Delay(100);
                            }
                            await Task.Delay(2000);
                            // The edited profile goes back as the dialog result.
                            DialogService.Close(EmployeeProfile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The dialog stays open, and the user is told that saving failed.
                Log.Error(ex, "Saving the profile failed");
                NotificationService.Notify(NotificationSeverity.Error, _localizer["Profile.Save.Error"]);
            }
            finally
            {
                // This always clears the busy state on the save button, including after an
                // exception.
                IsBusy = false;
            }
        }
    }
}
