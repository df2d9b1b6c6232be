using System.Text.RegularExpressions;
using DorsaBex.Stubs;

namespace DorsaBex.Tests;

public class BrokerageTests : AppTestContext
{
    /// <summary>
    /// The wait needs a row, and every test here adds a brokerage before calling this.
    /// </summary>
    private IRenderedComponent<App> OpenBrokerages()
    {
        SignIn(BeaManager);
        var app = OpenApp("/brokerages/manage");
        app.WaitForElement("#tblBrokerageManagement tbody tr");
        return app;
    }

    private static string[] ListedNames(IRenderedComponent<App> app) =>
        app.FindAll("#tblBrokerageManagement tbody td[id^=tblRowName]").Select(cell => Regex.Replace(cell.TextContent, @"\s+", " ").Trim()).ToArray();

    [Fact]
    public void Brokerages_are_listed_by_name_a_page_at_a_time()
    {
        // The brokerages are added from 11 down to 1. The :00 format pads them to two digits, so
        // name order matches number order: 01 lists first and 11 alone fills the second page of
        // ten.
        for (var number = 11; number >= 1; number--)
        {
            AddBrokerage($"Brokerage {number:00}");
        }

        var app = OpenBrokerages();

        app.WaitForAssertion(() => Assert.Equal(10, ListedNames(app).Length));
        Assert.Equal("Brokerage 01", ListedNames(app)[0]);
        Assert.Equal("1 High Street, Leeds, LS1 1AA", app.FindAll("td[id^=tblRowAddress]")[0].TextContent.Trim());
        app.Find("button[aria-label='Next page']").Click();
        app.WaitForAssertion(() => Assert.Equal(["Brokerage 11"], ListedNames(app)));
    }

    [Fact]
    public void Search_matches_name_or_email_and_sorting_reverses_the_list()
    {
        AddBrokerage("Acme Brokers");
        AddBrokerage("Bravo Insurance");
        var app = OpenBrokerages();

        app.Find("#txtSearchBrokerageManagement").Input("bravoinsurance@");
        app.WaitForAssertion(() => Assert.Equal(["Bravo Insurance"], ListedNames(app)));
        app.Find("#txtSearchBrokerageManagement").Input("");
        app.WaitForAssertion(() => Assert.Equal(["Acme Brokers", "Bravo Insurance"], ListedNames(app)));

        app.Find("#tblHeaderNameSort").Click();
        app.WaitForAssertion(() => Assert.Equal(["Bravo Insurance", "Acme Brokers"], ListedNames(app)));
    }

    [Fact]
    public void Search_text_with_an_ampersand_finds_its_brokerage_and_one_character_lists_all_again()
    {
        AddBrokerage("Golf & Green Waste");
        AddBrokerage("Acme Brokers");
        var app = OpenBrokerages();

        // The ampersand must reach the search intact for the one brokerage to be found.
        app.Find("#txtSearchBrokerageManagement").Input("Golf & Green");
        app.WaitForAssertion(() => Assert.Equal(["Golf & Green Waste"], ListedNames(app)));

        // Neither name contains "x", yet both stay listed, so a one-character search is not
        // applied.
        app.Find("#txtSearchBrokerageManagement").Input("x");
        app.WaitForAssertion(() => Assert.Equal(2, ListedNames(app).Length));
    }

    private static void FillAddForm(IRenderedComponent<App> app, string name, string email, string telephone, string postcode)
    {
        app.Find("#txtAddBrokerageName").Input(name);
        app.Find("#txtAddBrokerageEmail").Input(email);
        app.Find("#txtAddTelephoneNumber").Input(telephone);
        app.Find("#txtAddBrokerageAddressPostcode").Input(postcode);
        app.Find("#txtAddBrokerageAddressPostTown").Input("Leeds");
        app.Find("#txtAddBrokerageAddressLine1").Input("1 High Street");
    }

    [Fact]
    public void Add_brokerage_flags_invalid_fields_and_sends_nothing_then_adds_a_valid_one()
    {
        AddBrokerage("Acme Brokers");
        var app = OpenBrokerages();
        app.Find("#btnAddBrokerage").Click();

        // Each field is invalid, and the single stored brokerage shows nothing was sent.
        FillAddForm(app, "Bravo Insurance", "info@bravo", "12345", "XX1");
        app.Find("#btnAddBrokerageSubmit").Click();
        app.WaitForAssertion(() =>
        {
            var drawer = app.Find("#pnlAddBrokerage").TextContent;
            Assert.Contains("Invalid Email", drawer);
            Assert.Contains("Invalid Telephone Number", drawer);
            Assert.Contains("Invalid Postcode", drawer);
        });
        Assert.Single(Store.Brokerages);

        // A lower-case postcode is accepted and stored as typed, as the address assertion shows.
        FillAddForm(app, "Bravo Insurance", "info@bravo.example", "+44 113 496 0000", "ls1 1aa");
        app.Find("#btnAddBrokerageSubmit").Click();

        app.WaitForAssertion(() => Assert.Contains("Brokerage has been added.", app.Markup));
        var added = Store.Brokerages.Single(brokerage => brokerage.Name == "Bravo Insurance");
        Assert.Equal("info@bravo.example", added.EmailAddress);
        Assert.Equal("1 High Street, Leeds, ls1 1aa", added.Address.ToString());
        app.WaitForAssertion(() => Assert.Equal(["Acme Brokers", "Bravo Insurance"], ListedNames(app)));
    }

    [Fact]
    public void Add_brokerage_shows_the_reason_the_server_refuses_it()
    {
        AddBrokerage("Acme Brokers");
        var app = OpenBrokerages();
        app.Find("#btnAddBrokerage").Click();

        FillAddForm(app, new string('B', 121), "info@bravo.example", "0113 496 0000", "LS1 1AA");
        app.Find("#btnAddBrokerageSubmit").Click();

        app.WaitForAssertion(() => Assert.Contains("A name can be at most 120 characters.", app.Find("#staAddBrokerageError").TextContent));
        Assert.Single(Store.Brokerages);
    }

    [Fact]
    public void Edit_brokerage_loads_the_saved_values_and_saves_changes()
    {
        var brokerage = AddBrokerage("Acme Brokers");
        var app = OpenBrokerages();
        app.WaitForElement($"#btnEditBrokerageEnabled-{brokerage.DomainId}").Click();
        var drawer = $"#pnlEditBrokerage-{brokerage.DomainId}";
        // The email shown is the saved one AddBrokerage derived from the name.
        app.WaitForAssertion(() => Assert.Equal("acmebrokers@brokers.example", app.Find($"{drawer} #txtEditBrokerageEmail").GetAttribute("value")));
        Assert.Equal("LS1 1AA", app.Find($"{drawer} #txtEditBrokerageAddressPostcode").GetAttribute("value"));

        // An invalid number is caught in the drawer, and the stored number stays as seeded.
        app.Find($"{drawer} #txtEditTelephoneNumber").Input("not a number");
        app.Find($"{drawer} #btnEditBrokerageSubmit").Click();
        app.WaitForAssertion(() => Assert.Contains("Invalid Telephone Number", app.Find(drawer).TextContent));
        Assert.Equal("0113 496 0000", brokerage.TelephoneNumber);

        app.Find($"{drawer} #txtEditTelephoneNumber").Input("020 7946 0958");
        app.Find($"{drawer} #txtEditBrokerageAddressLine2").Input("Floor 2");
        app.Find($"{drawer} #btnEditBrokerageSubmit").Click();

        app.WaitForAssertion(() => Assert.Contains("Brokerage has been edited.", app.Markup));
        Assert.Equal("020 7946 0958", brokerage.TelephoneNumber);
        Assert.Equal("1 High Street, Floor 2, Leeds, LS1 1AA", brokerage.Address.ToString());
    }

    [Fact]
    public void Edit_brokerage_reports_a_failed_lookup_and_a_failed_save_and_restores_the_saved_name()
    {
        var brokerage = AddBrokerage("Acme Brokers");
        var app = OpenBrokerages();
        var drawer = $"#pnlEditBrokerage-{brokerage.DomainId}";
        FailingPath = "GetBrokerage/";
        app.WaitForElement($"#btnEditBrokerageEnabled-{brokerage.DomainId}").Click();
        app.WaitForAssertion(() => Assert.Contains("Unable to fetch brokerage, edit unavailable.", app.Markup));
        // The overlay is a sibling of the drawer, so it is reached through the drawer's parent.
        app.Find(drawer).ParentElement!.QuerySelector(".mud-overlay")!.Click();

        // The lookup now works, and only the save fails.
        FailingPath = "updatebrokerage";
        app.Find($"#btnEditBrokerageEnabled-{brokerage.DomainId}").Click();
        app.WaitForAssertion(() => Assert.Equal("Acme Brokers", app.Find($"{drawer} #txtEditBrokerageName").GetAttribute("value")));
        app.Find($"{drawer} #txtEditBrokerageName").Input("Acme Renamed");
        app.Find($"{drawer} #btnEditBrokerageSubmit").Click();

        app.WaitForAssertion(() => Assert.Contains("There was a problem editing the brokerage.", app.Find($"{drawer} #staEditBrokerageError").TextContent));
        // After the failed save, the name field goes back to the saved name, which the store still
        // holds.
        Assert.Equal("Acme Brokers", app.Find($"{drawer} #txtEditBrokerageName").GetAttribute("value"));
        Assert.Equal("Acme Brokers", brokerage.Name);
    }

    [Fact]
    public void Deactivating_a_brokerage_deactivates_its_brokers_greys_the_row_and_disables_edit()
    {
        var brokerage = AddBrokerage("Acme Brokers");
        // A broker with only the fields this test needs, active unless the deactivation changes
        // it.
        var broker = Store.Add(Store.Brokers, new Broker { DomainId = Guid.NewGuid(), BrokerageDomainId = brokerage.DomainId, IsKeyContact = true });
        var app = OpenBrokerages();

        app.WaitForElement($"#btnDeactivateBrokerage-{brokerage.DomainId}").Click();
        app.WaitForElement($"#btnConfirmDeactivate-{brokerage.DomainId}").Click();

        app.WaitForAssertion(() => Assert.Equal(["Acme Brokers (Deactivated)"], ListedNames(app)));
        Assert.False(brokerage.IsActive);
        Assert.False(broker.IsActive);
        // The greyed style is on the name cell's parent row, and edit switches to its disabled
        // button.
        Assert.Contains("grey-out", app.Find($"#tblRowName-{brokerage.DomainId}").ParentElement!.ClassName);
        Assert.True(app.Find($"#btnEditBrokerageDisabled-{brokerage.DomainId}").HasAttribute("disabled"));

        app.Find($"#btnReinstateBrokerage-{brokerage.DomainId}").Click();
        app.WaitForElement($"#btnConfirmEnable-{brokerage.DomainId}").Click();
        app.WaitForAssertion(() => Assert.Equal(["Acme Brokers"], ListedNames(app)));
        Assert.True(brokerage.IsActive);
        // Reinstating the brokerage does not reinstate its broker.
        Assert.False(broker.IsActive);
    }

    [Fact]
    public void View_brokers_opens_the_brokerage_s_brokers_page()
    {
        var brokerage = AddBrokerage("Acme Brokers");
        var app = OpenBrokerages();

        app.WaitForElement($"#btnViewBrokerageUsers-{brokerage.DomainId}").Click();

        // Blazor routing ignores case, so this lower-case "managebrokerageUsers" address still
        // reaches the brokers page.
        app.WaitForAssertion(() => Assert.Equal($"http://localhost/brokerage/managebrokerageUsers/{brokerage.DomainId}", Navigation.Uri));
        app.WaitForElement("#tblBrokerageUserManagement");
    }
}
