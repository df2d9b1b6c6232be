/*
 * Provides a MudBlazor converter that maps EmailAddress values to text and back, passing an empty
 * string when the text is null.
 */
using Calrobex.DomainTypes;
using MudBlazor;

namespace DorsaBex.UI.Helpers
{
    public static class Converter
    {
        public static Converter<EmailAddress> EmailAddress = new()
        {
            SetFunc = value => value?.ToString(),
            GetFunc = text => new EmailAddress(text ?? "")
        };
    }
}
