/*
 * Holds one shared, lazily created list of age buckets and maps a day count to the first bucket
 * whose inclusive range holds it. Each GridCell carries a label, a lower and an upper day bound
 * (read back through GetRow and GetColumn) and an index, and a cell that IsUnplaced serves as the
 * fallback.
 */
using System.Linq;
using PermissionsReporter.Strings;

/// <summary>
/// The age ranges (in days) that items are grouped into, with a final bucket for unknown ages.
/// </summary>
public sealed class AgeBucketCatalog {
    /// <summary>
    /// Lazy&lt;T&gt; is thread-safe by default, so the private constructor runs once.
    /// </summary>
    private static readonly Lazy<AgeBucketCatalog> instance = new(() => new AgeBucketCatalog());

    /// <summary>
    /// GetAgeBuckets hands out this list itself, so any change a caller makes to it affects every
    /// later lookup.
    /// </summary>
    private List<GridCell> buckets;

    private AgeBucketCatalog() {
        this.SetAgeBuckets(AgeBucketCatalog.CreateDefaultBuckets());
    }

    public static AgeBucketCatalog GetInstance() {
        return instance.Value;
    }

    public List<GridCell> GetAgeBuckets() {
        return this.buckets;
    }

    private void SetAgeBuckets(List<GridCell> value) {
        this.buckets = value;
    }

    /// <summary>
    /// Ranges are inclusive and adjacent: 182 days falls in the first bucket and 183 in the second.
    /// </summary>
    private static List<GridCell> CreateDefaultBuckets() {
        return [
            new GridCell(StatsStrings.AgeBucket0to6Months, 0, 182, 0),
            new GridCell(StatsStrings.AgeBucket6to12Months, 183, 365, 1),
            new GridCell(StatsStrings.AgeBucket1to3Years, 366, 1095, 2),
            new GridCell(StatsStrings.AgeBucket3to5Years, 1096, 1825, 3),
            new GridCell(StatsStrings.AgeBucket5PlusYears, 1826, int.MaxValue, 4),
            new GridCell(CommonStrings.Unknown, -1, -1, 5),
        ];
    }

    /// <summary>The bucket whose range holds the age; negative ages count as zero.</summary>
    public GridCell FindBucket(int ageDays) {
        // Example: -10 becomes 0 and lands in the first default bucket.
        ageDays = Math.Max(0, ageDays);
        foreach (var bucket in this.GetAgeBuckets()) {
            // Unplaced cells are skipped so their bounds are never compared, and the first match
            // in list order wins.
            if (!bucket.IsUnplaced() && ageDays >= bucket.GetRow() && ageDays <= bucket.GetColumn()) {
                return bucket;
            }
        }
        // First throws InvalidOperationException when no cell is unplaced.
        return this.GetAgeBuckets().First(bucket => bucket.IsUnplaced());
    }

    public GridCell FindUnknownBucket() {
        return this.GetAgeBuckets().First(bucket => bucket.IsUnplaced());
    }

    /// <summary>
    /// The list is stored as given, with no copy or check.
    /// </summary>
    public void ReplaceBuckets(List<GridCell> value) {
        this.SetAgeBuckets(value);
    }

    public void ResetBuckets() {
        this.SetAgeBuckets(AgeBucketCatalog.CreateDefaultBuckets());
    }
}
