/*
 * Drives the supplier price pages of the rendered app with bUnit component tests. Rate cards are
 * seeded straight into the shared Store, and tables are read back through data-name attributes.
 * Each test signs in as SamAdmin, opens the current or history page and waits for the table before
 * acting. The tests cover listing order, search and sort, multi-file upload with its size and
 * format checks, download through a JS interop call and an HTTP link, activation toggling, and the
 * history of superseded cards.
 */
using System.Text;
using System.Text.RegularExpressions;
using DorsaBex.Stubs;
using Microsoft.AspNetCore.Components.Forms;

namespace DorsaBex.Tests;

public class RateCardTests : AppTestContext
{
    /// <summary>
    /// Reads a sample workbook copied under Data beside the test assembly; only Biffa.xlsx and
    /// Veolia.xls are read.
    /// </summary>
    private static byte[] Workbook(string fileName) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", fileName));

    /// <summary>
    /// The supplier name is the file name without its extension. Content is the Veolia sample for
    /// .xls names and the Biffa sample otherwise. A superseded card gets an EffectiveTo one day
    /// after ModifiedOn, which places it on the history page; a current card leaves EffectiveTo
    /// null.
    /// </summary>
    private RateCard AddRateCard(string fileName, DateTime modifiedOn, bool superseded = false) => Store.Add(Store.RateCards, new RateCard
    {
        DomainId = Guid.NewGuid(),
        SupplierName = Path.GetFileNameWithoutExtension(fileName),
        SubmittedRateCardFileName = fileName,
        Content = Workbook(fileName.EndsWith(".xls") ? "Veolia.xls" : "Biffa.xlsx"),
        EffectiveFrom = modifiedOn,
        EffectiveTo = superseded ? modifiedOn.AddDays(1) : null,
        ModifiedOn = modifiedOn,
        ModifiedByName = "Bea Manager"
    });

    private IRenderedComponent<App> OpenPrices(string address = "/refuseproducts/supplierprices")
    {
        SignIn(SamAdmin);
        var app = OpenApp(address);
        // Waiting for the first actions button means the table has rows before a test acts. Every
        // test therefore seeds at least one card that the opened page lists.
        app.WaitForElement("#tblSupplierPrices tbody td[data-name=actions] button");
        return app;
    }

    /// <summary>
    /// Collapses runs of whitespace in each cell, so a name plus a suffix such as (Deactivated)
    /// compares as one single-spaced string.
    /// </summary>
    private static string[] ListedSuppliers(IRenderedComponent<App> app) =>
        app.FindAll("#tblSupplierPrices tbody td[data-name=supplier-name]").Select(cell => Regex.Replace(cell.TextContent, @"\s+", " ").Trim()).ToArray();

    /// <summary>
    /// Cells carry the card's DomainId, so one row is found whatever the sort order; callers append
    /// a data-name filter.
    /// </summary>
    private static string Row(RateCard card) => $"#tblSupplierPrices tbody td[data-ratecard-guid='{card.DomainId}']";

    [Fact]
    public void Current_rate_cards_are_listed_newest_first_with_search_and_sort()
    {
        var biffa = AddRateCard("Biffa.xlsx", new DateTime(2026, 1, 5));
        AddRateCard("Veolia.xls", new DateTime(2026, 3, 1));
        AddRateCard("Suez.xlsx", new DateTime(2025, 12, 1), superseded: true);
        var app = OpenPrices();

        // Veolia, modified in March 2026, comes before Biffa, modified in January. Suez is
        // superseded and is not listed.
        app.WaitForAssertion(() => Assert.Equal(["Veolia", "Biffa"], ListedSuppliers(app)));
        // The second row is Biffa, whose effective-from date shows in day/month/year form.
        Assert.Equal("05/01/2026", app.FindAll("td[data-name=effective-from]")[1].TextContent.Trim());

        // biffa.xl does not occur in the supplier name Biffa, so this match comes from the file
        // name Biffa.xlsx, ignoring case.
        app.Find("#txtSearchCurrentPrices").Input("biffa.xl");
        app.WaitForAssertion(() => Assert.Equal(["Biffa"], ListedSuppliers(app)));
        app.Find("#txtSearchCurrentPrices").Input("");
        app.WaitForAssertion(() => Assert.Equal(2, ListedSuppliers(app).Length));

        // Clicking the last-updated header reverses the order to oldest first.
        app.Find("#tblHeaderLastUpdatedSort").Click();
        app.WaitForAssertion(() => Assert.Equal(["Biffa", "Veolia"], ListedSuppliers(app)));

        // The rename in the Store is seen by the next search, and the ampersand in the term is
        // matched as typed.
        biffa.SupplierName = "Biffa & Sons";
        app.Find("#txtSearchCurrentPrices").Input("a & s");
        app.WaitForAssertion(() => Assert.Equal(["Biffa & Sons"], ListedSuppliers(app)));
        // x occurs in both file names, .xlsx and .xls, so both cards stay listed, still oldest
        // first.
        app.Find("#txtSearchCurrentPrices").Input("x");
        app.WaitForAssertion(() => Assert.Equal(["Biffa & Sons", "Veolia"], ListedSuppliers(app)));
    }

    private static void Upload(IRenderedComponent<App> app, params (string Name, byte[] Content)[] files)
    {
        app.Find("#btnToggleFileUpload").Click();
        Assert.True(app.Find("#pnlFileUpload input[type=file]").HasAttribute("multiple"));
        // Files go straight to the InputFile component; the test then waits for the submit button
        // to lose its disabled attribute before clicking.
        app.FindComponent<InputFile>().UploadFiles(files.Select(file => InputFileContent.CreateFromBinary(file.Content, file.Name)).ToArray());
        app.WaitForAssertion(() => Assert.False(app.Find("#btnUploadRateCardSubmit").HasAttribute("disabled")));
        app.Find("#btnUploadRateCardSubmit").Click();
    }

    [Fact]
    public void Uploaded_workbooks_become_current_cards_and_the_drawer_closes()
    {
        AddRateCard("Suez.xlsx", new DateTime(2026, 1, 5));
        var app = OpenPrices();

        Upload(app, ("Biffa.xlsx", Workbook("Biffa.xlsx")), ("Veolia.xls", Workbook("Veolia.xls")));

        // The listed names are sorted before comparing because both uploads become current
        // alongside Suez.
        app.WaitForAssertion(() => Assert.Equal(["Biffa", "Suez", "Veolia"], ListedSuppliers(app).Order()));
        Assert.Contains("Files uploaded successfully", app.Markup);
        Assert.Contains("mud-drawer--closed", app.Find("#pnlFileUpload").ClassName);
        // The stored card keeps the uploaded bytes unchanged, is Active, and records the signed-in
        // user as modifier.
        var veolia = Store.RateCards.Single(card => card.SupplierName == "Veolia");
        Assert.Equal(Workbook("Veolia.xls"), veolia.Content);
        Assert.Equal(("Active", "Sam Admin"), (veolia.RateCardStatus, veolia.ModifiedByName));
    }

    [Fact]
    public void A_workbook_with_an_upper_case_extension_is_uploaded()
    {
        AddRateCard("Suez.xlsx", new DateTime(2026, 1, 5));
        var app = OpenPrices();

        Upload(app, ("Prices.XLSX", Workbook("Biffa.xlsx")));

        // The upper-case .XLSX extension is accepted, and the supplier name comes from the file
        // name, Prices.
        app.WaitForAssertion(() => Assert.Equal(["Prices", "Suez"], ListedSuppliers(app).Order()));
    }

    [Fact]
    public void A_workbook_over_500_KiB_is_refused_with_the_reason_and_the_spinner_stops()
    {
        AddRateCard("Suez.xlsx", new DateTime(2026, 1, 5));
        var app = OpenPrices();

        // 600 × 1024 = 614400 bytes, which is over the 512000-byte limit the error message states.
        Upload(app, ("Big.xlsx", new byte[600 * 1024]));

        app.WaitForAssertion(() => Assert.Contains("exceeds the maximum of 512000 bytes", app.Find("#staUploadRateCardGenericError").TextContent));
        // The button label returns to Upload, and the Store still holds only the seeded card.
        Assert.Equal("Upload", app.Find("#btnUploadRateCardSubmit").TextContent.Trim());
        Assert.Single(Store.RateCards);
    }

    [Fact]
    public void A_mixed_upload_lists_both_outcomes_and_the_superseded_card_moves_to_history()
    {
        var oldBiffa = AddRateCard("Biffa.xlsx", new DateTime(2026, 1, 5));
        var app = OpenPrices();

        // Notes.xlsx has an Excel extension but text content, so it fails on content. Biffa.xlsx
        // succeeds in the same upload.
        Upload(app, ("Notes.xlsx", Encoding.UTF8.GetBytes("these are not rates")), ("Biffa.xlsx", Workbook("Biffa.xlsx")));

        app.WaitForAssertion(() => Assert.Contains("Notes.xlsx: the file is not an Excel workbook", app.Find("#staUploadRateCardUnsuccessful").TextContent));
        Assert.Contains("Biffa.xlsx", app.Find("#staUploadRateCardSuccessful").TextContent);
        // The drawer stays open while any file failed, unlike the all-success upload above.
        Assert.Contains("mud-drawer--open", app.Find("#pnlFileUpload").ClassName);
        // The new Biffa upload has set EffectiveTo on the older Biffa card.
        Assert.NotNull(oldBiffa.EffectiveTo);

        Navigation.NavigateTo("/refuseproducts/supplierprices/history");
        // The history page lists only the superseded card, matched by its guid.
        app.WaitForAssertion(() => Assert.Equal([oldBiffa.DomainId.ToString()],
            app.FindAll("#tblSupplierPrices tbody td[data-name=supplier-name]").Select(cell => cell.GetAttribute("data-ratecard-guid"))));
    }

    [Fact]
    public async Task Download_hands_the_browser_a_link_to_the_card_s_stored_bytes_under_its_file_name()
    {
        var card = AddRateCard("Veolia.xls", new DateTime(2026, 1, 5));
        var app = OpenPrices();

        // The download button makes one JS call: the first argument is a link and the second the
        // file name.
        app.Find($"{Row(card)}[data-name=actions] button[data-name=download-button]").Click();

        app.WaitForAssertion(() => JSInterop.VerifyInvoke("downloadRateCardFile"));
        var download = JSInterop.VerifyInvoke("downloadRateCardFile");
        Assert.Equal("Veolia.xls", download.Arguments[1]);
        // Fetching the link returns the stored bytes, with the file name in Content-Disposition.
        var file = await StandInClient.GetAsync((string)download.Arguments[0]!);
        Assert.Equal(Workbook("Veolia.xls"), await file.Content.ReadAsByteArrayAsync());
        Assert.Equal("Veolia.xls", file.Content.Headers.ContentDisposition!.FileName);
    }

    [Fact]
    public void Downloading_a_card_the_store_no_longer_holds_shows_the_reason()
    {
        var card = AddRateCard("Biffa.xlsx", new DateTime(2026, 1, 5));
        var app = OpenPrices();
        // The card is removed after the page rendered, so its row is still shown but the lookup
        // behind the download fails.
        Store.RateCards.Remove(card);

        app.Find($"{Row(card)}[data-name=actions] button[data-name=download-button]").Click();

        app.WaitForAssertion(() => Assert.Contains("The rate card was not found.", app.Markup));
        // No JS download call is made when the card is missing.
        Assert.Empty(JSInterop.Invocations["downloadRateCardFile"]);
    }

    [Fact]
    public void Deactivate_and_activate_a_rate_card_through_the_confirmation_dialog()
    {
        var card = AddRateCard("Biffa.xlsx", new DateTime(2026, 1, 5));
        var app = OpenPrices();

        // The confirmation button's id includes the card's DomainId, tying the dialog to this row.
        app.Find($"{Row(card)}[data-name=actions] button[data-name=toggle-active]").Click();
        app.WaitForElement($"#btnConfirmUser-{card.DomainId}").Click();

        // After confirming, the name gains a (Deactivated) suffix, the row is greyed, and the card
        // records Inactive and the acting user.
        app.WaitForAssertion(() => Assert.Equal(["Biffa (Deactivated)"], ListedSuppliers(app)));
        Assert.Equal(("Inactive", "Sam Admin"), (card.RateCardStatus, card.ModifiedByName));
        Assert.Contains("grey-out", app.Find($"{Row(card)}[data-name=supplier-name]").ParentElement!.ClassName);

        // Toggling again and confirming brings back the plain name and the Active status.
        app.Find($"{Row(card)}[data-name=actions] button[data-name=toggle-active]").Click();
        app.WaitForElement($"#btnConfirmUser-{card.DomainId}").Click();
        app.WaitForAssertion(() => Assert.Equal(["Biffa"], ListedSuppliers(app)));
        Assert.Equal("Active", card.RateCardStatus);
    }

    [Fact]
    public void History_lists_superseded_cards_by_supplier_with_search_and_download()
    {
        AddRateCard("O'Neil.xls", new DateTime(2026, 1, 5), superseded: true);
        var biffa = AddRateCard("Biffa.xlsx", new DateTime(2026, 2, 5), superseded: true);
        AddRateCard("Suez.xlsx", new DateTime(2026, 3, 5));
        var app = OpenPrices("/refuseproducts/supplierprices/history");

        // Only the two superseded cards are listed, Biffa before O'Neil; the current Suez card is
        // left out.
        app.WaitForAssertion(() => Assert.Equal(["Biffa", "O'Neil"], ListedSuppliers(app)));
        // A search term containing an apostrophe matches as typed.
        app.Find("#txtSearchPricesHistory").Input("o'n");
        app.WaitForAssertion(() => Assert.Equal(["O'Neil"], ListedSuppliers(app)));
        app.Find("#txtSearchPricesHistory").Input("");
        app.WaitForAssertion(() => Assert.Equal(2, ListedSuppliers(app).Length));
        app.Find("#txtSearchPricesHistory").Input("o'n");
        app.WaitForAssertion(() => Assert.Equal(["O'Neil"], ListedSuppliers(app)));
        // x occurs in both file names, .xls and .xlsx, so both cards are listed again.
        app.Find("#txtSearchPricesHistory").Input("x");
        app.WaitForAssertion(() => Assert.Equal(2, ListedSuppliers(app).Length));

        // History rows offer the same download call, with the card's file name.
        app.Find($"{Row(biffa)}[data-name=actions] button[data-name=download-button]").Click();
        app.WaitForAssertion(() => Assert.Equal("Biffa.xlsx", JSInterop.VerifyInvoke("downloadRateCardFile").Arguments[1]));
    }
}
