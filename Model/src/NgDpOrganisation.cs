/*
 * Mutable data holder for an organisation, with its contact points and optional private flag.
 */
using System.Collections.Generic;

namespace Model
{
    public class NgDpOrganisation
    {
        public string Cvr { get; set; }
        public string Name { get; set; }
        public List<NgDpContactPoint> ContactPoints { get; set; }
        /// <summary>
        /// Nullable, so null means unset, distinct from false.
        /// </summary>
        public bool? IsPrivate { get; set; }
    }
}
