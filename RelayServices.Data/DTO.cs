/*
 * Turns the raw data attached to a call connection into named fields, and a tenant's billing code
 * string into its two parts. ActiveConnectionMetadata picks values out of a prefixed dictionary
 * when it is built. BillingCodeInfo splits a semicolon-separated value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RelayServices.Data.DTO
{
    /// <summary>
    /// The data attached to one call's connections, keyed "&lt;CallConnectionID&gt;_&lt;key&gt;".
    /// </summary>
    public class ActiveConnectionMetadata
    {
        public const string InboundDidKey = "inbound_did";
        public const string ExternalNumberKey = "external_number";

        public ActiveConnectionMetadata(Dictionary<string, string> attachedData)
        {
            // This must be assigned before the two Find calls below, because they read it. A null
            // dictionary makes them throw.
            AttachedData = attachedData;
            Inbound_DID = Find(InboundDidKey);
            ExternalNumber = Find(ExternalNumberKey);
        }

        public Dictionary<string, string> AttachedData { get; }
        public string Inbound_DID { get; }
        public string ExternalNumber { get; }

        /// <summary>
        /// Matches by suffix, so "42_inbound_did" counts for any connection ID. The first non-empty
        /// match found while enumerating wins. If nothing matches, the default pair gives null.
        /// </summary>
        private string Find(string key) =>
            AttachedData.FirstOrDefault(item => item.Key.EndsWith("_" + key) && !string.IsNullOrEmpty(item.Value)).Value;
    }

    /// <summary>A billing code as a tenant's BILL_ property holds it: "prefix;description".</summary>
    public record BillingCodeInfo(string Prefix, string Description)
    {
        public static BillingCodeInfo Parse(string value)
        {
            // Splits at most once, so "12;Sales;EU" gives Prefix "12" and Description "Sales;EU".
            // A null value gives two empty strings.
            var parts = (value ?? "").Split(';', 2);
            return new BillingCodeInfo(parts[0], parts.Length > 1 ? parts[1] : "");
        }
    }
}
