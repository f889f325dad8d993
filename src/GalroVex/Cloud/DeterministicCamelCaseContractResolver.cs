/*
 * Makes Json.NET write camel-case names and list each type's properties in ordinal order of those
 * names, so the same object always serializes to the same text.
 */
namespace GalroVex.Cloud
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    /// <summary>
    /// Camel-case JSON names, with properties always written in the same (ordinal) order.
    /// </summary>
    public class DeterministicCamelCaseContractResolver : DefaultContractResolver
    {
        public DeterministicCamelCaseContractResolver()
        {
            NamingStrategy = new CamelCaseNamingStrategy();
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // The sort runs on the names after they are camel-cased. "companyID" comes before
            // "name". Ordinal comparison uses character codes, so the order does not depend on
            // culture.
            return base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName, StringComparer.Ordinal).ToList();
        }
    }
}
