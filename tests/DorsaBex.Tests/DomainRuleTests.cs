/*
 * Checks domain value rules with xUnit cases. Each theory pairs an input string with the expected
 * validity of an email address, a UK telephone number or a UK postcode. The facts cover three more
 * things: a request's JSON round trip, address formatting, and the create-user validator's results
 * for a single field and for the whole request.
 */
using Calrobex.DomainTypes;
using DorsaBex.Contracts.Features.UserManagement.V1.CreateUser;
using DorsaBex.Contracts.Validators.SystemUser;

namespace DorsaBex.Tests;

public class DomainRuleTests
{
    /// <summary>
    /// The cases accept a plus tag and a subdomain. They reject an empty string, a missing at sign,
    /// a domain with no dot, consecutive dots, a space and a doubled at sign.
    /// </summary>
    [Theory]
    [InlineData("jo.bloggs@example.co.uk", true)]
    [InlineData("first+tag@sub.example.com", true)]
    [InlineData("", false)]
    [InlineData("jo.bloggs", false)]
    [InlineData("jo@example", false)]
    [InlineData("jo..bloggs@example.com", false)]
    [InlineData("jo bloggs@example.com", false)]
    [InlineData("jo@@example.com", false)]
    public void EmailAddress_is_valid_only_when_well_formed(string text, bool valid) =>
        Assert.Equal(valid, new EmailAddress(text).IsValid);

    /// <summary>
    /// The value is built by an explicit cast from string. The passing cases start with 0 or +44
    /// and may contain spaces, hyphens or a bracketed (0). The failing cases include the nine-digit
    /// 020 7946 09, the twelve-digit 0207 946 09581, a number without a leading 0 and a +1 number.
    /// </summary>
    [Theory]
    [InlineData("020 7946 0958", true)]
    [InlineData("01632 960001", true)]
    [InlineData("+44 7700 900123", true)]
    [InlineData("+44 (0)20 7946 0958", true)]
    [InlineData("07700-900-123", true)]
    [InlineData("7700 900123", false)]
    [InlineData("020 7946 09", false)]
    [InlineData("0207 946 09581", false)]
    [InlineData("+1 202 555 0143", false)]
    [InlineData("loading", false)]
    public void TelephoneNumber_is_valid_only_for_a_uk_number(string text, bool valid) =>
        Assert.Equal(valid, ((TelephoneNumber)text).IsValid);

    /// <summary>
    /// Validate returns the result as a bool. Lower case and a missing space are accepted, as in m1
    /// 1ae and B338TH. An outward part alone such as SW1A, digits only, and the QA1 and 1CA cases
    /// are rejected.
    /// </summary>
    [Theory]
    [InlineData("SW1A 1AA", true)]
    [InlineData("m1 1ae", true)]
    [InlineData("B338TH", true)]
    [InlineData("CR2 6XH", true)]
    [InlineData("DN55 1PT", true)]
    [InlineData("EC1A 1BB", true)]
    [InlineData("", false)]
    [InlineData("SW1A", false)]
    [InlineData("QA1 1AA", false)]
    [InlineData("SW1A 1CA", false)]
    [InlineData("12345", false)]
    public void Postcode_validates_only_a_uk_postcode(string text, bool valid) =>
        Assert.Equal(valid, new Postcode { PostcodeValue = text }.Validate());

    [Fact]
    public void Domain_values_travel_as_json_strings_and_read_back()
    {
        // Email is set from a plain string, and the assertions show it is written as a JSON string
        // rather than an object.
        var json = System.Text.Json.JsonSerializer.Serialize(new CreateUserRequest { Email = "jo@example.com" });
        Assert.Contains("\"Email\":\"jo@example.com\"", json);
        // Reading the JSON back and calling ToString must give the original text.
        Assert.Equal("jo@example.com", System.Text.Json.JsonSerializer.Deserialize<CreateUserRequest>(json)!.Email.ToString());
    }

    [Fact]
    public void Address_shows_its_filled_lines_in_order()
    {
        // AddressLine2 is whitespace only, so it is dropped. The remaining parts join with comma
        // and space, and the postcode shows its text value.
        var address = new Address { AddressLine1 = "1 High Street", AddressLine2 = " ", PostTown = "Leeds", Postcode = new Postcode { PostcodeValue = "LS1 1AA" } };
        Assert.Equal("1 High Street, Leeds, LS1 1AA", address.ToString());
    }

    [Fact]
    public async Task SystemUserCreateValidator_checks_names_email_and_roles()
    {
        var validator = new SystemUserCreateValidator();
        var valid = new CreateUserRequest { GivenName = "Jo", Surname = "Bloggs", Email = "jo@example.com", BusinessRoleKeys = [Guid.NewGuid()] };
        // ValidateValue checks one named property and returns its messages. ValidateAsync below
        // checks the whole request.
        Assert.Empty(await validator.ValidateValue(valid, nameof(CreateUserRequest.Email)));
        Assert.True((await validator.ValidateAsync(valid)).IsValid);

        // Every field is bad here: an empty given name, a 121-character surname, an email with
        // nothing after the at sign, and an empty role list. Each yields at least one message, and
        // the email yields exactly Invalid Email.
        var invalid = new CreateUserRequest { GivenName = "", Surname = new string('x', 121), Email = "jo@", BusinessRoleKeys = [] };
        Assert.NotEmpty(await validator.ValidateValue(invalid, nameof(CreateUserRequest.GivenName)));
        Assert.NotEmpty(await validator.ValidateValue(invalid, nameof(CreateUserRequest.Surname)));
        Assert.Equal(["Invalid Email"], await validator.ValidateValue(invalid, nameof(CreateUserRequest.Email)));
        Assert.NotEmpty(await validator.ValidateValue(invalid, nameof(CreateUserRequest.BusinessRoleKeys)));
    }
}
