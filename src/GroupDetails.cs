/*
 * Pairs an access entry with a label, and keeps a most-recent-first list of strings stored under a
 * settings key. RecentItemsList loads its items on construction and saves after every Add or
 * Remove, matching items case-insensitively.
 */
using System.Collections.ObjectModel;
using Views;
public sealed class LabeledItem {
    public AccessEntry Item;
    public string Label;
    public LabeledItem(AccessEntry item, string label) {
        Item = item;
        Label = label;
    }
}
public class RecentItemsList {
    private readonly int maxCount;
    private readonly string settingsKey;
    private ObservableCollection<string> items;
    protected RecentItemsList(string settingsKey, int maxCount = 10) {
        this.settingsKey = settingsKey;
        this.maxCount = maxCount;
        // The collection must exist before Load runs, because Load feeds each stored item through
        // Add.
        SetItems(new ObservableCollection<string>());
        Load();
    }
    public ObservableCollection<string> GetItems() {
        return items;
    }
    public void SetItems(ObservableCollection<string> value) {
        items = value;
    }
    public void Add(string item) {
        // Removing first moves an existing entry to the front instead of duplicating it. Entries
        // beyond maxCount then drop off the end.
        Remove(item);
        GetItems().Insert(0, item);
        while (GetItems().Count > maxCount) {
            GetItems().RemoveAt(GetItems().Count - 1);
        }
        Save();
    }
    public void Remove(string item) {
        // Only the first case-insensitive match is removed. Add keeps at most one of each item, so
        // one removal is enough.
        for (int index = 0; index < GetItems().Count; index++) {
            if (GetItems()[index].Equals(item, StringComparison.OrdinalIgnoreCase)) {
                GetItems().RemoveAt(index);
                break;
            }
        }
        Save();
    }
    private void Save() {
        string text = string.Join(ResourceStringLoader.GetString(401142221), GetItems().ToArray());
        AppSettings.SetTextForKey(settingsKey, text);
    }
    private void Load() {
        // Stored text is split, empty entries are dropped and the rest is reversed and re-added to
        // the front. Stored A, B, C becomes C, B, A, and inserting each at index 0 restores A, B,
        // C. Each Add also saves during loading.
        foreach (string item in AppSettings.GetTextForKey(settingsKey).Split(new string[] {
            ResourceStringLoader.GetString(401142221)
        }, StringSplitOptions.RemoveEmptyEntries).Reverse()) {
            Add(item);
        }
    }
}
