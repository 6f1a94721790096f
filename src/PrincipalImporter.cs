/*
 * Reads a permissions report XML file as a forward-only stream and loads its contents into the
 * PermissionsStore passed to the constructor. The data covers folder trees with their permission
 * entries, files with permission differences and over-exposed entries, owners with file-type
 * statistics, shares, log entries and security principals with their group links. One long loop in
 * SetReportDataDangerously keeps "current" objects and reading flags for the open element. Each
 * text node is routed by the name of the most recent start element, and each finished object is
 * committed to the model when its end element arrives. Two dictionaries of principals are filled
 * during the run, and ImportPermissions clears them before and after each import.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;

using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;

using Views;

using static PermissionsReporter.Core.FileSystem.PathCommon;

/// <summary>
/// Meant to be used for one import at a time, because the principal caches and the cancel flag are
/// instance fields shared by every call to ImportPermissions.
/// </summary>
public sealed class PrincipalImporter
{
	/// <summary>
	/// Principals from the report keyed by SID string; entries come from the principals section, or
	/// are created on demand by GetOrCreatePrincipalDetails for SIDs seen only in permission
	/// entries.
	/// </summary>
	private readonly Dictionary<string, SecurityPrincipalDetails> _securityPrincipals = new Dictionary<string, SecurityPrincipalDetails>();

	/// <summary>
	/// Owner principal objects keyed by PrincipalKey, so the same owner text maps to one shared
	/// SecurityPrincipalInfo instance for the whole import.
	/// </summary>
	private readonly Dictionary<PrincipalKey, SecurityPrincipalInfo> principalInfoCache = new Dictionary<PrincipalKey, SecurityPrincipalInfo>();

	/// <summary>
	/// Checked once per node by the read loop, so a cancel request stops the import at the next
	/// node rather than at once.
	/// </summary>
	private bool _cancel;

	private readonly PermissionsStore _model;
	private bool _isImporting;

	public PrincipalImporter(PermissionsStore model)
	{
		_model = model;
	}

	/// <summary>
	/// Permission entries start with this shared instance as their principal, and at the end of
	/// each permission element a reference check swaps in a fresh object if no SID text replaced
	/// it, so this static object is never left on a committed entry.
	/// </summary>
	static readonly SecurityPrincipalDetails spf = new SecurityPrincipalDetails();   //just a temporary placeholder

	/// <summary>
	/// Element names are resolved once when the type is initialised. The read loop compares them
	/// with ==, which is ordinal and case-sensitive; only the root element is matched ignoring
	/// case.
	/// </summary>
	private static readonly string RootElement = ResourceStringLoader.GetString(401135414);
	private static readonly string FilesElement = ResourceStringLoader.GetString(401134538);
	private static readonly string OwnersElement = ResourceStringLoader.GetString(401134997);
	private static readonly string OwnershipElement = ResourceStringLoader.GetString(401136101);
	private static readonly string SharesElement = ResourceStringLoader.GetString(401134880);
	private static readonly string LogsElement = ResourceStringLoader.GetString(401134644);
	private static readonly string PrincipalsElement = ResourceStringLoader.GetString(401135530);
	private static readonly string PrincipalElement = ResourceStringLoader.GetString(401135493);
	private static readonly string ParentGroupsElement = ResourceStringLoader.GetString(401134917);
	private static readonly string ParentGroupElement = ResourceStringLoader.GetString(401134902);
	private static readonly string MemberOfElement = ResourceStringLoader.GetString(401134951);
	private static readonly string LogEntryElement = ResourceStringLoader.GetString(401134629);
	private static readonly string OccurrenceElement = ResourceStringLoader.GetString(401134763);
	private static readonly string FolderElement = ResourceStringLoader.GetString(401134448);
	private static readonly string PermissionElement = ResourceStringLoader.GetString(401134339);
	private static readonly string FileElement = ResourceStringLoader.GetString(401134496);
	private static readonly string OwnerElement = ResourceStringLoader.GetString(401134980);
	private static readonly string OwnerSidElement = ResourceStringLoader.GetString(401134435);
	private static readonly string FileTypeElement = ResourceStringLoader.GetString(401134692);
	private static readonly string ShareElement = ResourceStringLoader.GetString(401134871);
	private static readonly string DifferenceElement = ResourceStringLoader.GetString(401134160);
	private static readonly string OverExposedElement = ResourceStringLoader.GetString(401134105);
	private static readonly string SidElement = ResourceStringLoader.GetString(401135221);
	private static readonly string AccountNameElement = ResourceStringLoader.GetString(401135231);
	private static readonly string DisplayNameElement = ResourceStringLoader.GetString(401135209);
	private static readonly string PrincipalTypeElement = ResourceStringLoader.GetString(401135195);
	private static readonly string DomainElement = ResourceStringLoader.GetString(401135159);
	private static readonly string ComputerElement = ResourceStringLoader.GetString(401135151);
	private static readonly string DescriptionElement = ResourceStringLoader.GetString(401135132);
	private static readonly string CreatedElement = ResourceStringLoader.GetString(401135118);
	private static readonly string ManagerElement = ResourceStringLoader.GetString(401135356);
	private static readonly string DepartmentElement = ResourceStringLoader.GetString(401135330);
	private static readonly string TitleElement = ResourceStringLoader.GetString(401135325);
	private static readonly string ParentGroupNameElement = ResourceStringLoader.GetString(401135297);
	private static readonly string NestedMemberElement = ResourceStringLoader.GetString(401135290);
	private static readonly string HistoricalSidElement = ResourceStringLoader.GetString(401135249);
	private static readonly string MemberSidElement = ResourceStringLoader.GetString(401134932);
	private static readonly string LastRefreshElement = ResourceStringLoader.GetString(401135366);
	private static readonly string FolderCountElement = ResourceStringLoader.GetString(401135596);
	private static readonly string FileCountElement = ResourceStringLoader.GetString(401135559);
	private static readonly string TotalBytesElement = ResourceStringLoader.GetString(401135548);
	private static readonly string LogDateTimeElement = ResourceStringLoader.GetString(401139386);
	private static readonly string SeverityElement = ResourceStringLoader.GetString(401134634);
	private static readonly string MessageElement = ResourceStringLoader.GetString(401134619);
	private static readonly string RelatedPathElement = ResourceStringLoader.GetString(401134601);
	private static readonly string RawMessageElement = ResourceStringLoader.GetString(401134834);
	private static readonly string OccurrencesElement = ResourceStringLoader.GetString(401134829);
	private static readonly string LastOccurrenceTimeElement = ResourceStringLoader.GetString(401134815);
	private static readonly string LastRelatedPathElement = ResourceStringLoader.GetString(401134796);
	private static readonly string OwnerNameElement = ResourceStringLoader.GetString(401134423);
	private static readonly string NameElement = ResourceStringLoader.GetString(401134875);
	private static readonly string ModifiedElement = ResourceStringLoader.GetString(401134404);
	private static readonly string ExtensionElement = ResourceStringLoader.GetString(401134677);
	private static readonly string SizeElement = ResourceStringLoader.GetString(401134687);
	private static readonly string CountElement = ResourceStringLoader.GetString(401134656);
	private static readonly string StateElement = ResourceStringLoader.GetString(401134375);
	private static readonly string OverExposedFlagElement = ResourceStringLoader.GetString(401134472);
	private static readonly string InheritedElement = ResourceStringLoader.GetString(401134389);
	private static readonly string DiffReasonElement = ResourceStringLoader.GetString(401134145);
	private static readonly string DiffInheritedElement = ResourceStringLoader.GetString(401134132);
	private static readonly string RightsElement = ResourceStringLoader.GetString(401134584);
	private static readonly string ApplyScopeElement = ResourceStringLoader.GetString(401134575);
	private static readonly string NoPropagateElement = ResourceStringLoader.GetString(401134547);
	private static readonly string AllowElement = ResourceStringLoader.GetString(401140904);
	private static readonly string ServerElement = ResourceStringLoader.GetString(401136104);
	private static readonly string ShareRightsElement = ResourceStringLoader.GetString(401135103);
	private static readonly string AceTypeElement = ResourceStringLoader.GetString(401135086);
	private static readonly string AceFlagsElement = ResourceStringLoader.GetString(401135068);
	private static readonly string FolderPathElement = ResourceStringLoader.GetString(401134860);
	private static readonly string ShareOwnerElement = ResourceStringLoader.GetString(401135053);
	private static readonly string OwnerTypeElement = ResourceStringLoader.GetString(401135036);
	private static readonly string EffectiveRightsElement = ResourceStringLoader.GetString(401134327);

	private PermissionsStore GetModel()
	{
		return _model;
	}

	public bool IsImporting
	{
		get => _isImporting;
		set => _isImporting = value;
	}

	/// <summary>
	/// Only sets the flag; the running loop sees it before reading its next node.
	/// SetReportDataDangerously sets the flag back to false when it starts, so a request made
	/// before an import begins has no effect on that import.
	/// </summary>
	public void RequestCancel()
	{
		_cancel = true;
	}

	public bool IsCancelRequested()
	{
		return _cancel;
	}

	/// <summary>
	/// All SID parsing goes through the shared pool, so equal SID strings give the same pooled
	/// SecurityIdentifier.
	/// </summary>
	private static SecurityIdentifier GetSidForString(string sidString)
	{
		return SecurityIdentifierPool.GetOrAdd(sidString);
	}

	/// <summary>
	/// Returns the principal already known for this SID if there is one. Otherwise it makes a
	/// placeholder of type Unknown whose account name falls back to the SID text, stores it locally
	/// and also adds it to the model's principal cache with a null computer. A second call with the
	/// same SID returns that same placeholder, even if a different account name is passed.
	/// </summary>
	private SecurityPrincipalDetails GetOrCreatePrincipalDetails(string sidString, string? accountName)
	{
		if (_securityPrincipals.TryGetValue(sidString, out SecurityPrincipalDetails? sp))
		{
			return sp;
		}

		SecurityIdentifier sid = GetSidForString(sidString);
		sp = new SecurityPrincipalDetails
		{
			Sid = sid,
			AccountName = accountName ?? sidString,
			Type = SecurityPrincipalDetails.PrincipalType.Unknown
		};

		_securityPrincipals[sidString] = sp;
		GetModel().GetPrincipalCache().AddPrincipal(sid, null, sp);
		return sp;
	}

	/// <summary>
	/// With account details, the result carries their computer, account name and mapped SID type,
	/// and takes the NetBIOS domain name when Domain comes out empty. Without details it is an
	/// Unknown-type principal named after the creator's account name, or after the SID text when
	/// there is no creator.
	/// </summary>
	public static SecurityPrincipalInfo BuildPrincipalInfo(string sidString, SecurityPrincipalDetails? accountInfo,
	                                                       SecurityPrincipalInfo? creator)
	{
		SecurityIdentifier sid = GetSidForString(sidString);

		if (accountInfo != null)
		{
			var fprincipal = new SecurityPrincipalInfo(sid, string.Empty, string.Empty, accountInfo.Computer,
			                                           ConvertToSidType(accountInfo.Type))
			{
				AccountName = accountInfo.AccountName
			};
			if (string.IsNullOrEmpty(fprincipal.Domain))
			{
				fprincipal.Domain = accountInfo.NetBiosDomainName;
			}
			return fprincipal;
		}

		return new SecurityPrincipalInfo(sid, string.Empty, string.Empty, string.Empty, SecurityPrincipalInfo.SidType.Unknown)
		{
			AccountName = creator?.AccountName ?? sidString
		};
	}

	/// <summary>
	/// Used for owner SID text: the cache key holds the text in its Name slot with IsResolved
	/// false, so each distinct string gets one unresolved principal whose account name is that
	/// string. Null or empty text returns null, leaving the owner unset.
	/// </summary>
	private SecurityPrincipalInfo? GetOrCreatePrincipalFromSidString(string? sidString)
	{
		if (string.IsNullOrEmpty(sidString))
		{
			return null;
		}

		var key = new PrincipalKey(null, sidString, false);
		if (!principalInfoCache.TryGetValue(key, out SecurityPrincipalInfo? info))
		{
			info = new SecurityPrincipalInfo
			{
				AccountName = sidString
			};
			principalInfoCache[key] = info;
		}

		return info;
	}

	/// <summary>
	/// The key depends on whether the SID is among the imported principals. Known SIDs share one
	/// resolved entry. Unknown SIDs are keyed by SID plus the creator's account name, so for
	/// example SID S with creators named A and B yields two separate unresolved infos.
	/// </summary>
	private SecurityPrincipalInfo GetOrCreatePrincipalFromSidString(string sidString, SecurityPrincipalInfo? creator)
	{
		_securityPrincipals.TryGetValue(sidString, out SecurityPrincipalDetails? accountInfo);

		var key = accountInfo != null ? new PrincipalKey(sidString, null, true) : new PrincipalKey(sidString, creator?.AccountName, false);
		if (!principalInfoCache.TryGetValue(key, out SecurityPrincipalInfo? info))
		{
			info = BuildPrincipalInfo(sidString, accountInfo, creator);
			principalInfoCache[key] = info;
		}

		return info;
	}

	/// <summary>
	/// TrimExcess after Clear releases the table memory, which can be large after a big report.
	/// </summary>
	private void ClearSecurityPrincipalCache()
	{
		_securityPrincipals.Clear();
		_securityPrincipals.TrimExcess();
		principalInfoCache.Clear();
		principalInfoCache.TrimExcess();
	}

	/// <summary>
	/// Returns null and leaves the entry unchanged unless there is a raw message and at least two
	/// occurrences. In that case it copies the pending raw message, count, last path (empty when
	/// absent) and last time onto the entry. It then returns the per-occurrence list gathered from
	/// occurrence elements, which may itself be null.
	/// </summary>
	private static IReadOnlyList<LogOccurrence>? ResolveOccurrencesForLegacyV5_9(LogEntry f, string? rawMessage, int occ, string? lastRelatedPath, DateTime? lastDateTime, List<LogOccurrence>? fileLogOccurrences)
	{
		if (rawMessage == null || occ < 2)
		{
			return null;
		}
		f.RawMessage = rawMessage;
		f.Occurrences = occ;
		f.LastRelatedPath = lastRelatedPath ?? string.Empty;
		f.LastDateTime = lastDateTime;
		return fileLogOccurrences;
	}

	/// <summary>
	/// Parses invariant-culture integer ticks. Text that is not a number, such as "abc", gives null
	/// instead of throwing.
	/// </summary>
	private static DateTime? TryParseOccurrenceTimestamp(string? raw)
	{
		if (!long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long ticks))
		{
			return null;
		}

		// Range check before construction, since the DateTime constructor throws outside this
		// range; for example "-5" parses but is below MinValue.Ticks (zero), so null is returned.
		if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
		{
			return null;
		}

		return new DateTime(ticks);
	}

	/// <summary>
	/// Folds the detail types into the smaller SidType set: six types, including Computer, Service
	/// and Device, all map to WellKnownGroup, and any type not listed maps to Unknown.
	/// </summary>
	private static SecurityPrincipalInfo.SidType ConvertToSidType(SecurityPrincipalDetails.PrincipalType type)
	{
		switch (type)
		{
			case SecurityPrincipalDetails.PrincipalType.KnownGood:
			case SecurityPrincipalDetails.PrincipalType.WellKnownGroup:
			case SecurityPrincipalDetails.PrincipalType.Computer:
			case SecurityPrincipalDetails.PrincipalType.Service:
			case SecurityPrincipalDetails.PrincipalType.ComputerService:
			case SecurityPrincipalDetails.PrincipalType.Device:
				return SecurityPrincipalInfo.SidType.WellKnownGroup;

			case SecurityPrincipalDetails.PrincipalType.Alias:
				return SecurityPrincipalInfo.SidType.Alias;

			case SecurityPrincipalDetails.PrincipalType.AccountingGroup:
			case SecurityPrincipalDetails.PrincipalType.Group:
				return SecurityPrincipalInfo.SidType.Group;

			default:
				return SecurityPrincipalInfo.SidType.Unknown;
		}
	}

	/// <summary>
	/// Entry point for an import. Each include flag makes the loop skip that section of the report
	/// instead of loading it, and progress receives whole percentages of the file read.
	/// </summary>
	public void ImportPermissions(string reportPath, bool includeFiles, bool includeShares, bool includeOwners, bool includeLogs, bool includeFolderStatistics, IProgress<int>? progress)
	{
		try
		{
			IsImporting = true;

			// Clearing first keeps principals from a previous import from matching SIDs in this
			// report.
			ClearSecurityPrincipalCache();
			SetReportDataDangerously(reportPath, includeFiles, includeShares, includeOwners, includeLogs, includeFolderStatistics, progress);
		}
		finally
		{
			// Runs even when parsing throws, so the caches are emptied and IsImporting is reset on
			// every exit path.
			ClearSecurityPrincipalCache();
			IsImporting = false;
		}
	}

	/// <summary>
	/// Every piece of parse state is a local of the single read loop, and each element's data is
	/// committed only when its end tag is reached. Throws InvalidOperationException when the root's
	/// version attribute is missing, not an integer, or below 6.
	/// </summary>
	private void SetReportDataDangerously(string reportPath, bool includeFiles, bool includeShares, bool includeOwners, bool includeLogs, bool includeFolderStatistics, IProgress<int>? progress)
	{
		var originalProgress = progress;
		_cancel = false;

		// The stream wrapper raises ProgressChanged as bytes are consumed, and the reader pulls
		// from it, so progress follows the file position rather than any count of elements.
		using var fs = new ProgressStream(new FileStream(reportPath, FileMode.Open, FileAccess.Read, FileShare.Read), 16384);
		if (originalProgress != null)
		{
			fs.ProgressChanged += (s, e) =>
			{
				// Bytes read as a percentage of the file length, truncated to an int: 8192 of
				// 32768 bytes gives 25.
				var progressFraction = e.BytesRead / (double)e.TotalLength * 100;
				originalProgress.Report((int)progressFraction);
			};
		}
		// Whitespace and comments are dropped so the only Text nodes are real element content,
		// which the Text branch relies on. CheckCharacters is off, so characters outside the XML
		// character range do not stop the read.
		using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings
		{
			CheckCharacters = false,
			ValidationType = ValidationType.None,
			IgnoreComments = true,
			IgnoreWhitespace = true,
			IgnoreProcessingInstructions = true
		}))
		{
			// Current objects for the element being filled; each is null outside its element and
			// set back to null when the element closes.
			FolderNode? currNode = null;
			PermissionsNode? permissionsNode = null;
			FileAccessNode? fileNode = null;
			OwnerData? currentOwnerData = null;
			FileTypeData? currentFileTypeInfo = null;
			ShareSecurityEntry? currentShare = null;
			// Value type, so it is reset with default on each difference element and passed by
			// value to the file node when the element closes.
			PermissionDifference difference = default;
			var readingDifference = false;
			LogEntry? le = null;
			string? pendingRawMessage = null;
			// The pending fields gather a log entry's repeat data until the entry closes; an
			// occurrence count defaults to 1 so entries without one are not treated as repeated.
			int pendingOccurrences = 1;
			string? pendingLastRelatedPath = null;
			DateTime? pendingLastDateTime = null;
			List<LogOccurrence>? fileLogOccurrences = null;
			// spOfCDetail is the principal being read, and spOfTDetail is the parent-group entry
			// nested inside it; whenever spOfTDetail is set, the Text branch writes shared fields
			// such as SID and account name to it first.
			SecurityPrincipalDetails? spOfCDetail = null;
			SecurityPrincipalDetails? spOfTDetail = null;
			var readingPrincipals = false;
			var readingParentGroups = false;
			var readingMemberOf = false;
			var currentMemberOf = new List<string>();
			string? overExposedAccountName = null;
			string? overExposedSid = null;
			FileSystemRights? overExposedRights = null;
			ApplyScope? overExposedApplyScope = null;
			bool? overExposedAllow = null;
			bool? overExposedIsInherited = null;
			FileSystemRights? overExposedEffectiveRights = null;
			var readingOverExposedRecord = false;
			var reportOwners = false;
			var selectFirstRoot = true;
			string nodeName = string.Empty;
			var headerFound = false;
			// Member-of SID lists are held here until the whole principals section is read,
			// because a group may appear after its members.
			var pendingGroupMemberships = new List<(string SidString, List<string> MemberOfSids)>();
			// Set after Skip, which already leaves the reader on the next node; the loop then
			// handles that node without calling Read, which would otherwise step past it.
			var nodeAlreadyRead = false;

			// Ends on cancel, at end of file or after a Skip that reaches the end.
			while (!_cancel && (nodeAlreadyRead || reader.Read()))
			{
				nodeAlreadyRead = false;

				// Every node before the root element is ignored, and the root start tag itself is
				// consumed here, so none of the element handling below runs for it.
				if (!headerFound)
				{
					if (reader.Name.Equals(RootElement, StringComparison.OrdinalIgnoreCase))
					{
						// The version attribute must parse as an integer of at least 6; for
						// example "5" or a missing attribute aborts the import with an exception.
						string? version = reader.GetAttribute(ResourceStringLoader.GetString(401135400));
						if (string.IsNullOrEmpty(version) || !int.TryParse(version, out int parsedVersion) || parsedVersion < 6)
						{
							throw new InvalidOperationException(ResourceStringLoader.GetString(401136313));
						}

						headerFound = true;
					}
					continue;
				}

				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
					{
						// Kept after the element ends, so any later Text node is routed by the
						// name of the most recent start element, not the current parent.
						nodeName = reader.Name;
						var skipElement = false;
						// Section elements whose include flag is off set skipElement, which skips
						// the whole subtree below; entering an owners section also turns on
						// reportOwners.
						if (nodeName == FilesElement)
						{
							skipElement = !includeFiles;
						}
						else if (nodeName == OwnersElement || nodeName == OwnershipElement)
						{
							if (includeOwners)
							{
								reportOwners = true;
							}
							else
							{
								skipElement = true;
							}
						}
						else if (nodeName == SharesElement)
						{
							skipElement = !includeShares;
						}
						else if (nodeName == LogsElement)
						{
							skipElement = !includeLogs;
						}
						else if (nodeName == PrincipalsElement)
						{
							readingPrincipals = true;
						}
						else if (nodeName == PrincipalElement)
						{
							// Principal elements open a new detail object only inside the
							// principals section; the same name appears within shares, where its
							// text is handled by the share branch.
							if (readingPrincipals)
							{
								spOfCDetail = new SecurityPrincipalDetails();
								currentMemberOf.Clear();
							}
						}
						else if (nodeName == ParentGroupsElement)
						{
							if (readingPrincipals && spOfCDetail != null)
							{
								readingParentGroups = true;
							}
						}
						else if (nodeName == ParentGroupElement)
						{
							if (readingParentGroups && spOfCDetail != null)
							{
								spOfTDetail = new SecurityPrincipalDetails();
							}
						}
						else if (nodeName == MemberOfElement)
						{
							if (readingPrincipals && spOfCDetail != null)
							{
								readingMemberOf = true;
							}
						}
						else if (nodeName == LogEntryElement)
						{
							le = new LogEntry();
							pendingRawMessage = null;
							pendingOccurrences = 1;
							pendingLastRelatedPath = null;
							pendingLastDateTime = null;
							fileLogOccurrences = null;
						}
						else if (nodeName == OccurrenceElement)
						{
							if (le != null)
							{
								// The list is created lazily for the first occurrence of an entry.
								// A missing or invalid timestamp attribute falls back to
								// DateTime.MinValue, and the path is filled in later from the
								// element's text.
								fileLogOccurrences ??= new List<LogOccurrence>();
								var occurredAt = TryParseOccurrenceTimestamp(reader.GetAttribute(ResourceStringLoader.GetString(401140416)));
								fileLogOccurrences.Add(new LogOccurrence(string.Empty, occurredAt ?? DateTime.MinValue));
							}
						}
						else if (nodeName == FolderElement)
						{
							// Folders form a stack through Parent: each new folder takes the
							// current one as parent, and the end tag pops back to it. Top-level
							// folders are expanded, and only the first one in the file is
							// selected.
							currNode = new FolderNode(currNode);
							if (currNode.Parent == null)
							{
								currNode.Expanded = true;
								if (selectFirstRoot)
								{
									currNode.Selected = true;
									selectFirstRoot = false;
								}
							}
						}
						else if (nodeName == PermissionElement)
						{
							if (currNode != null)
							{
								// A permission needs an enclosing folder; outside a folder none is
								// made and its child text is ignored.
								permissionsNode = new PermissionsNode(currNode, spf);
							}
						}
						else if (nodeName == FileElement)
						{
							fileNode = new FileAccessNode { Parent = currNode };
						}
						else if (nodeName == OwnerElement || nodeName == OwnerSidElement)
						{
							if (reportOwners)
							{
								currentOwnerData = new OwnerData();
							}
						}
						else if (nodeName == FileTypeElement)
						{
							if (reportOwners && currentOwnerData != null)
							{
								currentFileTypeInfo = new FileTypeData()
								{
									Parent = currentOwnerData
								};
							}
						}
						else if (nodeName == ShareElement)
						{
							currentShare = new ShareSecurityEntry();
						}
						else if (nodeName == DifferenceElement)
						{
							difference = default;
							readingDifference = true;
						}
						else if (nodeName == OverExposedElement)
						{
							readingOverExposedRecord = true;
							overExposedAccountName = null;
							overExposedSid = null;
							overExposedRights = null;
							overExposedApplyScope = null;
							overExposedAllow = null;
							overExposedIsInherited = null;
							overExposedEffectiveRights = null;
						}

						// Skip moves to the node after this element's end tag, so nothing inside a
						// skipped section reaches the branches below.
						if (skipElement)
						{
							reader.Skip();
							nodeAlreadyRead = true;
						}
						break;
					}

					// Each branch checks the current objects in a fixed priority order, so the
					// same element name can fill different targets depending on what is open.
					case XmlNodeType.Text:
						if (nodeName == SidElement)
						{
							// For SID text the order is parent-group entry, then principal being
							// read, then permission entry, then, outside the principals section, a
							// difference, an over-exposed record or a share.
							if (spOfTDetail != null)
							{
								spOfTDetail.Sid = GetSidForString(reader.Value);
							}
							else if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.Sid = GetSidForString(reader.Value);
							}
							else if (permissionsNode != null)
							{
								// Unknown SIDs get a placeholder principal here, which is added to
								// the model's cache so later references to the same SID share it.
								string sidString = StringCache.GetInstance(StringCacheCategory.TrusteeSid).Intern(reader.Value);
								if (_securityPrincipals.TryGetValue(sidString, out SecurityPrincipalDetails? knownPrincipal))
								{
									permissionsNode.SetPrincipal(knownPrincipal);
								}
								else
								{
									permissionsNode.SetPrincipal(GetOrCreatePrincipalDetails(sidString, null));
								}
							}
							else if (!readingPrincipals)
							{
								if (readingDifference)
								{
									difference.SidString = StringCache.GetInstance(StringCacheCategory.TrusteeSid).Intern(reader.Value);
								}
								else if (readingOverExposedRecord)
								{
									overExposedSid = StringCache.GetInstance(StringCacheCategory.TrusteeSid).Intern(reader.Value);
								}
								else if (currentShare != null)
								{
									currentShare.SidString = StringCache.GetInstance(StringCacheCategory.TrusteeSid).Intern(reader.Value);
								}
							}
						}
						else if (nodeName == AccountNameElement)
						{
							if (spOfTDetail != null)
							{
								spOfTDetail.AccountName = StringCache.GetInstance(StringCacheCategory.TrusteeName).Intern(reader.Value);
							}
							else if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.AccountName = StringCache.GetInstance(StringCacheCategory.TrusteeName).Intern(reader.Value);
							}
							else if (!readingPrincipals)
							{
								if (readingDifference)
								{
									difference.AccountName = reader.Value;
								}
								else if (readingOverExposedRecord)
								{
									overExposedAccountName = StringCache.GetInstance(StringCacheCategory.TrusteeName).Intern(reader.Value);
								}
							}
						}
						else if (nodeName == DisplayNameElement)
						{
							if (spOfTDetail != null)
							{
								spOfTDetail.DisplayName = reader.Value;
							}
							else if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.DisplayName = reader.Value;
							}
						}
						else if (nodeName == PrincipalTypeElement)
						{
							if (spOfTDetail != null)
							{
								// Type values are stored as a byte number; text outside 0 to 255
								// or not numeric makes Convert.ToByte throw and ends the import.
								spOfTDetail.Type = (SecurityPrincipalDetails.PrincipalType)Convert.ToByte(reader.Value);
							}
							else if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.Type = (SecurityPrincipalDetails.PrincipalType)Convert.ToByte(reader.Value);
							}
						}
						else if (nodeName == DomainElement)
						{
							if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.NetBiosDomainName = StringCache.GetInstance(StringCacheCategory.Computer).Intern(reader.Value);
							}
						}
						else if (nodeName == ComputerElement)
						{
							if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.Computer = StringCache.GetInstance(StringCacheCategory.Computer).Intern(reader.Value);
							}
							else if (!readingPrincipals && currentShare != null)
							{
								currentShare.Server = reader.Value;
							}
						}
						else if (nodeName == DescriptionElement)
						{
							if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.Description = reader.Value;
							}
						}
						else if (nodeName == CreatedElement)
						{
							if (spOfCDetail != null && readingPrincipals)
							{
								// Dates are stored as tick counts; empty text gives null instead
								// of a parse error.
								spOfCDetail.Created = (string.IsNullOrEmpty(reader.Value) ? (DateTime?)null : new DateTime(reader.ReadContentAsLong()));
							}
						}
						else if (nodeName == ManagerElement)
						{
							if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.Manager = reader.Value;
							}
						}
						else if (nodeName == DepartmentElement)
						{
							if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.Department = reader.Value;
							}
						}
						else if (nodeName == TitleElement)
						{
							if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.Title = reader.Value;
							}
						}
						else if (nodeName == ParentGroupNameElement)
						{
							if (spOfTDetail != null)
							{
								spOfTDetail.ImmediateParentGroup = reader.Value;
							}
							else if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.ImmediateParentGroup = reader.Value;
							}
						}
						else if (nodeName == NestedMemberElement)
						{
							if (spOfTDetail != null)
							{
								spOfTDetail.IsNestedMember = reader.ReadContentAsBoolean();
							}
							else if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.IsNestedMember = reader.ReadContentAsBoolean();
							}
						}
						else if (nodeName == HistoricalSidElement)
						{
							if (spOfCDetail != null && readingPrincipals)
							{
								spOfCDetail.HistoricalSid = reader.Value;
							}
						}
						else if (nodeName == MemberSidElement)
						{
							if (readingMemberOf)
							{
								currentMemberOf.Add(StringCache.GetInstance(StringCacheCategory.TrusteeSid).Intern(reader.Value));
							}
						}
						else if (nodeName == LastRefreshElement)
						{
							// Last refresh and the folder, file and byte totals are written to the
							// model directly, wherever in the file they appear.
							GetModel().SetLastRefreshTime(string.IsNullOrEmpty(reader.Value) ? (DateTime?)null : new DateTime(reader.ReadContentAsLong()));
						}
						else if (nodeName == FolderCountElement)
						{
							GetModel().AddFolderCount(reader.ReadContentAsInt());
						}
						else if (nodeName == FileCountElement)
						{
							GetModel().AddFileCount(reader.ReadContentAsInt());
						}
						else if (nodeName == TotalBytesElement)
						{
							GetModel().AddTotalBytes(reader.ReadContentAsLong());
						}
						else if (nodeName == LogDateTimeElement)
						{
							if (le != null)
							{
								le.DateTime = string.IsNullOrEmpty(reader.Value) ? DateTime.MinValue : new DateTime(reader.ReadContentAsLong());
							}
						}
						else if (nodeName == SeverityElement)
						{
							// Matched ignoring case; a severity name that does not parse leaves
							// the entry's default severity.
							if (le != null && Enum.TryParse(reader.Value, true, out LogEntry.ErrorSeverity severity))
							{
								le.Severity = severity;
							}
						}
						else if (nodeName == MessageElement)
						{
							if (le != null)
							{
								le.Message = reader.Value;
							}
						}
						else if (nodeName == RelatedPathElement)
						{
							if (le != null)
							{
								le.RelatedPath = reader.Value;
							}
						}
						else if (nodeName == RawMessageElement)
						{
							if (le != null)
							{
								pendingRawMessage = reader.Value;
							}
						}
						else if (nodeName == OccurrencesElement)
						{
							// Only a valid invariant-culture integer replaces the default count of
							// 1.
							if (le != null && int.TryParse(reader.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int occurrenceCount))
							{
								pendingOccurrences = occurrenceCount;
							}
						}
						else if (nodeName == LastOccurrenceTimeElement)
						{
							if (le != null)
							{
								pendingLastDateTime = TryParseOccurrenceTimestamp(reader.Value);
							}
						}
						else if (nodeName == LastRelatedPathElement)
						{
							if (le != null)
							{
								pendingLastRelatedPath = reader.Value;
							}
						}
						else if (nodeName == OccurrenceElement)
						{
							// Text of an occurrence element is its path; LogOccurrence is replaced
							// with a copy via with, targeting the entry added at this element's
							// start.
							if (fileLogOccurrences != null && fileLogOccurrences.Count > 0)
							{
								int lastIndex = fileLogOccurrences.Count - 1;
								var lo = fileLogOccurrences[lastIndex];
								lo = lo with { Path = reader.Value };
								fileLogOccurrences[lastIndex] = lo;
							}
						}
						else if (nodeName == OwnerNameElement)
						{
							// Owner names apply to the open file first, otherwise the folder, and
							// pass the current owner as creator so an unresolved owner is keyed by
							// that creator's account name as well.
							if (!string.IsNullOrEmpty(reader.Value))
							{
								if (fileNode != null)
								{
									fileNode.Principal = GetOrCreatePrincipalFromSidString(reader.Value, fileNode.Principal);
								}
								else if (currNode != null)
								{
									currNode.OwnerPrincipal = GetOrCreatePrincipalFromSidString(reader.Value, currNode.OwnerPrincipal);
								}
							}
						}
						else if (nodeName == OwnerSidElement || nodeName == OwnerElement)
						{
							// Owner SID text fills an owner only when none is set yet, so an owner
							// name read earlier in the same file or folder is kept.
							if (fileNode != null && fileNode.Principal == null)
							{
								fileNode.Principal = GetOrCreatePrincipalFromSidString(reader.Value);
							}
							else if (currNode != null && currNode.OwnerPrincipal == null)
							{
								currNode.OwnerPrincipal = GetOrCreatePrincipalFromSidString(reader.Value);
							}
						}
						else if (nodeName == NameElement)
						{
							if (currentOwnerData != null)
							{
								currentOwnerData.Name = reader.Value;
							}
							else if (fileNode != null)
							{
								fileNode.Name = reader.Value;
							}
							else if (currNode != null)
							{
								// A root folder keeps its full path passed through
								// GetUnWhackedPath; other folders keep only the last path segment.
								currNode.Name = currNode.IsRoot() ? GetUnWhackedPath(reader.Value) : GetFileName(reader.Value);
							}
							else if (currentShare != null)
							{
								currentShare.Name = reader.Value;
							}
						}
						else if (nodeName == ModifiedElement)
						{
							if (fileNode != null)
							{
								fileNode.Modified = string.IsNullOrEmpty(reader.Value) ? (DateTime?)null : new DateTime(reader.ReadContentAsLong());
							}
							else if (currNode != null)
							{
								currNode.Modified = string.IsNullOrEmpty(reader.Value) ? (DateTime?)null : new DateTime(reader.ReadContentAsLong());
							}
						}
						else if (nodeName == ExtensionElement)
						{
							if (currentFileTypeInfo != null)
							{
								currentFileTypeInfo.Ext = StringCache.GetInstance(StringCacheCategory.FileExt).Intern(reader.Value);
							}
						}
						else if (nodeName == SizeElement)
						{
							if (currentFileTypeInfo != null)
							{
								currentFileTypeInfo.Size = reader.ReadContentAsLong();
							}
						}
						else if (nodeName == CountElement)
						{
							if (currentFileTypeInfo != null)
							{
								currentFileTypeInfo.Count = reader.ReadContentAsLong();
							}
						}
						else if (nodeName == StateElement)
						{
							if (currNode != null)
							{
								currNode.State = (FolderNode.NodeState)Convert.ToByte(reader.Value);
							}
						}
						else if (nodeName == OverExposedFlagElement)
						{
							if (fileNode != null)
							{
								fileNode.IsOverExposed = reader.ReadContentAsBoolean();
							}
						}
						else if (nodeName == InheritedElement)
						{
							if (readingOverExposedRecord)
							{
								overExposedIsInherited = reader.ReadContentAsBoolean();
							}
							else if (fileNode != null)
							{
								fileNode.IsInherited = reader.ReadContentAsBoolean();
							}
							else if (permissionsNode != null)
							{
								permissionsNode.IsInherited = reader.ReadContentAsBoolean();
							}
							else if (currNode != null)
							{
								currNode.IsInherited = reader.ReadContentAsBoolean();
							}
						}
						else if (nodeName == DiffReasonElement)
						{
							if (readingDifference)
							{
								difference.InclusionDiffReason = (PermissionDifference.InclusionDifferenceReason)Convert.ToByte(reader.Value);
							}
						}
						else if (nodeName == DiffInheritedElement)
						{
							if (readingDifference)
							{
								difference.IsInherited = reader.ReadContentAsBoolean();
							}
						}
						else if (nodeName == RightsElement)
						{
							if (readingDifference)
							{
								difference.SetFileSystemRights((FileSystemRights)reader.ReadContentAsInt());
							}
							else if (readingOverExposedRecord)
							{
								overExposedRights = (FileSystemRights)reader.ReadContentAsInt();
							}
							else if (permissionsNode != null)
							{
								permissionsNode.SetRights((FileSystemRights)reader.ReadContentAsInt());
							}
						}
						else if (nodeName == ApplyScopeElement)
						{
							if (readingDifference)
							{
								difference.SetApplyScope((ApplyScope)Convert.ToByte(reader.Value));
							}
							else if (readingOverExposedRecord)
							{
								overExposedApplyScope = (ApplyScope)Convert.ToByte(reader.Value);
							}
							else if (permissionsNode != null)
							{
								permissionsNode.SetApplyScope((ApplyScope)Convert.ToByte(reader.Value));
							}
						}
						else if (nodeName == NoPropagateElement)
						{
							if (permissionsNode != null)
							{
								permissionsNode.SetNoPropagateInherit(reader.ReadContentAsBoolean());
							}
						}
						else if (nodeName == AllowElement)
						{
							if (readingDifference)
							{
								difference.Allow = string.IsNullOrEmpty(reader.Value) ? (bool?)null : reader.ReadContentAsBoolean();
							}
							else if (readingOverExposedRecord)
							{
								overExposedAllow = string.IsNullOrEmpty(reader.Value) ? (bool?)null : reader.ReadContentAsBoolean();
							}
							else if (permissionsNode != null)
							{
								permissionsNode.Allow = string.IsNullOrEmpty(reader.Value) ? (bool?)null : reader.ReadContentAsBoolean();
							}
						}
						else if (nodeName == ServerElement)
						{
							if (currentShare != null)
							{
								currentShare.Server = reader.Value;
							}
						}
						else if (nodeName == PrincipalElement)
						{
							if (currentShare != null)
							{
								currentShare.Principal = reader.Value;
							}
						}
						else if (nodeName == ShareRightsElement)
						{
							currentShare?.SetRights((FileSystemRights)reader.ReadContentAsInt());
						}
						else if (nodeName == AceTypeElement)
						{
							currentShare?.SetAccessType((AceType)(byte)reader.ReadContentAsInt());
						}
						else if (nodeName == AceFlagsElement)
						{
							currentShare?.SetAccessFlags((AceFlags)(byte)reader.ReadContentAsInt());
						}
						else if (nodeName == FolderPathElement)
						{
							if (currentShare != null)
							{
								currentShare.FolderPath = reader.Value;
							}
						}
						else if (nodeName == ShareOwnerElement)
						{
							if (currentShare != null)
							{
								currentShare.Owner = reader.Value;
							}
						}
						else if (nodeName == OwnerTypeElement)
						{
							currentShare?.SetLevel((SecurityPrincipalInfo.SidType)Convert.ToByte(reader.Value));
						}
						else if (nodeName == EffectiveRightsElement)
						{
							if (readingOverExposedRecord)
							{
								overExposedEffectiveRights = (FileSystemRights)reader.ReadContentAsInt();
							}
						}
						break;

					case XmlNodeType.EndElement:
					{
						string endName = reader.Name;
						// Ending a parent-group entry attaches it to the enclosing principal's
						// GroupMembers and clears it, so the next parent group starts fresh.
						if (endName == ParentGroupElement)
						{
							if (readingParentGroups && spOfTDetail != null)
							{
								if (spOfCDetail != null)
								{
									spOfCDetail.GroupMembers.Add(spOfTDetail);
								}
								spOfTDetail = null;
							}
						}
						else if (endName == ParentGroupsElement)
						{
							if (readingPrincipals)
							{
								readingParentGroups = false;
							}
						}
						else if (endName == MemberOfElement)
						{
							if (readingPrincipals)
							{
								readingMemberOf = false;
							}
						}
						else if (endName == PrincipalElement)
						{
							// A finished principal is stored by its SID string, replacing an
							// earlier entry with the same SID, and is added to the model's cache
							// with its computer name.
							if (readingPrincipals && spOfCDetail != null)
							{
								string sidString = spOfCDetail.SidString;
								_securityPrincipals[sidString] = spOfCDetail;
								GetModel().GetPrincipalCache().AddPrincipal(spOfCDetail.Sid, spOfCDetail.Computer, spOfCDetail);
								if (currentMemberOf.Count > 0)
								{
									// Copied because currentMemberOf is cleared and reused for the
									// next principal.
									pendingGroupMemberships.Add((sidString, currentMemberOf.ToList()));
								}
								spOfCDetail = null;
							}
						}
						else if (endName == PrincipalsElement)
						{
							// Group links are resolved here, after every principal in the section
							// is known; member-of SIDs that match no imported principal are left
							// out.
							readingPrincipals = false;
							foreach ((string sidString, List<string> memberOfSids) in pendingGroupMemberships)
							{
								if (!_securityPrincipals.TryGetValue(sidString, out SecurityPrincipalDetails? principal))
								{
									continue;
								}

								foreach (string groupSidString in memberOfSids)
								{
									if (_securityPrincipals.TryGetValue(groupSidString, out SecurityPrincipalDetails? group))
									{
										principal.MemberOf.Add(group);
									}
								}
							}

							pendingGroupMemberships.Clear();
						}
						else if (endName == LogEntryElement)
						{
							// Only entries read while logs are included reach the logger, and the
							// pending fields are reset at the next entry's start tag.
							if (includeLogs && le != null)
							{
								var resolvedOccurrences = ResolveOccurrencesForLegacyV5_9(le, pendingRawMessage,
									pendingOccurrences, pendingLastRelatedPath, pendingLastDateTime, fileLogOccurrences);
								Logger.Instance.AddImported(le, resolvedOccurrences);
							}
							le = null;
							fileLogOccurrences = null;
						}
						else if (endName == FolderElement)
						{
							// On close the folder's visibility is refreshed, it is handed to
							// AddRootFolderNode and optionally registered for statistics, and the
							// parent becomes current again.
							if (currNode != null)
							{
								currNode.RefreshVisibility();
								GetModel().AddRootFolderNode(currNode);
								if (includeFolderStatistics)
								{
									GetModel().RegisterFolderStats(currNode);
								}
								currNode = currNode.Parent;
							}
						}
						else if (endName == PermissionElement)
						{
							if (currNode != null && permissionsNode != null)
							{
								// Still the shared placeholder means no SID text was read for this
								// permission.
								if (ReferenceEquals(permissionsNode.GetPrincipal(), spf))
								{
									permissionsNode.SetPrincipal(new SecurityPrincipalDetails());
								}
								currNode.AddPermissionsNodes(new SingleItemList<PermissionsNode>(permissionsNode), GetModel().GetStatistics());
							}
							permissionsNode = null;
						}
						else if (endName == FileElement)
						{
							if (includeFiles && fileNode != null)
							{
								GetModel().AddPrincipalEntry(fileNode);
							}
							fileNode = null;
						}
						else if (endName == DifferenceElement)
						{
							if (includeFiles && readingDifference && fileNode != null)
							{
								fileNode.AddFilePermissionDiff(difference);
							}
							readingDifference = false;
						}
						else if (endName == OverExposedElement)
						{
							// An over-exposed record is only built when the account name, SID,
							// rights, scope, inheritance and effective rights were all read; Allow
							// may stay null.
							if (includeFiles && fileNode != null && overExposedAccountName != null && overExposedSid != null
								&& overExposedRights.HasValue && overExposedApplyScope.HasValue
								&& overExposedIsInherited.HasValue && overExposedEffectiveRights.HasValue)
							{
								try
								{
									var sid = GetSidForString(overExposedSid);
									SecurityPrincipalDetails principalDetails;
									// The principal is looked up in this import's principals, then
									// in the model's cache with a null computer, and only then
									// made from the record's own name and SID.
									if (_securityPrincipals.TryGetValue(overExposedSid, out SecurityPrincipalDetails? knownPrincipal))
									{
										principalDetails = knownPrincipal;
									}
									else if (GetModel().GetPrincipalCache().TryGetCached(sid, null, out SecurityPrincipalDetails cachedPrincipal))
									{
										principalDetails = cachedPrincipal;
									}
									else
									{
										principalDetails = new SecurityPrincipalDetails
											{ AccountName = overExposedAccountName, Sid = sid };
									}

									var over = new PermissionsItem(principalDetails);
									over.SetRights(overExposedRights.Value);
									over.SetApplyScope(overExposedApplyScope.Value);
									over.Allow = overExposedAllow;
									over.IsInherited = overExposedIsInherited.Value;

									fileNode.AddOverExposedEntry(new FileOverExposedEntry(over, overExposedEffectiveRights.Value));
								}
								catch (Exception ex) when (ex is not OutOfMemoryException)
								{
									// The failure is logged as a warning against the file's path
									// and the import goes on with the next node.
									Logger.Instance.AddWarning(
										ResourceStringLoader.GetString(401136095) + overExposedAccountName + ResourceStringLoader.GetString(401136023) + ex.Message,
										fileNode.FullPath ?? string.Empty);
								}
							}
							// Fields are reset whether or not the record was added, so values
							// never carry over into the next record.
							readingOverExposedRecord = false;
							overExposedAccountName = null;
							overExposedSid = null;
							overExposedRights = null;
							overExposedApplyScope = null;
							overExposedAllow = null;
							overExposedIsInherited = null;
							overExposedEffectiveRights = null;
						}
						else if (endName == OwnersElement || endName == OwnershipElement)
						{
							reportOwners = false;
						}
						else if (endName == OwnerElement || endName == OwnerSidElement)
						{
							if (reportOwners && currentOwnerData != null)
							{
								GetModel().AddOwnerData(currentOwnerData);
							}
							currentOwnerData = null;
						}
						else if (endName == FileTypeElement)
						{
							if (includeOwners && currentFileTypeInfo != null && currentOwnerData != null)
							{
								// Stored by extension, so a second entry with the same extension
								// replaces the first.
								currentOwnerData.FileTypeList[currentFileTypeInfo.Ext] = currentFileTypeInfo;
							}
							currentFileTypeInfo = null;
						}
						else if (endName == ShareElement)
						{
							if (includeShares && currentShare != null)
							{
								GetModel().ShareSecurityEntries.Add(currentShare);
							}
							currentShare = null;
						}
						else if (endName == RootElement)
						{
							// Reached only when the root closes; if the import was cancelled the
							// loop stops first and this refresh does not run.
							GetModel().RefreshAll(_cancel);
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Value-equality key for principalInfoCache; the overloads fill it in different shapes, so
	/// resolved and unresolved entries for the same text never collide.
	/// </summary>
	private readonly record struct PrincipalKey(string? KeyName, string? Name, bool IsResolved);
}
