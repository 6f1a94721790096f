/*
 * Keeps one lazily created, shared map from report-type strings to column visibility flags, in
 * which any key never set reads as visible.
 */
using System.Collections.Generic;

namespace Views
{
    public sealed class ColumnVisibility
    {
        private static ColumnVisibility instance;

        private readonly Dictionary<string, bool> visibility = new Dictionary<string, bool>();

        public ColumnVisibility()
        {
        }

        public static ColumnVisibility Instance
        {
            get
            {
                return ColumnVisibility.instance ?? (ColumnVisibility.instance = new ColumnVisibility());
            }
        }

        public bool this[string reportTypeString]
        {
            get
            {
                // For example, an unset key returns true; after it is set to false, it returns
                // false. A null key makes Dictionary throw.
                return !this.visibility.ContainsKey(reportTypeString) || this.visibility[reportTypeString];
            }
            set
            {
                this.visibility[reportTypeString] = value;
            }
        }
    }
}
