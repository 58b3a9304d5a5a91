using System.Collections.Generic;

namespace Model.NgDP
{
    /// <summary>
    /// Digital post cvr search response
    /// </summary>
    public class CvrSearchResult
    {
        public List<CvrSearchItem> CvrSearchItems { get; set; }
    }

    /// <summary>
    /// Digital post cvr search response item
    /// </summary>
    public class CvrSearchItem
    {
        public string Name { get; set; }
        public string CvrNumber { get; set; }
    }
}
