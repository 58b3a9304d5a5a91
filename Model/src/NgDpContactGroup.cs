using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// Contact group of a digital post contact point; groups nest through Parent. Only an explicit
    /// Visible false hides a group.
    /// </summary>
    public class NgDpContactGroup
    {
        public string Name { get; set; }
        public bool? Visible { get; set; }
        public NgDpContactGroup Parent { get; set; }

        /// <summary>
        /// Joins visible names from root to leaf with " - ", for example parent "A" and child "B"
        /// give "A - B". A hidden level is skipped without leaving an extra separator.
        /// </summary>
        public string Route()
        {
            var name = Visible == false ? string.Empty : Name;
            var parentRoute = Parent != null ? Parent.Route() : string.Empty;
            return parentRoute + (!string.IsNullOrWhiteSpace(parentRoute) && !string.IsNullOrWhiteSpace(name) ? " - " : string.Empty) + name;
        }

        /// <summary>
        /// This group's name, when visible, followed by every visible ancestor.
        /// </summary>
        public List<string> VisibleNames()
        {
            var names = new List<string>();
            if (Visible != false)
                names.Add(Name);
            if (Parent != null)
                names.AddRange(Parent.VisibleNames());
            return names;
        }
    }
}
