/*
 * Signs the user out at the identity provider. On initialization it reads the stored id_token from
 * browser localStorage through JS interop, then does a full page load to the configured
 * end-session endpoint with that token as id_token_hint. Any exception during this is caught, and
 * the page only shows its title.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Pages
{
    [Route("/Logout")]
    public class Logout : ComponentBase
    {
        [Inject]
        private IConfiguration? Configuration { get; set; }

        [Inject] private IJSRuntime? JSRuntime { get; set; }

        [Inject] private NavigationManager? _navigationManager { get; set; }

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();
            try
            {
                string? idToken = await JSRuntime!.InvokeAsync<string?>("localStorage.getItem", "id_token");
                // Concatenating a null token or a null setting adds nothing, so a missing token
                // still yields a URL ending in "?id_token_hint=".
                string? endSessionEndpointUrl = Configuration!["EmployeeDossier:Security:ProviderOptions:EndSessionEndpoint"] + "?id_token_hint=" + idToken;
                // forceLoad leaves the single-page app so the browser itself loads the provider's
                // end-session page.
                _navigationManager!.NavigateTo(endSessionEndpointUrl, forceLoad: true);
            }
            catch
            {
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "EmployeeDossier\r\n");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(1);
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(3, "Logout");
            }
            ));
            __builder.CloseComponent();
        }
    }
}
