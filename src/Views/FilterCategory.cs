/*
 * Holds a named group of filter items set once at creation.
 */
using System.Collections.ObjectModel;

namespace Views
{
    public sealed class FilterCategory
    {
        public required string CategoryName { get; init; }

        public required ObservableCollection<FilterItem> Items { get; init; }
    }
}
