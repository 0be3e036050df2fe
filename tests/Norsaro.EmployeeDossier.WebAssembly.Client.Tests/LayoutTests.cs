/*
 * Renders the main layout, home page, counter and router under bUnit and checks what a signed-in
 * employee sees. It covers the forward from the start page, the page body placed inside the
 * layout, the year sidebar and its collapse rule, the user menu, and the profile dialog's load,
 * validation and save. Most layout tests sign in with loadSession false and then render through
 * RenderLayout, so session data checked afterwards must come from the layout itself. That is why
 * assertions wait with WaitForAssertion or WaitForElement instead of reading the markup at once.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Application.Abstraction.Ariadne;
using Norsaro.EmployeeDossier.WebAssembly.Client.Layout;
using Norsaro.EmployeeDossier.WebAssembly.Client.Models;
using Norsaro.EmployeeDossier.WebAssembly.Client.Pages;
using Xunit;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Tests;

public class LayoutTests : AppTestContext
{
    /// <summary>
    /// Read from the test services, so its Uri shows where a rendered component sent the user.
    /// </summary>
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Sets the current address to a year page before rendering, and passes a plain text Body whose
    /// "page body" text shows whether the layout placed the page inside its article.
    /// </summary>
    private IRenderedComponent<MainLayout> RenderLayout()
    {
        Navigation.NavigateTo("/documents/2026");
        return Render<MainLayout>(parameters => parameters.Add(p => p.Body, (RenderFragment)(body => body.AddContent(0, "page body"))));
    }

    /// <summary>
    /// Reads the stored private e-mail back through the profile service, using the same client,
    /// employee and country values as the failing profile path below. Save and cancel are then
    /// judged by what was stored, not by what the dialog shows. Yields null if no profile comes
    /// back.
    /// </summary>
    private async Task<string?> StoredPrivateEmail() =>
        (await Services.GetRequiredService<IAriadneService>().GetProfile(Token("employee-nl"), "100", "1001", "NL"))?.EmailAddressPrivate;

    [Fact]
    public void Home_forwards_to_this_years_documents()
    {
        Render<Home>();

        // The expected year is computed when the test runs, so the test holds in any year.
        Assert.Equal($"http://localhost/documents/{DateTime.UtcNow.Year}", Navigation.Uri);
    }

    [Fact]
    public async Task Layout_hands_the_user_with_its_access_token_to_the_user_service_and_shows_the_page()
    {
        // The session is not loaded here, so the two user-service checks below pass only if
        // rendering the layout stored the token and loaded the session.
        await SignIn("employee-en", loadSession: false);
        var layout = RenderLayout();

        layout.WaitForAssertion(() => Assert.Contains("page body", layout.Find("article").TextContent));
        var userService = Services.GetRequiredService<IUserService>();
        Assert.Equal(Token("employee-en"), userService.GetAccessToken());
        Assert.Equal("2001", userService.GetSessionData()!.Employee!.Id);
    }

    [Fact]
    public async Task Session_without_dossier_sees_the_unauthorized_message_and_no_profile_entry()
    {
        await SignIn("employee-en-no-dossier", loadSession: false);
        var layout = RenderLayout();

        // Equal after Trim, not Contains, so the article must hold only this message and not the
        // page body.
        layout.WaitForAssertion(() => Assert.Equal("You are not authorized to use the employee dossier.", layout.Find("article").TextContent.Trim()));
        Assert.Empty(layout.FindAll(".profile-menu-item-profile"));
    }

    [Theory]
    [InlineData(768, "rz-sidebar-collapsed")]
    [InlineData(769, "rz-sidebar-expanded")]
    public async Task Sidebar_lists_home_and_the_years_and_collapses_after_a_click_on_a_narrow_screen(int width, string afterClick)
    {
        // The mocked width decides the mode. At 768 a year click collapses the sidebar, while at
        // 769 it stays expanded, so 768 is the widest width still treated as narrow.
        JSInterop.Setup<BrowserDimension>("getDimensions").SetResult(new BrowserDimension { Width = width, Height = 800 });
        await SignIn("employee-nl", loadSession: false);
        var layout = RenderLayout();
        var sidebar = () => layout.Find(".sidebar-left-view").ClassName;

        // Order matters: Home, then the Year heading, then the years newest first.
        layout.WaitForAssertion(() => Assert.Equal(["Home", "Year", "2026", "2025"], layout.FindAll(".sidebar-left-view .rz-navigation-item-text").Select(item => item.TextContent)));
        // The year links are relative, with no leading slash.
        Assert.Equal(["documents/2026", "documents/2025"], layout.FindAll(".sidebar-panel-menu-item-year-item a").Select(link => link.GetAttribute("href")));
        // The toggle first expands the sidebar. A year click then collapses it only at the narrow
        // width, and a second toggle flips whichever state that click left.
        layout.Find(".sidebar-toggle-button").Click();
        layout.WaitForAssertion(() => Assert.Contains("rz-sidebar-expanded", sidebar()));
        layout.Find(".sidebar-panel-menu-item-year-item").Click();
        layout.WaitForAssertion(() => Assert.Contains(afterClick, sidebar()));
        layout.Find(".sidebar-toggle-button").Click();
        layout.WaitForAssertion(() => Assert.Contains(afterClick == "rz-sidebar-expanded" ? "rz-sidebar-collapsed" : "rz-sidebar-expanded", sidebar()));
    }

    [Fact]
    public async Task User_menu_offers_personal_settings_profile_and_logout()
    {
        await SignIn("employee-nl", loadSession: false);
        var layout = RenderLayout();

        layout.WaitForAssertion(() => Assert.Equal(["Personal settings", "Profile", "Log out"], layout.FindAll(".profile-menu-item .rz-navigation-item-text").Select(item => item.TextContent)));
        // Personal settings leads to an external portal, while logout is a path on the app's own
        // host.
        Assert.Equal("https://user.portal.example/", layout.Find(".profile-menu-item-settings a").GetAttribute("href"));
        Assert.Equal("/Logout", layout.Find(".profile-menu-item-logout a").GetAttribute("href"));
    }

    [Fact]
    public async Task Profile_dialog_shows_the_profile_in_the_sessions_language_and_saves_it()
    {
        await SignIn("employee-nl", loadSession: false);
        var layout = RenderLayout();
        // The profile entry only appears once the session is loaded, hence WaitForElement before
        // the click.
        layout.WaitForElement(".profile-menu-item-profile").Click();

        layout.WaitForAssertion(() => Assert.Equal("j.devries@example.org", layout.Find("#input-private-email").GetAttribute("value")));
        // The dialog labels are Dutch for the employee-nl session, while the menu texts checked
        // above are English.
        Assert.Contains("Melding per e-mail", layout.Find("#dialog-profile").TextContent);
        Assert.Contains("Privé e-mailadres", layout.Find("#dialog-profile").TextContent);
        layout.Find("#input-private-email").Change("nieuw@example.org");
        layout.Find("#button-save").Click();

        layout.WaitForAssertion(() => Assert.Empty(layout.FindAll("#dialog-profile")));
        // Checked through the service, so saving must have reached the stored profile and not just
        // closed the dialog.
        Assert.Equal("nieuw@example.org", await StoredPrivateEmail());
    }

    [Fact]
    public async Task Profile_dialog_refuses_an_invalid_email_and_cancel_closes_it_unsaved()
    {
        await SignIn("employee-nl", loadSession: false);
        var layout = RenderLayout();
        layout.WaitForElement(".profile-menu-item-profile").Click();
        // Changing the field triggers validation without any save.
        layout.WaitForElement("#input-private-email").Change("not an address");

        layout.WaitForAssertion(() => Assert.Contains("This e-mail address is not valid.", layout.Find("#dialog-profile").TextContent));
        layout.Find("#button-save").Click();
        // A fixed half-second wait gives a refused save time to close the dialog if it were going
        // to. Single then shows the dialog stayed open.
        await Task.Delay(500);
        Assert.Single(layout.FindAll("#dialog-profile"));
        layout.Find("#button-cancel").Click();
        layout.WaitForAssertion(() => Assert.Empty(layout.FindAll("#dialog-profile")));
        Assert.Equal("j.devries@example.org", await StoredPrivateEmail());
    }

    [Fact]
    public async Task Profile_dialog_stays_closed_and_the_user_is_told_when_the_profile_cannot_be_loaded()
    {
        // Set before sign-in so requests to this profile path fail. A count of exactly one failure
        // means the click made a single attempt and did not retry.
        FailingPath = "/api/clients/100/employees/1001/profile";
        await SignIn("employee-nl", loadSession: false);
        var layout = RenderLayout();
        layout.WaitForElement(".profile-menu-item-profile").Click();

        layout.WaitForAssertion(() =>
        {
            Assert.Contains("The profile could not be loaded.", layout.Find(".rz-notification").TextContent);
            // No dialog is rendered at all, not even an empty one.
            Assert.Empty(layout.FindAll(".rz-dialog"));
        });
        Assert.Equal(1, FailedRequests);
    }

    [Fact]
    public void Counter_counts_clicks()
    {
        var counter = Render<Counter>();

        counter.Find("button").Click();
        counter.Find("button").Click();

        Assert.Equal("Current count: 2", counter.Find("[role=status]").TextContent);
    }

    [Fact]
    public async Task Unknown_address_says_there_is_nothing()
    {
        await SignIn("employee-en", loadSession: false);
        // The address is set before the router renders, so Routes resolves it to its not-found
        // content.
        Navigation.NavigateTo("/no/such/page");
        var routes = Render<Routes>();

        routes.WaitForAssertion(() => Assert.Equal("Sorry, there's nothing at this address.", routes.Find("article").TextContent.Trim()));
    }
}
