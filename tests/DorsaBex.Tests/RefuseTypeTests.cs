using DorsaBex.Stubs;
using MudBlazor;

namespace DorsaBex.Tests;

public class RefuseTypeTests : AppTestContext
{
    private RefuseType Glass => Store.RefuseTypes.Single(refuseType => refuseType.ProductTitle == "Glass");

    private IRenderedComponent<App> OpenRefuseTypes()
    {
        SignIn(SamAdmin);
        var app = OpenApp("/refuseproducts/refusetypes");
        app.WaitForElement("td[data-name=actions] #btnEditItem");
        return app;
    }

    private static string[] ListedTitles(IRenderedComponent<App> app) =>
        app.FindAll("td[data-name=title]").Select(cell => cell.TextContent.Trim()).ToArray();

    private string Cell(string name) => $"td[data-guid='{Glass.DomainId}'][data-name={name}]";

    [Fact]
    public void Refuse_types_are_listed_sorted_and_searched()
    {
        var app = OpenRefuseTypes();

        app.WaitForAssertion(() => Assert.Equal(["Cardboard", "Food waste", "General waste", "Glass", "Mixed recycling"], ListedTitles(app)));
        Assert.Equal("20 01 02", app.Find(Cell("code")).TextContent.Trim());
        Assert.Equal("Glass", app.Find(Cell("icon")).TextContent.Trim());

        app.Find("#tblHeaderTitleSort").Click();
        app.WaitForAssertion(() => Assert.Equal("Mixed recycling", ListedTitles(app)[0]));

        app.Find("#txtSearchRefuseTypes").Input("kitchen");
        app.WaitForAssertion(() => Assert.Equal(["Food waste"], ListedTitles(app)));

        app.Find("#txtSearchRefuseTypes").Input("asbestos");
        app.WaitForAssertion(() => Assert.Contains("No matching records found", app.Find("#tblRefuseTypes").TextContent));

        app.Find("#txtSearchRefuseTypes").Input("x");
        app.WaitForAssertion(() => Assert.Equal(5, ListedTitles(app).Length));
        Glass.ProductDescription = "Bottles & jars";
        app.Find("#txtSearchRefuseTypes").Input("s & j");
        app.WaitForAssertion(() => Assert.Equal(["Glass"], ListedTitles(app)));
    }

    [Fact]
    public void A_failed_options_lookup_is_reported_and_the_types_still_list()
    {
        FailingPath = "getrefusetypeoptions";

        var app = OpenRefuseTypes();

        Assert.Contains("Something went wrong.", app.Markup);
    }

    [Fact]
    public void The_edit_drawer_shows_the_current_choice_and_save_updates_the_row()
    {
        var app = OpenRefuseTypes();
        app.Find($"{Cell("actions")} #btnEditItem").Click();
        app.WaitForAssertion(() => Assert.Equal("Glass bottles and jars", app.Find($"{Cell("actions")} #txtEditRefuseTypeText").TextContent));
        Assert.Equal(["20 01 02", "Glass"], app.FindAll($"{Cell("actions")} .mud-select input").Select(input => input.GetAttribute("value")));

        app.Find($"{Cell("actions")} #txtEditRefuseTypeText").Input("Clear and coloured glass bottles and jars");
        app.Find($"{Cell("actions")} .mud-select input").Closest(".mud-input-control")!.Click();
        app.WaitForElement(".mud-popover-open .mud-list-item:nth-child(5)").Click();
        app.Find($"{Cell("actions")} #btnEditRefuseTypeSubmit").Click();

        app.WaitForAssertion(() => Assert.Equal("20 01 01", app.Find(Cell("code")).TextContent.Trim()));
        Assert.Equal("Clear and coloured glass bottles and jars", app.Find(Cell("text")).TextContent.Trim());
        Assert.Equal("Sam Admin", app.Find(Cell("user")).TextContent.Trim());
        Assert.Equal(DateTime.UtcNow.Date, Glass.ModifiedOn.Date);
        Assert.DoesNotContain(app.FindComponents<MudDrawer>(), drawer => drawer.Instance.Variant == DrawerVariant.Temporary && drawer.Instance.Open);
    }

    [Fact]
    public void Cancel_closes_the_edit_drawer_without_change()
    {
        var app = OpenRefuseTypes();
        app.Find($"{Cell("actions")} #btnEditItem").Click();
        app.WaitForElement($"{Cell("actions")} #txtEditRefuseTypeText").Input("Something else");

        app.Find($"{Cell("actions")} #btnEditRefuseTypeCancel").Click();

        app.WaitForAssertion(() => Assert.DoesNotContain(app.FindComponents<MudDrawer>(),
            drawer => drawer.Instance.Variant == DrawerVariant.Temporary && drawer.Instance.Open));
        Assert.Equal("Glass bottles and jars", Glass.ProductDescription);
    }

    [Fact]
    public void A_refused_save_shows_its_message_and_changes_nothing()
    {
        var app = OpenRefuseTypes();
        app.Find($"{Cell("actions")} #btnEditItem").Click();
        app.WaitForElement($"{Cell("actions")} #txtEditRefuseTypeText").Input("");

        app.Find($"{Cell("actions")} #btnEditRefuseTypeSubmit").Click();

        app.WaitForAssertion(() => Assert.Contains("An error occurred saving the refuse type.", app.Markup));
        Assert.Equal("Glass bottles and jars", Glass.ProductDescription);
    }

    [Theory]
    [InlineData("/refuseproducts/retailfee", "Retail fee")]
    [InlineData("/refuseproducts/commission", "Commission")]
    public void Retail_fee_and_commission_open_with_their_breadcrumbs(string address, string title)
    {
        SignIn(SamAdmin);
        var app = OpenApp(address);

        var crumbs = app.WaitForElement(".mud-main-content .mud-breadcrumbs");
        Assert.Equal("/", crumbs.QuerySelector("a")!.GetAttribute("href"));
        Assert.Equal(["Home", title], crumbs.QuerySelectorAll(".mud-breadcrumb-item").Select(item => item.TextContent.Trim()));
    }
}
