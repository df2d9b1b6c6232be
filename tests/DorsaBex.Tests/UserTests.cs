using System.Security.Claims;

namespace DorsaBex.Tests;

public class UserTests : AppTestContext
{
    private IRenderedComponent<App> OpenUsers()
    {
        SignIn(SamAdmin);
        var app = OpenApp("/users/manageusers");
        app.WaitForElement($"#tblRowName-{BeaManager.Key}");
        return app;
    }

    private static string[] ListedNames(IRenderedComponent<App> app) =>
        app.FindAll("#tblUserManagment tbody td[id^=tblRowName]").Select(cell => cell.TextContent.Trim()).ToArray();

    [Fact]
    public void Users_are_listed_with_deactivated_rows_greyed_and_the_own_toggle_disabled()
    {
        Store.FindUser(BeaManager.Key)!.Active = false;
        var app = OpenUsers();

        Assert.Equal(["Bea Manager (Deactivated)", "Sam Admin"], ListedNames(app));
        Assert.Contains("grey-out", app.Find($"#tblRowName-{BeaManager.Key}").ParentElement!.ClassName);
        Assert.Contains("System Admin, Broker Development Manager", app.Find($"#tblRowRoles-{SamAdmin.Key}").TextContent);
        Assert.True(app.Find($"#btnDeactivateUser-{SamAdmin.Key}").HasAttribute("disabled"));
        Assert.False(app.Find($"#btnReinstateUser-{BeaManager.Key}").HasAttribute("disabled"));
    }

    [Fact]
    public void Search_starts_at_three_characters_matches_the_typed_text_and_shorter_text_lists_everyone()
    {
        Store.FindUser(BeaManager.Key)!.Name = "Bea O'Manager";
        var app = OpenUsers();

        app.Find("#txtSearchUserManagment").Input("be");
        app.WaitForAssertion(() => Assert.Equal(2, ListedNames(app).Length));

        app.Find("#txtSearchUserManagment").Input(" bea.manager ");
        app.WaitForAssertion(() => Assert.Equal(["Bea O'Manager"], ListedNames(app)));

        app.Find("#txtSearchUserManagment").Input("");
        app.WaitForAssertion(() => Assert.Equal(2, ListedNames(app).Length));

        app.Find("#txtSearchUserManagment").Input("o'man");
        app.WaitForAssertion(() => Assert.Equal(["Bea O'Manager"], ListedNames(app)));
        app.Find("#txtSearchUserManagment").Input("x");
        app.WaitForAssertion(() => Assert.Equal(2, ListedNames(app).Length));
    }

    [Fact]
    public void Sorting_by_name_descending_reverses_the_list()
    {
        var app = OpenUsers();

        app.Find("#tblHeaderNameSort").Click();

        app.WaitForAssertion(() => Assert.Equal(["Sam Admin", "Bea Manager"], ListedNames(app)));
    }

    [Fact]
    public void Add_user_checks_the_form_then_creates_an_active_user_with_the_chosen_role()
    {
        var app = OpenUsers();
        app.Find("#btnAddUser").Click();
        app.WaitForElement("#btnAddUserSubmit").Click();
        app.WaitForAssertion(() => Assert.Contains("Invalid Email", app.Find("#pnlAddUser").TextContent));
        Assert.Equal(2, Store.SystemUsers.Count);

        app.Find("#txtCreateUserGivenname").Change("Carol");
        app.Find("#txtCreateUserSurname").Change("Jones");
        app.Find("#txtCreatUserEmail").Input("carol.jones@dorsabex.example");
        app.Find("#ddlCreateUserRoles").Closest(".mud-input-control")!.Click();
        app.WaitForElement(".mud-popover-open .mud-list-item:nth-child(2)").Click();
        app.Find("#btnAddUserSubmit").Click();

        app.WaitForAssertion(() => Assert.Contains("User has been added.", app.Markup));
        var carol = Store.SystemUsers.Single(user => user.Name == "Carol Jones");
        Assert.True(carol.Active);
        Assert.Equal(["Broker Development Manager"], Store.RoleNames(carol));
    }

    [Fact]
    public void Add_user_shows_the_error_banner_when_the_email_is_already_in_use()
    {
        var app = OpenUsers();
        app.Find("#btnAddUser").Click();
        app.WaitForElement("#txtCreateUserGivenname").Change("Sam");
        app.Find("#txtCreateUserSurname").Change("Again");
        app.Find("#txtCreatUserEmail").Input("SAM.ADMIN@dorsabex.example");
        app.Find("#ddlCreateUserRoles").Closest(".mud-input-control")!.Click();
        app.WaitForElement(".mud-popover-open .mud-list-item").Click();
        app.Find("#btnAddUserSubmit").Click();

        app.WaitForElement("#staAddUserError");
        Assert.Equal(2, Store.SystemUsers.Count);
    }

    [Fact]
    public void Edit_user_saves_the_name_and_roles_and_locks_roles_on_the_own_account()
    {
        var app = OpenUsers();
        app.Find($"#btnEditUserEnabled-{BeaManager.Key}").Click();
        var drawer = $"#pnlEditUser-{BeaManager.Key}";
        app.WaitForAssertion(() => Assert.Equal("Bea Manager", app.Find($"{drawer} #txtEditUserName").GetAttribute("value")));
        Assert.False(app.Find($"{drawer} #ddlEditUserRoles").HasAttribute("disabled"));

        app.Find($"{drawer} #txtEditUserName").Input("Beatrice Manager");
        app.Find($"{drawer} #btnEditUserSubmit").Click();

        app.WaitForAssertion(() =>
        {
            Assert.Contains("Beatrice Manager", app.Find($"#tblRowName-{BeaManager.Key}").TextContent);
            Assert.Contains("User has been edited.", app.Markup);
        });
        Assert.Equal("Beatrice Manager", Store.FindUser(BeaManager.Key)!.Name);
        Assert.Equal(["Broker Development Manager"], Store.RoleNames(Store.FindUser(BeaManager.Key)!));

        app.Find($"#btnEditUserEnabled-{SamAdmin.Key}").Click();
        app.WaitForAssertion(() => Assert.True(app.Find($"#pnlEditUser-{SamAdmin.Key} #ddlEditUserRoles").HasAttribute("disabled")));
    }

    [Fact]
    public void Deactivate_and_reinstate_go_through_the_confirmation_dialog()
    {
        var app = OpenUsers();

        app.Find($"#btnDeactivateUser-{BeaManager.Key}").Click();
        app.WaitForElement($"#btnConfirmCancel-{BeaManager.Key}").Click();
        Assert.True(Store.FindUser(BeaManager.Key)!.Active);

        app.Find($"#btnDeactivateUser-{BeaManager.Key}").Click();
        app.WaitForElement($"#btnConfirmUser-{BeaManager.Key}").Click();
        app.WaitForAssertion(() => Assert.Contains("(Deactivated)", app.Find($"#tblRowName-{BeaManager.Key}").TextContent));
        Assert.False(Store.FindUser(BeaManager.Key)!.Active);

        app.Find($"#btnReinstateUser-{BeaManager.Key}").Click();
        app.WaitForElement($"#btnConfirmUser-{BeaManager.Key}").Click();
        app.WaitForAssertion(() => Assert.DoesNotContain("(Deactivated)", app.Find($"#tblRowName-{BeaManager.Key}").TextContent));
        Assert.True(Store.FindUser(BeaManager.Key)!.Active);
    }

    [Fact]
    public void My_profile_shows_the_account_and_saves_a_new_name()
    {
        SignIn(BeaManager);
        var app = OpenApp("/users/my-profile");
        app.WaitForAssertion(() => Assert.Equal("Bea Manager", app.Find("#txtName").GetAttribute("value")));
        Assert.Equal("bea.manager@dorsabex.example", app.Find("#txtEmail").GetAttribute("value"));
        Assert.Equal("Broker Development Manager", app.Find("#txtRoles").GetAttribute("value"));

        app.Find("#btnEdit").Click();
        app.WaitForElement("#btnEditCancel");
        app.Find("#txtName").Input("Someone Else");
        app.Find("#btnEditCancel").Click();
        app.WaitForAssertion(() => Assert.Equal("Bea Manager", app.Find("#txtName").GetAttribute("value")));

        app.WaitForElement("#btnEdit").Click();
        app.WaitForElement("#btnEditSave");
        app.Find("#txtName").Input("");
        app.Find("#btnEditSave").Click();
        app.WaitForAssertion(() => Assert.Contains("Required", app.Markup));
        Assert.Equal("Bea Manager", Store.FindUser(BeaManager.Key)!.Name);

        app.Find("#txtName").Input("Beatrice Manager");
        app.Find("#btnEditSave").Click();
        app.WaitForElement("#txaProfileUpdateSuccessInformation");
        Assert.Equal("Beatrice Manager", Store.FindUser(BeaManager.Key)!.Name);
    }

    [Fact]
    public void My_profile_reports_a_failed_lookup_and_a_failed_save_that_come_with_no_body()
    {
        FailingPath = "usermanagement";
        SignIn(BeaManager);
        var app = OpenApp("/users/my-profile");
        app.WaitForAssertion(() => Assert.Contains("Unable to fetch account", app.Markup));

        app.Find("#btnEdit").Click();
        app.WaitForElement("#btnEditSave");
        app.Find("#txtName").Input("Beatrice Manager");
        app.Find("#btnEditSave").Click();

        app.WaitForAssertion(() => Assert.Contains("Unable to update account", app.Markup));
    }

    [Fact]
    public void My_profile_lists_the_reasons_the_server_gives_for_a_refused_save()
    {
        Auth.SetAuthorized("Unknown User").SetClaims(new Claim("systemUserKey", Guid.NewGuid().ToString()));
        var app = OpenApp("/users/my-profile");
        app.WaitForElement("#btnEdit").Click();
        app.WaitForElement("#btnEditSave");

        app.Find("#txtName").Input("Unknown User");
        app.Find("#btnEditSave").Click();

        app.WaitForAssertion(() => Assert.Contains("The account was not found.", app.Find("#txaProfileUpdateErrors").TextContent));
        Assert.Contains("Your name was not updated.", app.Find("#txaProfileUpdateErrors").TextContent);
    }
}
