/*
 * Holds one brokerage user's identity, name, phone and email, plus an optional system user key and
 * a key-contact flag, as a mutable record with settable properties.
 */
using Calrobex.DomainTypes;
using System;
// ReSharper disable All

namespace DorsaBex.UI.Components.BrokerageUserManagement.Models
{
    public class BrokerageUser
    {
        public Guid DomainId { get; set; } = default!;
        public Name Name { get; set; } = default!;
        public TelephoneNumber TelephoneNumber { get; set; } = default!;
        public EmailAddress EmailAddress { get; set; } = default!;
        public Guid? SystemUserKey { get; set; }
        public bool IsKeyContact { get; set; }
    }
}
