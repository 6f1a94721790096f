/*
 * Holds the total byte size and file count for one file extension under an OwnerData parent, and
 * turns them into percentages of the parent and display labels. The extension is interned through
 * a shared string cache, and an empty one is shown as the no-extension label.
 * PreferredSpacialMetric returns either size or count, chosen by the project-wide tree map
 * setting.
 */
using PermissionsReporter.Core;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

namespace PermissionsReporter.Model;

public class FileTypeData
{
	public FileTypeData() { }

	public required OwnerData Parent { get; init; }
	
	public long PreferredSpacialMetric => Project.Instance.TreeMapPreferSizeMetric ? Size : Count;
	
	// File byte size
	public long Size { get; set; }
	
	// Size % of parent
	public int SizePerc => (int)(Size * 100L / Math.Max(Parent.Size, 1L));
	
	// File count
	public long Count { get; set; }
	
	// Count % of parent
	public int CountPerc => (int)(Count * 100L / Math.Max(Parent.Count, 1L));

	private string _ext = string.Empty;
	
	// File extension
	private const string NoExt = "[NO EXT]";
	public string Ext { get => _ext; set => _ext = StringCache.GetInstance(StringCacheCategory.FileExt).Intern(value); }

	public string Name => ExtLabel;

	public string ExtLabel => !string.IsNullOrEmpty(Ext) ? Ext : NoExt;

	public string SizeLabel => WindowsApi.GetFileSizeString(Size);

	public string CountLabel => $"{Count:N0}";

	public string
		Label =>
		$"{ExtLabel}\t{SizeLabel} ({CountLabel})";

    
	public bool IsFileTypeData => true;
}
