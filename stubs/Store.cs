// Stand-in for the AdminPortalBFF's data: an in-memory store, seeded at start from seed.json.
using System.Text.Json;
using Calrobex.DomainTypes;
using DorsaBex.Contracts.Features.RefuseProductManagement.GetRefuseTypeOptions.V1;
using DorsaBex.Contracts.Shared;

namespace DorsaBex.Stubs;

public abstract class Entity
{
    public int Id { get; set; }
}

public class BusinessRole : Entity
{
    public Guid BusinessRoleKey { get; set; }
    public string Name { get; set; } = "";
    public string Type { get; set; } = "";
}

public class SystemUser : Entity
{
    public Guid SystemUserKey { get; set; }
    public string Name { get; set; } = "";
    public string EmailAddress { get; set; } = "";
    public bool Active { get; set; } = true;
    public List<Guid> BusinessRoleKeys { get; set; } = [];
}

public class Brokerage : Entity
{
    public Guid DomainId { get; set; }
    public string Name { get; set; } = "";
    public Address Address { get; set; } = new();
    public string EmailAddress { get; set; } = "";
    public string TelephoneNumber { get; set; } = "";
    public bool IsActive { get; set; } = true;
}

public class Broker : Entity
{
    public Guid DomainId { get; set; }
    public Guid BrokerageDomainId { get; set; }
    public Name Name { get; set; } = new();
    public string EmailAddress { get; set; } = "";
    public string TelephoneNumber { get; set; } = "";
    public bool IsKeyContact { get; set; }
    public bool IsActive { get; set; } = true;
    public Guid? SystemUserKey { get; set; }
}

public class RateCard : Entity
{
    public Guid DomainId { get; set; }
    public string SupplierName { get; set; } = "";
    public string SubmittedRateCardFileName { get; set; } = "";
    public byte[] Content { get; set; } = [];
    public DateTime EffectiveFrom { get; set; }
    /// <summary>
    /// Set when a newer card of the same supplier supersedes this one, which moves it to history.
    /// </summary>
    public DateTime? EffectiveTo { get; set; }
    public string RateCardStatus { get; set; } = "Active";
    public DateTime ModifiedOn { get; set; }
    public string ModifiedByName { get; set; } = "";
}

public class RefuseType : Entity
{
    public Guid DomainId { get; set; }
    public string ProductTitle { get; set; } = "";
    public string ProductDescription { get; set; } = "";
    public Guid? CategoryIconDomainId { get; set; }
    public Guid? EuropeanWasteCatalogueCodeDomainId { get; set; }
    public string Status { get; set; } = "Active";
    public DateTime ModifiedOn { get; set; }
    public string ModifiedByName { get; set; } = "";
}

public class Store
{
    public List<BusinessRole> BusinessRoles { get; set; } = [];
    public List<SystemUser> SystemUsers { get; set; } = [];
    public List<Brokerage> Brokerages { get; set; } = [];
    public List<Broker> Brokers { get; set; } = [];
    public List<RateCard> RateCards { get; set; } = [];
    public List<CategoryIconListItem> CategoryIcons { get; set; } = [];
    public List<EuropeanWasteCatalogueCodeListItem> EuropeanWasteCatalogueCodes { get; set; } = [];
    public List<RefuseType> RefuseTypes { get; set; } = [];

    public static Store Load(string seedPath)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(seedPath), JsonSerializerOptions.Web)!;
        Number(store.BusinessRoles);
        Number(store.SystemUsers);
        Number(store.Brokerages);
        Number(store.Brokers);
        Number(store.RateCards);
        Number(store.RefuseTypes);
        return store;
    }

    private static void Number<T>(List<T> rows) where T : Entity
    {
        for (var index = 0; index < rows.Count; index++)
        {
            rows[index].Id = index + 1;
        }
    }

    public static T Add<T>(List<T> rows, T row) where T : Entity
    {
        row.Id = rows.Count + 1;
        rows.Add(row);
        return row;
    }

    public SystemUser? FindUser(Guid systemUserKey) => SystemUsers.FirstOrDefault(user => user.SystemUserKey == systemUserKey);

    public Brokerage? FindBrokerage(Guid domainId) => Brokerages.FirstOrDefault(brokerage => brokerage.DomainId == domainId);

    public Broker? FindBroker(Guid domainId) => Brokers.FirstOrDefault(broker => broker.DomainId == domainId);

    public List<string> RoleNames(SystemUser user) =>
        BusinessRoles.Where(role => user.BusinessRoleKeys.Contains(role.BusinessRoleKey)).Select(role => role.Name).ToList();

    public SystemUserListItemModel ToListItem(SystemUser user) => new()
    {
        SystemUserKey = user.SystemUserKey,
        Name = user.Name,
        EmailAddress = user.EmailAddress,
        Active = user.Active,
        Roles = RoleNames(user)
    };
}
