using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Model.NgDP
{
    public class Organisation
    {
        public string Cvr { get; set; }
        public string Name { get; set; }
        public List<OrganisationContactPoint> OrganisationContactPoints { get; set; }
    }

    public class OrganisationContactPoint
    {
        /// <summary>
        /// Explicit lower-camel JSON names bind these properties regardless of serializer naming
        /// settings.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Attachment size limit in megabytes as a double, so fractional limits such as 2.5 survive
        /// deserialization.
        /// </summary>
        [JsonProperty(PropertyName = "memoSizeThresholdMB")]
        public double MemoSizeThresholdMB { get; set; }

        [JsonProperty(PropertyName = "allowedNumberOfAttachments")]
        public int AllowedNumberOfAttachments { get; set; }

        /// <summary>
        /// Active and Visible are nullable, so an absent JSON field stays null instead of becoming
        /// false.
        /// </summary>
        [JsonProperty(PropertyName = "active")]
        public bool? Active { get; set; }

        [JsonProperty(PropertyName = "visible")]
        public bool? Visible { get; set; }
    }
}
