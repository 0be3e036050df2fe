/*
 * Blazor WebAssembly layout that wraps every page in a header, a body, a footer and a collapsible
 * sidebar, and picks what the body shows from the sign-in and session state. After each render,
 * OnAfterRenderAsync reads the session from IUserService. When a session exists, it applies the
 * session's language to the default thread cultures. When none exists, it requests an access
 * token, attaches it to the signed-in user as a claim, passes that user to SetUser, and sets
 * IsPageLoaded once session data appears. BuildRenderTree then reads IsPageLoaded, IsAccessAllowed
 * and IsRootCallback to choose between the routed page, an unauthorized message and a loading
 * spinner, while signed-out visitors go to login unless the path already starts with
 * authentication.
 */
using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Radzen;
using Radzen.Blazor;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Domain.Session;
using Norsaro.EmployeeDossier.Infrastructure.Security;
using Norsaro.EmployeeDossier.WebAssembly.Client.Pages;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;
using Microsoft.AspNetCore.Components.Authorization;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Layout;

public class MainLayout: LayoutComponentBase
{
    [Inject] private IStringLocalizer _localizer { get; set; } = null!;
    [Inject] private UserLocalizationService LocalizationService { get; set; } = null!;
    [Inject] private IUserService UserService { get; set; } = null!;
    [Inject] private IAccessTokenProvider AccessTokenProvider { get; set; } = null!;
    [Inject] private AppStateService AppStateService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;
    
    /// <summary>
    /// Session cache shared by the render logic. IsAccessAllowed fills it only while it is null,
    /// and OnAfterRenderAsync overwrites it after every render.
    /// </summary>
    private SessionData? UserSessionData { get; set; } = null!;
    private RadzenSidebar SidebarView { get; set; } = null!;
    private bool SidebarExpanded { get; set; }
    private bool Responsive { get; set; }
    /// <summary>
    /// Gates the Authorized branch. While false, the body shows a spinner, or shows the page itself
    /// on root and authentication paths. It becomes true once UserService reports an authenticated
    /// user, or once session data exists after the token step.
    /// </summary>
    private bool IsPageLoaded { get; set; }
    /// <summary>
    /// Set while a token request is awaiting, so renders triggered in the meantime do not start a
    /// second request. The finally block resets it.
    /// </summary>
    private bool IsLoadingUserData { get; set; }

    /// <summary>
    /// Both flags must be set. For example, PayrollEnabled true and DossierEnabled false gives
    /// false, and the body then shows the General.Unauthorized text instead of the page.
    /// </summary>
    private bool IsAccessAllowed()
    {
        // The ??= asks UserService only when no session is cached yet. A null result stays null,
        // so access is denied.
        UserSessionData ??= UserService?.GetSessionData();
        
        return UserSessionData is not null && UserSessionData.PayrollEnabled && UserSessionData.DossierEnabled;
    }
    
    /// <summary>
    /// Reached from NavMenu through the Action&lt;bool&gt; passed in BuildRenderTree. InvokeAsync
    /// runs StateHasChanged on the renderer's context so the sidebar's Expanded attribute picks up
    /// the new value.
    /// </summary>
    private async Task SetSidebarExpanded(bool sidebarExpanded)
    {
        SidebarExpanded = sidebarExpanded;
        
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Wired to the header toggle through an EventCallback whose receiver is this component, so
    /// Blazor re-renders after the flip without an explicit StateHasChanged.
    /// </summary>
    private void SidebarToggleClick()
    {
        SidebarExpanded = !SidebarExpanded;
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Starts false so the first render shows the spinner, or the body on root and
        // authentication paths, until the user has been loaded.
        IsPageLoaded = false;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // The work runs on every render, the first one included, so a layout that renders only
        // once, such as the not-found page's, still loads the user.
        {
            // Re-read on each render so that a session created by SetUser during the token flow is
            // seen on the next pass.
            UserSessionData = UserService?.GetSessionData();
            
            if (UserSessionData != null)
            {
                if (!string.IsNullOrEmpty(UserSessionData?.Language))
                {
                    // The cultures change only when SetCurrentLanguageAsync returns true. An empty
                    // or null language leaves the current culture untouched.
                    if (await LocalizationService.SetCurrentLanguageAsync(UserSessionData.Language))
                    {
                        var languageInfo = await LocalizationService.GetCurrentLanguageAsync();
                        
                        // Both the formatting culture and the UI culture follow the session
                        // language, which also affects JsonStringLocalizer because it reads the
                        // current thread culture.
                        CultureInfo.DefaultThreadCurrentCulture = languageInfo;
                        CultureInfo.DefaultThreadCurrentUICulture = languageInfo;

                        // Signals AppStateService listeners so other components can re-render with
                        // the new language.
                        AppStateService.NotifyStateChanged();
                    }
                }
            }
            else
            {
                // Skipped once the page is loaded, and on the app root or authentication paths,
                // where the authentication pages handle sign-in themselves.
                if (!IsPageLoaded && !IsRootCallback())
                {
                    // Shortcut: if UserService already holds an authenticated user, the page
                    // counts as loaded without requesting a token.
                    IsPageLoaded = UserService.GetUser()?.Identity?.IsAuthenticated ?? false;
                    
                    if (IsPageLoaded)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                    else if (!IsLoadingUserData)
                    {
                        IsLoadingUserData = true;

                        try
                        {
                            // Taken from the authentication provider rather than UserService,
                            // because UserService has no authenticated user at this point.
                            var authenticationState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
                            
                            if (authenticationState.User.Identity?.IsAuthenticated == true)
                            {
                                if (!IsPageLoaded)
                                {
                                    // May answer from a cached token or report that an interactive
                                    // sign-in is needed. Statuses other than the two handled below
                                    // do nothing, so IsPageLoaded stays false and a later render
                                    // tries again.
                                    var accessToken = await AccessTokenProvider.RequestAccessToken();
                                    
                                    switch (accessToken.Status)
                                    {
                                        case AccessTokenResultStatus.Success:
                                            // If no token can be read, no claim is added and
                                            // SetUser is not called. IsPageLoaded then depends
                                            // only on whether session data already exists.
                                            if (accessToken.TryGetToken(out var token))
                                            {
                                                // Adds a second identity to the principal that
                                                // carries the raw token as a
                                                // ClaimTypes.Authentication claim, so SetUser
                                                // receives the token together with the user.
                                                authenticationState.User.AddIdentity(
                                                    new ClaimsIdentity(new List<Claim>()
                                                    {
                                                        new Claim(
                                                            ClaimTypes.Authentication,
                                                            token.Value)
                                                    }));

                                                await UserService!.SetUser(authenticationState.User);
                                            }

                                            // Counts as loaded only once SetUser has produced
                                            // session data. Otherwise the spinner stays up and the
                                            // next render repeats the flow.
                                            IsPageLoaded = UserService?.GetSessionData() != null;

                                            AppStateService.NotifyStateChanged();

                                            await InvokeAsync(StateHasChanged);
                                            break;
                                        // The provider needs an interactive sign-in. Its
                                        // InteractionOptions are passed on so the login route can
                                        // carry out that request.
                                        case AccessTokenResultStatus.RequiresRedirect:
                                            NavigationManager.NavigateToLogin("authentication/login",
                                                accessToken.InteractionOptions);
                                            break;
                                    }
                                }
                            }
                        }

                        finally
                        {
                            // Reset even when a call throws, so a later render can start a fresh
                            // attempt.
                            IsLoadingUserData = false;
                        }
                    }
                }
            }
        }
    }

    private bool IsRootCallback()
    {
        return string.IsNullOrWhiteSpace(NavigationManager.ToBaseRelativePath(NavigationManager.Uri)) ||
               NavigationManager.ToBaseRelativePath(NavigationManager.Uri).StartsWith("authentication");
    }
    
    /// <summary>
    /// False on authentication routes, so the NotAuthorized branch renders those pages instead of
    /// redirecting to login again.
    /// </summary>
    private bool CanNavigateToLogin()
    {
        return !NavigationManager.ToBaseRelativePath(NavigationManager.Uri).StartsWith("authentication");
    }

    /// <summary>
    /// Builds the Radzen host components, a header with the sidebar toggle and UserMenu, a body
    /// holding the routed page and footer, and the sidebar with NavMenu.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // RadzenComponents hosts Radzen's dialogs, notifications and similar popups, and is
        // rendered interactively on WebAssembly without prerendering.
        __builder.OpenComponent<RadzenComponents>(0);
        __builder.AddComponentRenderMode(new InteractiveWebAssemblyRenderMode(prerender: false));
        __builder.CloseComponent();
        __builder.AddMarkupContent(1, "\r\n\r\n");
        __builder.OpenComponent<RadzenLayout>(2);
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<RadzenHeader>(4);
            __builder2.AddAttribute(5, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<RadzenStack>(6);
                __builder3.AddAttribute(7, "Orientation", Orientation.Horizontal);
                __builder3.AddAttribute(8, "class", "col-12 header");
                __builder3.AddAttribute(9, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<RadzenStack>(10);
                    __builder4.AddAttribute(11, "class", "col-6 rz-p-0 rz-m-0");
                    __builder4.AddAttribute(12, "JustifyContent", JustifyContent.Center);
                    __builder4.AddAttribute(13, "AlignItems", AlignItems.Start);
                    __builder4.AddAttribute(14, "ChildContent", (RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<RadzenSidebarToggle>(15);
                        __builder5.AddAttribute(16, "class", "sidebar-toggle-button rz-m-0");
                        __builder5.AddAttribute(17, "Click", EventCallback.Factory.Create<EventArgs>(this, () => SidebarToggleClick()));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(18, "\r\n            ");
                    __builder4.OpenComponent<RadzenStack>(19);
                    __builder4.AddAttribute(20, "class", "col-6 rz-p-0 rz-m-0");
                    __builder4.AddAttribute(21, "JustifyContent", JustifyContent.Center);
                    __builder4.AddAttribute(22, "AlignItems", AlignItems.End);
                    __builder4.AddAttribute(23, "ChildContent", (RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<UserMenu>(24);
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(25, "\r\n    ");
            __builder2.OpenComponent<RadzenBody>(26);
            __builder2.AddAttribute(27, "class", "body-container col-12 rz-m-0 rz-p-0");
            __builder2.AddAttribute(28, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<RadzenStack>(29);
                __builder3.AddAttribute(30, "class", "m-0 p-0 h-100");
                __builder3.AddAttribute(31, "JustifyContent", JustifyContent.SpaceBetween);
                __builder3.AddAttribute(32, "Orientation", Orientation.Vertical);
                __builder3.AddAttribute(33, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenElement(34, "article");
                    __builder4.AddAttribute(35, "class", "content rz-p-0 rz-m-0");
                    // AuthorizeView chooses between the Authorized and NotAuthorized fragments
                    // from the cascading authentication state.
                    __builder4.OpenComponent<AuthorizeView>(37);
                    __builder4.AddAttribute(38, "Authorized", (RenderFragment<AuthenticationState>)((data) => (__builder5) =>
                    {
                        // Three-way choice. Once loaded, the access flags decide. Before that,
                        // root and authentication paths get the page itself, and every other path
                        // gets a spinner.
                        if (IsPageLoaded)
                        {
                            if (IsAccessAllowed())
                            {
                                __builder5.AddContent(39, Body);
                            }
                            else
                            {
                                __builder5.OpenComponent<RadzenStack>(40);
                                __builder5.AddAttribute(41, "class", "col-12 text-center");
                                __builder5.AddAttribute(42, "ChildContent", (RenderFragment)((__builder6) =>
                                {
                                    __builder6.OpenComponent<RadzenText>(43);
                                    __builder6.AddAttribute(44, "class", "col-12 mt-5 text-center text-error-message");
                                    // The localized message is shown when the session is missing
                                    // or either access flag is off.
                                    __builder6.AddAttribute(45, "Text", _localizer["General.Unauthorized"].Value);
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                            }
                        }
                        else if (IsRootCallback())
                        {
                            // Root and authentication pages render before the user is loaded, so
                            // sign-in callbacks can complete.
                            __builder5.AddContent(46, Body);
                        }
                        else
                        {
                            // Indeterminate spinner shown while OnAfterRenderAsync is still
                            // loading the user.
                            __builder5.OpenComponent<RadzenStack>(47);
                            __builder5.AddAttribute(48, "class", "col-12 mt-5");
                            __builder5.AddAttribute(49, "AlignItems", AlignItems.Center);
                            __builder5.AddAttribute(50, "ChildContent", (RenderFragment)((__builder6) =>
                            {
                                __builder6.OpenComponent<RadzenProgressBarCircular>(51);
                                __builder6.AddAttribute(52, "class", "progress-bar-loading");
                                __builder6.AddAttribute(53, "ProgressBarStyle", ProgressBarStyle.Base);
                                __builder6.AddAttribute(54, "Size", ProgressBarCircularSize.Small);
                                __builder6.AddAttribute(55, "Value", 100d);
                                __builder6.AddAttribute(56, "ShowValue", false);
                                __builder6.AddAttribute(57, "Mode", ProgressBarMode.Indeterminate);
                                __builder6.CloseComponent();
                            }));
                            __builder5.CloseComponent();
                        }
                    }));
                    __builder4.AddAttribute(58, "NotAuthorized", (RenderFragment<AuthenticationState>)((data) => (__builder5) =>
                    {
                        // Signed-out visitors are redirected, except on authentication routes,
                        // where the authentication page itself must render to finish sign-in or
                        // sign-out.
                        if (CanNavigateToLogin())
                        {
                            __builder5.OpenComponent<RedirectToLogin>(59);
                            __builder5.CloseComponent();
                        }
                        else
                        {
                            __builder5.AddContent(60, Body);
                        }
                    }));
                    __builder4.CloseComponent();
                    __builder4.CloseElement();
                    __builder4.AddMarkupContent(61, "\r\n\r\n            ");
                    // Footer under the article, holding a logo link to the app root and an
                    // external policy link.
                    __builder4.OpenComponent<RadzenStack>(62);
                    __builder4.AddAttribute(63, "class", "col-12 rz-m-0 footer");
                    __builder4.AddAttribute(64, "Gap", "0");
                    __builder4.AddAttribute(65, "ChildContent", (RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<RadzenStack>(66);
                        __builder5.AddAttribute(67, "Orientation", Orientation.Vertical);
                        __builder5.AddAttribute(68, "JustifyContent", JustifyContent.Center);
                        __builder5.AddAttribute(69, "AlignItems", AlignItems.Center);
                        __builder5.AddAttribute(70, "ChildContent", (RenderFragment)((__builder6) =>
                        {
                            __builder6.OpenComponent<RadzenLink>(71);
                            __builder6.AddAttribute(72, "Path", "/");
                            __builder6.AddAttribute(73, "class", "logo");
                            __builder6.AddAttribute(74, "Style", "width:300px; height:50px;");
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(75, "\r\n                    ");
                            __builder6.OpenComponent<RadzenLink>(76);
                            __builder6.AddAttribute(77, "Target", "_blank");
                            // Opens the disclosure policy in a new browser tab.
                            __builder6.AddAttribute(78, "Path", "https://www.company.example/trustpagina");
                            __builder6.AddAttribute(79, "Text", "Responsible disclosure policy");
                            __builder6.AddAttribute(80, "class", "site-policy-link rz-mt-2");
                            __builder6.CloseComponent();
                        }));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(81, "\r\n\r\n    ");
            __builder2.OpenComponent<RadzenSidebar>(82);
            __builder2.AddAttribute(83, "class", "sidebar-left-view");
            // Bound to SidebarExpanded, which both the header toggle and NavMenu change.
            __builder2.AddAttribute(84, "Expanded", SidebarExpanded);
            __builder2.AddAttribute(85, "Responsive", Responsive);
            __builder2.AddAttribute(86, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<NavMenu>(87);
                // Lets NavMenu set the sidebar state through SetSidebarExpanded.
                __builder3.AddAttribute(88, "SidebarExpanded", new Action<bool>(async (value) => await SetSidebarExpanded(value)));
                __builder3.CloseComponent();
            }));
            // Keeps the rendered sidebar instance in SidebarView.
            __builder2.AddComponentReferenceCapture(89, (reference) => SidebarView = (RadzenSidebar)reference);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
