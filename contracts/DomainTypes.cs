using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Calrobex.DomainTypes;

/// <summary>
/// A domain value that is written as plain text: it converts to and from string and travels as a
/// JSON string.
/// </summary>
public interface ITextValue<TSelf> where TSelf : ITextValue<TSelf>
{
    static abstract TSelf FromText(string text);
}

public sealed class TextValueJsonConverter<T> : JsonConverter<T> where T : class, ITextValue<T>
{
    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType == JsonTokenType.Null ? null : T.FromText(reader.GetString()!);

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value.ToString());
}

/// <summary>
/// An email address; IsValid holds for a well-formed address such as "jo.bloggs@example.co.uk".
/// </summary>
[JsonConverter(typeof(TextValueJsonConverter<EmailAddress>))]
public partial class EmailAddress(string value) : ITextValue<EmailAddress>
{
    private readonly string value = value;

    public bool IsValid => value.Length <= 254 && Pattern().IsMatch(value) && !value.Split('@')[0].Contains("..");

    public static EmailAddress FromText(string text) => new(text);
    public static implicit operator EmailAddress(string text) => new(text);
    public static implicit operator string(EmailAddress email) => email.value;
    public override string ToString() => value;

    [GeneratedRegex(@"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?\.)+[A-Za-z]{2,}$")]
    private static partial Regex Pattern();
}

/// <summary>
/// A UK telephone number; IsValid holds for 10 or 11 digits starting with 0 (or +44 in its place),
/// written with or without spaces, hyphens and brackets, e.g. "020 7946 0958" or "+44 7700 900123".
/// </summary>
[JsonConverter(typeof(TextValueJsonConverter<TelephoneNumber>))]
public partial class TelephoneNumber(string value) : ITextValue<TelephoneNumber>
{
    private readonly string value = value;

    public bool IsValid => UkNumber().IsMatch(InternationalPrefix().Replace(Separators().Replace(value, ""), "0"));

    public static TelephoneNumber FromText(string text) => new(text);
    public static implicit operator TelephoneNumber(string text) => new(text);
    public static implicit operator string(TelephoneNumber telephone) => telephone.value;
    public override string ToString() => value;

    [GeneratedRegex(@"[\s\-()]")]
    private static partial Regex Separators();

    [GeneratedRegex(@"^(\+|00)44(0)?")]
    private static partial Regex InternationalPrefix();

    [GeneratedRegex(@"^0[1-9][0-9]{8,9}$")]
    private static partial Regex UkNumber();
}

/// <summary>
/// A UK postcode, e.g. "SW1A 1AA"; the space before the inward code is optional and case is ignored.
/// </summary>
public partial class Postcode
{
    public string PostcodeValue { get; set; } = "";

    public bool Validate() => Pattern().IsMatch(PostcodeValue?.Trim() ?? "");

    [GeneratedRegex(@"^(GIR ?0AA|[A-PR-UWYZ]([0-9]{1,2}|[A-HK-Y][0-9]{1,2}|[0-9][A-HJKPSTUW]|[A-HK-Y][0-9][ABEHMNPRV-Y]) ?[0-9][ABD-HJLNP-UW-Z]{2})$", RegexOptions.IgnoreCase)]
    private static partial Regex Pattern();
}

public class Name
{
    public string GivenName { get; set; } = "";
    public string? MiddleName { get; set; }
    public string Surname { get; set; } = "";

    public override string ToString() => JoinFilled(" ", GivenName, MiddleName, Surname);

    internal static string JoinFilled(string separator, params string?[] parts) =>
        string.Join(separator, parts.Where(part => !string.IsNullOrWhiteSpace(part)).Select(part => part!.Trim()));
}

public class Address
{
    public string AddressLine1 { get; set; } = "";
    public string? AddressLine2 { get; set; }
    public string? AddressLine3 { get; set; }
    public string? AddressLine4 { get; set; }
    public string PostTown { get; set; } = "";
    public string? County { get; set; }
    public string? Country { get; set; }
    public Postcode Postcode { get; set; } = new();

    /// <summary>
    /// The filled lines joined in postal order, e.g. "1 High Street, Leeds, LS1 1AA".
    /// </summary>
    public override string ToString() =>
        Name.JoinFilled(", ", AddressLine1, AddressLine2, AddressLine3, AddressLine4, PostTown, County, Postcode?.PostcodeValue, Country);
}
