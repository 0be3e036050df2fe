using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Models;

/// <summary>
/// The OIDC provider options of the "EmployeeDossier:Security:ProviderOptions" section, handed to
/// the authentication library like the built-in ones.
/// </summary>
public class CustomOidcProviderOptions : OidcProviderOptions
{
}
