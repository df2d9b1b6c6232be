// Stand-in for the AdminPortalBFF's supplier rate card endpoints, working on the in-memory store:
// current cards (each supplier's newest), history (the cards they superseded), upload, download and
// activate/deactivate.
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Calrobex.Data.Repositories.Models;
using DorsaBex.Contracts.Features.RefuseProductManagement.CurrentRateCards.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.HistoryRateCards.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.ToggleRateCardStatus.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.UploadRateCard.V1;
using DorsaBex.Contracts.Shared;
using Microsoft.AspNetCore.Mvc;

namespace DorsaBex.Stubs;

public static class RateCardEndpoints
{
    private const string Base = "api/v1/refuseproductmanagement";
    private static readonly byte[] CompoundFileSignature = [0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1];

    private static readonly Dictionary<string, Func<RateCard, object?>> SortKeys = StandIn.SortKeys<RateCard>(
        ("ModifiedOn", card => card.ModifiedOn),
        ("Supplier.Name", card => card.SupplierName));

    public static void Map(WebApplication app)
    {
        app.MapGet($"{Base}/currentratecards", (HttpRequest request, Store store) =>
            Search(request, store.RateCards.Where(card => card.EffectiveTo is null), card => new CurrentRateCardListItem
            {
                Id = card.Id,
                RateCardDomainId = card.DomainId,
                SupplierName = card.SupplierName,
                RateCardStatus = card.RateCardStatus,
                SubmittedRateCardFileName = card.SubmittedRateCardFileName,
                EffectiveFrom = card.EffectiveFrom,
                EffectiveTo = card.EffectiveTo,
                ModifiedOn = card.ModifiedOn,
                ModifiedByName = card.ModifiedByName
            }, page => new CurrentRateCardsResponse { IsSuccess = true, Data = page }));

        app.MapGet($"{Base}/historyratecards", (HttpRequest request, Store store) =>
            Search(request, store.RateCards.Where(card => card.EffectiveTo is not null), card => new HistoryRateCardListItem
            {
                RateCardDomainId = card.DomainId,
                SupplierName = card.SupplierName,
                SubmittedRateCardFileName = card.SubmittedRateCardFileName,
                ModifiedOn = card.ModifiedOn,
                ModifiedByName = card.ModifiedByName
            }, page => new HistoryRateCardsResponse { IsSuccess = true, Data = page }));

        // Each workbook becomes the current card of the supplier its file is named after, and that
        // supplier's previous card moves to history; any other file is listed with its reason.
        app.MapPost($"{Base}/uploadratecard", async (HttpRequest request, Store store) =>
        {
            var form = await request.ReadFormAsync();
            var files = form.Files.GetFiles("rateCards[]");
            if (files.Count == 0)
            {
                return Results.Ok(new UploadRateCardResponse { IsSuccess = false, Errors = ["No rate cards were sent."] });
            }

            List<string> successful = [], unsuccessful = [];
            foreach (var file in files)
            {
                using var content = new MemoryStream();
                await file.CopyToAsync(content);
                if (WorkbookRefusal(file.FileName, content.ToArray()) is { } reason)
                {
                    unsuccessful.Add($"{file.FileName}: {reason}");
                    continue;
                }

                var now = DateTime.UtcNow;
                var supplierName = Path.GetFileNameWithoutExtension(file.FileName);
                foreach (var superseded in store.RateCards.Where(card => card.EffectiveTo is null
                             && card.SupplierName.Equals(supplierName, StringComparison.OrdinalIgnoreCase)))
                {
                    superseded.EffectiveTo = now;
                }

                Store.Add(store.RateCards, new RateCard
                {
                    DomainId = Guid.NewGuid(),
                    SupplierName = supplierName,
                    SubmittedRateCardFileName = file.FileName,
                    Content = content.ToArray(),
                    EffectiveFrom = now,
                    ModifiedOn = now,
                    ModifiedByName = form["userName"].ToString()
                });
                successful.Add(file.FileName);
            }

            return Results.Ok(new UploadRateCardResponse
            {
                IsSuccess = true,
                Data = new UploadRateCardResults
                {
                    Successful = new IndexReturnModel<string> { TotalMatches = successful.Count, ReturnedItems = successful },
                    Unsuccessful = new IndexReturnModel<string> { TotalMatches = unsuccessful.Count, ReturnedItems = unsuccessful }
                }
            });
        });

        app.MapGet($"{Base}/downloadratecard", ([FromQuery(Name = "ratecarddomainid")] Guid rateCardDomainId, HttpRequest request, Store store) =>
            Find(store, rateCardDomainId) is { } card
                ? StandIn.Success($"{request.Scheme}://{request.Host}/{Base}/ratecardfile/{card.DomainId}")
                : StandIn.Refusal(StatusCodes.Status404NotFound, ["The rate card was not found."]));

        // The address downloadratecard hands out: the card's stored bytes, as an attachment.
        app.MapGet($"{Base}/ratecardfile/{{rateCardDomainId:guid}}", (Guid rateCardDomainId, Store store) =>
            Find(store, rateCardDomainId) is { } card
                ? Results.File(card.Content, card.SubmittedRateCardFileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase)
                    ? "application/vnd.ms-excel"
                    : "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", card.SubmittedRateCardFileName)
                : Results.NotFound());

        // The page shows the body of a failed answer as it is, so a failure is plain text.
        app.MapPatch($"{Base}/toggleratecardstatus/{{rateCardDomainId:guid}}", (Guid rateCardDomainId, RateCardToggleStatusRequest request, Store store) =>
        {
            if (Find(store, rateCardDomainId) is not { } card)
            {
                return Results.Text("The rate card was not found.", statusCode: StatusCodes.Status404NotFound);
            }

            card.RateCardStatus = request.Active ? "Active" : "Inactive";
            card.ModifiedOn = DateTime.UtcNow;
            card.ModifiedByName = request.SystemUserName;
            return StandIn.Success(card.RateCardStatus);
        });
    }

    private static RateCard? Find(Store store, Guid rateCardDomainId) => store.RateCards.FirstOrDefault(card => card.DomainId == rateCardDomainId);

    /// <summary>
    /// Reads the query as the current and history pages build it: paging and sorting as JSON,
    /// orSearch as True or False, and the optional name filters.
    /// </summary>
    private static IResult Search<TItem>(HttpRequest request, IEnumerable<RateCard> cards, Func<RateCard, TItem> toItem,
        Func<IndexReturnModel<TItem>, object> toResponse)
    {
        var query = request.Query;
        var pagination = FromJson<PaginationModel>(query["pagination"]) ?? new PaginationModel(1, 10);
        var orSearch = bool.TryParse(query["orSearch"], out var searching) && searching;
        var matches = cards.Where(card => StandIn.Matches(orSearch,
            (card.SupplierName, query["supplierNameContains"]), (card.SubmittedRateCardFileName, query["submittedRateCardFileNameContains"])));
        return Results.Ok(toResponse(StandIn.Page(matches, pagination, FromJson<OrderByModel>(query["orderBy"]), SortKeys, toItem)));
    }

    private static T? FromJson<T>(string? json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, JsonSerializerOptions.Web);

    /// <summary>
    /// Null for an .xlsx (a zip holding xl/workbook.xml) or an .xls (a compound file holding a
    /// Workbook or Book stream); otherwise why the file is refused.
    /// </summary>
    private static string? WorkbookRefusal(string fileName, byte[] content)
    {
        const string notAWorkbook = "the file is not an Excel workbook";
        switch (Path.GetExtension(fileName).ToLowerInvariant())
        {
            case ".xlsx":
                try
                {
                    using var zip = new ZipArchive(new MemoryStream(content));
                    return zip.GetEntry("xl/workbook.xml") is null ? notAWorkbook : null;
                }
                catch (InvalidDataException)
                {
                    return notAWorkbook;
                }
            case ".xls":
                return content.AsSpan().StartsWith(CompoundFileSignature) && HasWorkbookStream(content) ? null : notAWorkbook;
            default:
                return "only .xls and .xlsx rate cards are accepted";
        }
    }

    /// <summary>
    /// Looks through a compound file's 128-byte directory entries (after its 512-byte header) for
    /// one named Workbook or Book.
    /// </summary>
    private static bool HasWorkbookStream(byte[] content)
    {
        for (var entry = 512; entry + 128 <= content.Length; entry += 128)
        {
            var nameLength = BitConverter.ToUInt16(content, entry + 64);
            if (nameLength is >= 2 and <= 64
                && Encoding.Unicode.GetString(content, entry, nameLength - 2) is "Workbook" or "Book")
            {
                return true;
            }
        }

        return false;
    }
}
