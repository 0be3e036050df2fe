/*
 * Renders nothing. On initialization it sends the user to the "authentication/login" route through
 * NavigateToLogin from the WebAssembly authentication library.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Pages
{
    public class RedirectToLogin: ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        protected override void OnInitialized()
        {
            Navigation.NavigateToLogin("authentication/login");
        }
    }
}
