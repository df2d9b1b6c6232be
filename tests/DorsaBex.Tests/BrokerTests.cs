using System.Text.RegularExpressions;
using Calrobex.DomainTypes;
using DorsaBex.Stubs;

namespace DorsaBex.Tests;

public class BrokerTests : AppTestContext
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test has its own brokerage in a freshly built
    /// store.
    /// </summary>
    private readonly Brokerage _brokerage;

    public BrokerTests() => _brokerage = AddBrokerage("Acme Brokers");

    private Broker AddBroker(string givenName, bool isKeyContact, bool hasSystemUserKey = true, bool isActive = true) =>
        Store.Add(Store.Brokers, new Broker
        {
            DomainId = Guid.NewGuid(),
            BrokerageDomainId = _brokerage.DomainId,
            Name = new Name { GivenName = givenName, Surname = "Bloggs" },
            EmailAddress = $"{givenName.ToLowerInvariant()}@acme.example",
            TelephoneNumber = "07700 900123",
            IsKeyContact = isKeyContact,
            IsActive = isActive,
            SystemUserKey = hasSystemUserKey ? Guid.NewGuid() : null
        });

    private IRenderedComponent<App> OpenBrokers()
    {
        SignIn(BeaManager);
        var app = OpenApp($"/brokerage/manageBrokerageUsers/{_brokerage.DomainId}");
        // The data loads asynchronously, so the method waits until the brokerage name has rendered
        // before handing the page back.
        app.WaitForAssertion(() => Assert.Equal("Acme Brokers", app.Find("#txtBrokerageName").TextContent));
        return app;
    }

    /// <summary>
    /// Collapses every run of whitespace to one space and trims it, so markup line breaks inside a
    /// cell do not affect the comparison.
    /// </summary>
    private static string[] ListedNames(IRenderedComponent<App> app) =>
        app.FindAll("#tblBrokerageUserManagement tbody td[id^=tblRowName]").Select(cell => Regex.Replace(cell.TextContent, @"\s+", " ").Trim()).ToArray();

    [Fact]
    public void Brokers_are_listed_under_their_brokerage_with_search_and_key_contacts_only()
    {
        AddBroker("Jo", isKeyContact: true);
        // The surname is changed on the returned object after it is added, and the list below
        // expects to show that change.
        AddBroker("Max", isKeyContact: false).Name.Surname = "O'Neil";
        // A second brokerage with no brokers, to show the list holds only Acme's brokers.
        AddBrokerage("Other Brokers");
        var app = OpenBrokers();

        app.WaitForAssertion(() => Assert.Equal(["Jo BloggsKey Contact", "Max O'Neil"], ListedNames(app)));

        // "max" matches regardless of case. The empty search brings both back.
        app.Find("#txtSearchBrokerageUserManagement").Input("max");
        app.WaitForAssertion(() => Assert.Equal(["Max O'Neil"], ListedNames(app)));
        app.Find("#txtSearchBrokerageUserManagement").Input("");
        app.WaitForAssertion(() => Assert.Equal(2, ListedNames(app).Length));
        app.Find("#txtSearchBrokerageUserManagement").Input("o'neil");
        app.WaitForAssertion(() => Assert.Equal(["Max O'Neil"], ListedNames(app)));
        // One character lists everyone again. "x" would match only Max, yet both rows stay, so a
        // one-letter search is not applied.
        app.Find("#txtSearchBrokerageUserManagement").Input("x");
        app.WaitForAssertion(() => Assert.Equal(2, ListedNames(app).Length));

        app.Find("#btnKeyContactsFilter").Change(true);
        app.WaitForAssertion(() => Assert.Equal(["Jo BloggsKey Contact"], ListedNames(app)));
    }

    [Fact]
    public void Clicking_the_name_header_reverses_the_brokers()
    {
        // Max is added before Jo but listed after him, so the default order is by name rather than
        // by insertion.
        AddBroker("Max", isKeyContact: false);
        AddBroker("Jo", isKeyContact: true);
        var app = OpenBrokers();

        app.WaitForAssertion(() => Assert.Equal(["Jo BloggsKey Contact", "Max Bloggs"], ListedNames(app)));
        app.Find("#tblHeaderNameSort").Click();
        app.WaitForAssertion(() => Assert.Equal(["Max Bloggs", "Jo BloggsKey Contact"], ListedNames(app)));
    }

    private static void FillAddForm(IRenderedComponent<App> app, string givenName, string email, string telephone)
    {
        app.Find("#txtAddBrokerGivenName").Input(givenName);
        app.Find("#txtAddBrokerSurname").Input("Bloggs");
        app.Find("#txtAddBrokerEmail").Input(email);
        app.Find("#txtAddBrokerTelephone").Input(telephone);
    }

    [Fact]
    public void The_first_broker_added_is_forced_to_be_the_key_contact()
    {
        var app = OpenBrokers();
        app.WaitForElement("#btnAddBroker").Click();
        // With no brokers yet, the key contact box is both ticked and locked.
        app.WaitForAssertion(() => Assert.True(app.Find("#chkAddKeyContact").HasAttribute("disabled")));
        Assert.True(app.Find("#chkAddKeyContact").HasAttribute("checked"));

        // A short email and the number "999" are refused in the form. The empty store shows that
        // nothing was sent.
        FillAddForm(app, "Jo", "jo@acme", "999");
        app.Find("#btnAddBrokerSubmit").Click();
        app.WaitForAssertion(() => Assert.Contains("Invalid Telephone Number", app.Find("#pnlAddBroker").TextContent));
        Assert.Contains("Invalid Email", app.Find("#pnlAddBroker").TextContent);
        Assert.Empty(Store.Brokers);

        FillAddForm(app, "Jo", "jo@acme.example", "07700 900123");
        app.Find("#btnAddBrokerSubmit").Click();

        app.WaitForAssertion(() => Assert.Equal(["Jo BloggsKey Contact"], ListedNames(app)));
        var added = Assert.Single(Store.Brokers);
        Assert.True(added.IsKeyContact);
        // An address no account holds yet gives the new broker a system user key.
        Assert.NotNull(added.SystemUserKey);
    }

    [Fact]
    public void A_broker_whose_email_another_account_has_is_added_without_a_system_user_key()
    {
        AddBroker("Jo", isKeyContact: true);
        var app = OpenBrokers();
        app.WaitForElement("#btnAddBroker").Click();
        // Jo is already a key contact, so the box is unlocked for the second broker.
        app.WaitForAssertion(() => Assert.False(app.Find("#chkAddKeyContact").HasAttribute("disabled")));

        // The address differs only in letter case from the sign-in user's email. The broker is
        // still added, but without a system user key.
        FillAddForm(app, "Sam", "Sam.Admin@dorsabex.example", "07700 900124");
        app.Find("#btnAddBrokerSubmit").Click();

        app.WaitForAssertion(() => Assert.Equal(2, ListedNames(app).Length));
        var added = Store.Brokers.Single(broker => broker.Name.GivenName == "Sam");
        Assert.False(added.IsKeyContact);
        Assert.Null(added.SystemUserKey);
    }

    [Fact]
    public void Edit_broker_keeps_the_email_read_only_locks_the_last_key_contact_and_saves()
    {
        var jo = AddBroker("Jo", isKeyContact: true);
        var app = OpenBrokers();
        // Each row has its own edit controls with repeated IDs, so selectors are scoped to that
        // row's actions cell.
        var row = $"#tblRowActions-{jo.DomainId}";
        app.WaitForElement($"{row} #btnEditBroker").Click();
        // Jo is the only key contact, so the edit box is locked to keep at least one.
        app.WaitForAssertion(() => Assert.True(app.Find($"{row} #chkEditKeyContact").HasAttribute("disabled")));
        Assert.Equal("jo@acme.example", app.Find($"{row} #txtReadOnlyBrokerEmail").GetAttribute("value"));
        Assert.True(app.Find($"{row} #txtReadOnlyBrokerEmail").HasAttribute("disabled"));

        // A middle name appears between the given name and surname in the list: "Jo Q Bloggs".
        app.Find($"{row} #txtEditBrokerMiddleName").Input("Q");
        app.Find($"{row} #txtEditBrokerTelephone").Input("020 7946 0958");
        app.Find($"{row} #btnEditBrokerSubmit").Click();

        app.WaitForAssertion(() => Assert.Equal(["Jo Q BloggsKey Contact"], ListedNames(app)));
        Assert.Equal("020 7946 0958", jo.TelephoneNumber);
        Assert.True(jo.IsKeyContact);
    }

    [Fact]
    public void Reopening_edit_lifts_the_key_contact_lock_once_another_key_contact_exists()
    {
        var jo = AddBroker("Jo", isKeyContact: true);
        var max = AddBroker("Max", isKeyContact: false);
        var app = OpenBrokers();
        var row = $"#tblRowActions-{jo.DomainId}";
        app.WaitForElement($"{row} #btnEditBroker").Click();
        app.WaitForAssertion(() => Assert.True(app.Find($"{row} #chkEditKeyContact").HasAttribute("disabled")));

        // The overlay click closes the edit view. Max is then made a key contact directly in the
        // store, and reopening picks up the change, which lifts Jo's lock.
        app.Find($"{row} .mud-overlay").Click();
        max.IsKeyContact = true;
        app.Find($"{row} #btnEditBroker").Click();

        app.WaitForAssertion(() => Assert.False(app.Find($"{row} #chkEditKeyContact").HasAttribute("disabled")));
    }

    [Fact]
    public void Edit_broker_reports_a_failed_lookup_and_a_failed_save()
    {
        var jo = AddBroker("Jo", isKeyContact: true);
        var app = OpenBrokers();
        var row = $"#tblRowActions-{jo.DomainId}";
        // Only the lookup fails here, so the edit view shows its fetch error.
        FailingPath = "BrokerageUserManagement/Get/";
        app.WaitForElement($"{row} #btnEditBroker").Click();
        app.WaitForAssertion(() => Assert.Contains("Unable to fetch account, edit unavailable.", app.Markup));
        app.Find($"{row} .mud-overlay").Click();

        // Now the lookup succeeds (the telephone loads) and only the save fails.
        FailingPath = "updatebrokerageuser";
        app.Find($"{row} #btnEditBroker").Click();
        app.WaitForAssertion(() => Assert.Equal("07700 900123", app.Find($"{row} #txtEditBrokerTelephone").GetAttribute("value")));
        app.Find($"{row} #btnEditBrokerSubmit").Click();

        app.WaitForAssertion(() => Assert.Contains("There was a problem updating the Broker User.", app.Find($"{row} #staEditBrokerError").TextContent));
    }

    [Fact]
    public void Edit_broker_saves_a_broker_without_a_system_user_key()
    {
        AddBroker("Jo", isKeyContact: true);
        // A broker without a system user key can still be edited and saved.
        var sam = AddBroker("Sam", isKeyContact: false, hasSystemUserKey: false);
        var app = OpenBrokers();
        var row = $"#tblRowActions-{sam.DomainId}";
        app.WaitForElement($"{row} #btnEditBroker").Click();
        app.WaitForAssertion(() => Assert.Equal("sam@acme.example", app.Find($"{row} #txtReadOnlyBrokerEmail").GetAttribute("value")));

        app.Find($"{row} #txtEditBrokerTelephone").Input("020 7946 0958");
        app.Find($"{row} #btnEditBrokerSubmit").Click();

        app.WaitForAssertion(() => Assert.Contains("Broker User has been updated.", app.Markup));
        Assert.Equal("020 7946 0958", sam.TelephoneNumber);
    }

    [Fact]
    public void Deactivate_and_enable_a_broker_and_no_reactivation_without_a_system_user_key()
    {
        var jo = AddBroker("Jo", isKeyContact: true);
        var sam = AddBroker("Sam", isKeyContact: false, hasSystemUserKey: false, isActive: false);
        var app = OpenBrokers();
        // An inactive broker with no system user key gets the disabled reinstate button instead of
        // the working one.
        app.WaitForAssertion(() => Assert.True(app.Find($"#btnReinstateBrokerageUserDisabled-{sam.DomainId}").HasAttribute("disabled")));

        app.Find($"#btnDeactivateBrokerageUser-{jo.DomainId}").Click();
        app.WaitForElement($"#btnConfirmDeactivate-{jo.DomainId}").Click();
        // Jo sorts before Sam, so index 0 is Jo. The deactivated marker sits between the name and
        // the badge.
        app.WaitForAssertion(() => Assert.Equal("Jo Bloggs (Deactivated)Key Contact", ListedNames(app)[0]));
        Assert.False(jo.IsActive);

        app.Find($"#btnReinstateBrokerageUser-{jo.DomainId}").Click();
        app.WaitForElement($"#btnConfirmEnable-{jo.DomainId}").Click();
        app.WaitForAssertion(() => Assert.Equal("Jo BloggsKey Contact", ListedNames(app)[0]));
        Assert.True(jo.IsActive);
    }

    [Fact]
    public void In_a_deactivated_brokerage_adding_and_the_row_actions_are_disabled()
    {
        var jo = AddBroker("Jo", isKeyContact: true, isActive: false);
        // The brokerage is switched off directly in the store before the page opens.
        _brokerage.IsActive = false;
        var app = OpenBrokers();

        app.WaitForAssertion(() => Assert.True(app.Find("#btnAddBroker").HasAttribute("disabled")));
        Assert.True(app.Find($"#btnEditBrokerDisabled-{jo.DomainId}").HasAttribute("disabled"));
        Assert.True(app.Find($"#btnReinstateBrokerageUserDisabled-{jo.DomainId}").HasAttribute("disabled"));
        // Only the disabled reinstate button is rendered, not the working one.
        Assert.Empty(app.FindAll($"#btnReinstateBrokerageUser-{jo.DomainId}"));
    }
}
