/*
 * Writes a permissions report as one indented XML file at the path from the options, overwriting
 * any file already there. WriteSection opens the file, writes the root element and a time stamp,
 * and sets a total work count for the progress state. It then writes the report context,
 * principals, folder tree with permissions and differences, owners, shares and log entries, in
 * that order. Every long loop checks IsWriting() and stops early when it returns true. Elements
 * that are already open are still closed, so the file stays well-formed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Xml;

using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Model;

using Views;

/// <summary>
/// Builds every section from GetDataSource() and the shared Logger.Instance, and reports progress
/// through GetExportState().
/// </summary>
public sealed class PermissionsXmlReportWriter : ReportSectionBase
{
    public override void WriteSection(PermissionsReportOptions options)
    {
        // CheckCharacters is off, so the writer does not reject characters that XML does not allow
        // in names, paths or log text; they are written as they are.
        XmlWriterSettings settings = new()
        {
            Indent = true,
            CheckCharacters = false,
        };

        using FileStream xmlStream = new(options.GetOutputPath(), FileMode.Create);
        // Compression is requested on the open file handle before any XML is written, and its
        // result is discarded, so a failed attempt does not stop the report.
        if (GlobalSettings.Instance.EnableNtfsCompression)
        {
            _ = NtfsHelper.TryEnableCompression(xmlStream.SafeFileHandle);
        }

        using XmlWriter writer = XmlWriter.Create(xmlStream, settings);

        // The using declarations dispose the writer before the stream, so buffered XML is flushed
        // while the file is still open.
        writer.WriteStartDocument();
        writer.WriteStartElement("PermissionsReport");
        writer.WriteAttributeString("version", "1.0");
        writer.WriteNullableDateTime("TimeStamp", DateTime.Now);

        // Grouping the entries by parent folder once lets WriteFolderNodes fetch each folder's
        // differences with a single lookup. A folder with no entries gets an empty sequence, not
        // an error.
        var accessNodesByFolder = GetDataSource().GetPrincipalEntries().ToLookup(n => n.Parent);
        var existingPrincipals = GetExistingPrincipals();

        // The total adds one unit per principal, per entry counted by SumTotalEntries(false), per
        // principal entry, per owner, per share and per log entry. The sections below add
        // completed work one item at a time against this total.
        GetExportState().SetTotalWork(existingPrincipals.Count + GetDataSource().SumTotalEntries(false) + GetDataSource().GetPrincipalEntries().Count + GetDataSource().GetOwnerData().Count + GetDataSource().ShareSecurityEntries.Count + Logger.Instance.LogEntries.Count);

        WriteReportContext(writer);

        // Each StartOperation call comes just before the section it names, so the progress title
        // matches the XML being written.
        GetExportState().StartOperation(GetPrincipalsTitle());
        WritePrincipals(writer, existingPrincipals);

        GetExportState().StartOperation(GetFolderPermissionsTitle());
        WriteFolderNodes(writer, GetDataSource().RootFolderNodes, accessNodesByFolder);

        GetExportState().StartOperation(GetFileOwnersTitle());
        WriteOwnership(writer);

        GetExportState().StartOperation(GetSharesTitle());
        WriteShares(writer);

        GetExportState().StartOperation(GetEventLogTitle());
        WriteLogEntries(writer);

        // End of document...
        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Collects the cached principals into a dictionary keyed by SID string. When two principals
    /// share a SID, TryAdd keeps the first one and skips the later one, so each SID is written only
    /// once in the principals section.
    /// </summary>
    private Dictionary<string, SecurityPrincipalDetails> GetExistingPrincipals()
    {
        Dictionary<string, SecurityPrincipalDetails> principlesDictionary = [];

        // Collect principals we want to report...
        foreach (var securityPrincipalDetails in GetDataSource().GetPrincipalCache().GetPrincipals(false))
        {
            principlesDictionary.TryAdd(securityPrincipalDetails.SidString, securityPrincipalDetails);
        }

        return principlesDictionary;
    }

    private void WriteReportContext(XmlWriter writer)
    {
        writer.WriteStartElement("reportContext");
        writer.WriteElementString("reportBasis", GetDataSource().GetReportBasis().ToString());
        writer.WriteElementString("enforcementOutcome", GetDataSource().GetEnforcementOutcome().ToString());
        writer.WriteElementString("ruleComplianceStatusBasis", GetDataSource().GetRuleComplianceStatusBasis().ToString());
        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes one entry element per principal and adds one unit of completed work for each. Nested
    /// member-of and group-member lists are written only when the principal reports that it has
    /// them.
    /// </summary>
    private void WritePrincipals(XmlWriter writer, Dictionary<string, SecurityPrincipalDetails> principals)
    {
        // AccessControlList
        writer.WriteStartElement("accessControlList");

        // Write all principals...
        foreach (var securityPrincipalDetails in principals.Values)
        {
            // When IsWriting() returns true, the loop stops, and the closing call after the loop
            // still ends accessControlList.
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            writer.WriteStartElement("entry");

            writer.WriteElementString("sid", securityPrincipalDetails.SidString);
            writer.WriteElementString("account", securityPrincipalDetails.AccountName);
            writer.WriteElementString("displayName", securityPrincipalDetails.DisplayName);
            // The principal type is written as its integer value, not its name.
            writer.WriteElementInt("type", (int)securityPrincipalDetails.Type);
            writer.WriteElementString("netBiosDomainName", securityPrincipalDetails.NetBiosDomainName);
            writer.WriteElementString("computer", securityPrincipalDetails.Computer);
            writer.WriteElementString("description", securityPrincipalDetails.Description);
            writer.WriteNullableDateTime("created", securityPrincipalDetails.Created);
            writer.WriteElementString("manager", securityPrincipalDetails.Manager);
            writer.WriteElementString("department", securityPrincipalDetails.Department);
            writer.WriteElementString("title", securityPrincipalDetails.Title);
            writer.WriteElementString("immediateParentGroup", securityPrincipalDetails.ImmediateParentGroup);
            writer.WriteElementBool("isNestedMember", securityPrincipalDetails.IsNestedMember);
            // The historical SID and its source are added only for principals resolved from a
            // historical SID; other entries leave these elements out.
            if (securityPrincipalDetails.WasResolvedFromHistoricalSid)
            {
                writer.WriteElementString("historicalSid", securityPrincipalDetails.HistoricalSid);
                writer.WriteElementString("historicalSidSource", securityPrincipalDetails.HistoricalSidSource);
            }

            if (securityPrincipalDetails.HasMemberOf)
            {
                // MemberOf entries
                writer.WriteStartElement("memberOfList");

                foreach (var securityPrincipalDetailsItem in securityPrincipalDetails.MemberOf)
                {
                    // A break here ends only the member-of loop; the memberOfList and entry
                    // elements are still closed, and the outer check stops the next principal.
                    if (IsWriting())
                    {
                        break;
                    }

                    writer.WriteElementString("sid", securityPrincipalDetailsItem.SidString);
                }

                writer.WriteEndElement();    // memberOfList
            }

            if (securityPrincipalDetails.HasGroupMembers)
            {
                // Group member entries
                writer.WriteStartElement("groupMemberList");

                foreach (var securityPrincipalDetailsItem in securityPrincipalDetails.GroupMembers)
                {
                    if (IsWriting())
                    {
                        break;
                    }

                    // Group members carry a smaller set of fields than top-level principals: SID,
                    // account, display name, type, parent group and the nesting flag.
                    writer.WriteStartElement("groupMember");

                    writer.WriteElementString("sid", securityPrincipalDetailsItem.SidString);
                    writer.WriteElementString("account", securityPrincipalDetailsItem.AccountName);
                    writer.WriteElementString("displayName", securityPrincipalDetailsItem.DisplayName);
                    writer.WriteElementInt("type", (int)securityPrincipalDetailsItem.Type);
                    writer.WriteElementString("immediateParentGroup", securityPrincipalDetailsItem.ImmediateParentGroup);
                    writer.WriteElementBool("isNestedMember", securityPrincipalDetailsItem.IsNestedMember);

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();    // groupMemberList
            }

            writer.WriteEndElement();    // entry
        }

        writer.WriteEndElement();    // accessControlList
    }

    /// <summary>
    /// Writes folders recursively. Child folders are written inside their parent's folder element
    /// before its permissions, so each folder that has children holds its own nested
    /// accessControlResults element. Folder elements add no completed work; only permission items
    /// and difference entries do.
    /// </summary>
    public void WriteFolderNodes(XmlWriter writer, IList<FolderNode> folderNodes, ILookup<FolderNode, FileAccessNode> accessNodesByFolder)
    {
        writer.WriteStartElement("accessControlResults");

        // For each folder item...
        foreach (var folderNode in folderNodes)
        {
            if (IsWriting())
            {
                break;
            }

            writer.WriteStartElement("folder");

            writer.WriteElementString("name", folderNode.Name);
            // The owner account is written even when OwnerPrincipal is null, through the
            // null-conditional access. The ownerSid element is added only when a SID exists.
            writer.WriteElementString("owner", folderNode.OwnerPrincipal?.AccountName);
            if (folderNode.OwnerPrincipal?.Sid != null)
            {
                writer.WriteElementString("ownerSid", folderNode.OwnerPrincipal.SidString);
            }
            writer.WriteNullableDateTime("modified", folderNode.Modified);
            writer.WriteElementBool("isInherited", folderNode.IsInherited);
            // The folder state is cast to a byte and written as a number.
            writer.WriteElementByte("state", (byte)folderNode.State);

            if (folderNode.HasFolderNodes)
            {
                // The same lookup is passed down, so differences for any folder in the tree are
                // found without rebuilding it.
                WriteFolderNodes(writer, folderNode.ChildFolderNodes, accessNodesByFolder);
            }

            // Folder permissions...
            writer.WriteStartElement("permissions");
            if (folderNode.HasPermissionsNodes)
            {
                foreach (var item in folderNode.PermissionsNodes)
                {
                    if (IsWriting())
                    {
                        break;
                    }

                    GetExportState().AddCompletedWork(1);

                    writer.WriteStartElement("permission");

                    writer.WriteElementBool("isInherited", item.IsInherited);
                    // Rights are written as the integer value of the rights enum, and the apply
                    // scope as a byte. typeIsRaw is written only when true, so a missing element
                    // means the rights are not raw.
                    writer.WriteElementInt("type", (int)item.GetRights());
                    writer.WriteElementByte("typeGeneric", (byte)item.GetApplyScope());
                    if (item.IsRawRights())
                    {
                        writer.WriteElementBool("typeIsRaw", true);
                    }
                    writer.WriteNullableBool("allowDeny", item.Allow);
                    writer.WriteElementString("sid", item.GetPrincipal().SidString);

                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Diff details...
            writer.WriteStartElement("attributesDiffs");
            // Only differences whose parent is this folder are written here; differences for child
            // folders are written inside the child's own folder element.
            foreach (var diff in accessNodesByFolder[folderNode])
            {
                if (IsWriting())
                {
                    break;
                }

                GetExportState().AddCompletedWork(1);

                writer.WriteStartElement("attributesDiff");

                writer.WriteElementString("name", diff.Name);
                writer.WriteElementString("owner", diff.Principal?.AccountName);
                if (diff.Principal?.Sid != null)
                {
                    writer.WriteElementString("ownerSid", diff.Principal.SidString);
                }
                writer.WriteNullableDateTime("modified", diff.Modified);
                writer.WriteElementBool("isInherited", diff.IsInherited);
                writer.WriteElementString("reason", diff.ReasonString);
                // The isOverExposedItem flag marks an entry that is over-exposed but has no
                // separate over-exposed entry list to show why. When such a list exists, the
                // overExposedEntries block below carries that detail instead.
                if (diff.IsOverExposed && !diff.HasOverExposedEntries)
                {
                    writer.WriteElementBool("isOverExposedItem", true);
                }

                // Inclusion diff entries...
                if (diff.FilePermissionsDiffs?.Count > 0)
                {
                    // A null list gives a null count, and comparing null with zero is false, so
                    // both null and empty lists skip this block.
                    writer.WriteStartElement("filePermissionDiffs");

                    // This inner loop and the over-exposed loop below neither check IsWriting()
                    // nor add completed work; they always finish once a difference entry has
                    // started.
                    foreach (var itemDiff in diff.FilePermissionsDiffs)
                    {
                        writer.WriteStartElement("filePermissionDiff");

                        writer.WriteElementString("account", itemDiff.AccountName);
                        writer.WriteElementString("sid", itemDiff.SidString);
                        writer.WriteElementByte("reason", (byte)itemDiff.InclusionDiffReason);
                        writer.WriteElementByte("typeGeneric", (byte)itemDiff.GetApplyScope());
                        writer.WriteElementInt("type", (int)itemDiff.GetFileSystemRights());
                        writer.WriteNullableBool("allowDeny", itemDiff.Allow);
                        writer.WriteElementBool("isInherited", itemDiff.IsInherited);

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                // Over-exposed entries...
                if (diff.OverExposedEntries?.Count > 0)
                {
                    writer.WriteStartElement("overExposedEntries");

                    foreach (var overExposedEntry in diff.OverExposedEntries)
                    {
                        writer.WriteStartElement("overExposedEntry");

                        writer.WriteElementString("account", overExposedEntry.AccountName);
                        // An entry without a permission item gets an empty sid element rather than
                        // no element.
                        writer.WriteElementString("sid", overExposedEntry.PermissionItem?.SidString ?? string.Empty);
                        writer.WriteElementInt("type", (int)overExposedEntry.GrantedRights);
                        writer.WriteElementByte("typeGeneric", (byte)overExposedEntry.Scope);
                        writer.WriteNullableBool("allowDeny", overExposedEntry.Allow);
                        writer.WriteElementBool("isInherited", overExposedEntry.IsInherited);
                        // The configured threshold is written as an integer under the name
                        // unsafeThreshold.
                        writer.WriteElementInt("unsafeThreshold", (int)overExposedEntry.ConfiguredThreshold);

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();    // attributesDiff
            }
            writer.WriteEndElement();    // attributesDiffs

            writer.WriteEndElement();    // folder
        }

        writer.WriteEndElement();    // accessControlResults
    }

    /// <summary>
    /// Writes one share element per share security entry, adding one unit of completed work for
    /// each.
    /// </summary>
    private void WriteShares(XmlWriter writer)
    {
        // Share permissions
        writer.WriteStartElement("shares");
        foreach (var shareSecurityEntry in GetDataSource().ShareSecurityEntries)
        {
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            writer.WriteStartElement("share");

            writer.WriteElementString("computer", shareSecurityEntry.Server);
            writer.WriteElementString("name", shareSecurityEntry.Name);
            writer.WriteElementString("entry", shareSecurityEntry.Principal);
            writer.WriteElementString("sid", shareSecurityEntry.SidString);
            writer.WriteElementString("path", shareSecurityEntry.FolderPath);

            // The access type, flags and mask are written as the text of their numeric casts: the
            // type as an int, and the flags and mask as bytes.
            writer.WriteElementString("accessType", ((int)shareSecurityEntry.GetAccessType()).ToString());
            writer.WriteElementString("accessFlags", ((byte)shareSecurityEntry.GetAccessFlags()).ToString());
            writer.WriteElementString("accessMask", ((byte)shareSecurityEntry.GetRights()).ToString());

            writer.WriteElementString("owner", shareSecurityEntry.Owner);
            writer.WriteElementByte("level", (byte)shareSecurityEntry.GetLevel());

            writer.WriteEndElement();
        }

        writer.WriteEndElement();    // shares
    }

    /// <summary>
    /// Writes, for each owner, a nested list of per-extension totals, adding one unit of completed
    /// work per owner. The inner list reuses the element name ownershipNodes, so the same name
    /// appears both as the section root and inside each owner.
    /// </summary>
    private void WriteOwnership(XmlWriter writer)
    {
        writer.WriteStartElement("ownershipNodes");

        foreach (var owner in GetDataSource().GetOwnerData())
        {
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            writer.WriteStartElement("owner");

            writer.WriteElementString("name", owner.Name);

            writer.WriteStartElement("ownershipNodes");
            // A break here ends only the extension loop; the inner list and owner elements are
            // still closed, and the outer check stops at the next owner.
            foreach (var fileTypeData in owner.FileTypeList.Values)
            {
                if (IsWriting())
                {
                    break;
                }

                writer.WriteStartElement("ownershipNode");
                writer.WriteElementString("type", fileTypeData.Ext);
                // The count element holds the Size value, and the items element holds the Count
                // value.
                writer.WriteElementString("count", fileTypeData.Size.ToString());
                writer.WriteElementString("items", fileTypeData.Count.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes every entry held by Logger.Instance, adding one unit of completed work each. Entries
    /// seen more than once get extra occurrence details.
    /// </summary>
    public void WriteLogEntries(XmlWriter writer)
    {
        // Log...
        writer.WriteStartElement("logs");
        foreach (var entry in Logger.Instance.LogEntries)
        {
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            writer.WriteStartElement("entry");
            writer.WriteNullableDateTime("dateTime", entry.DateTime);
            writer.WriteElementString("severity", entry.SeverityString);
            writer.WriteElementString("message", entry.Message);
            writer.WriteElementString("relatedPath", entry.RelatedPath);

            // Entries with a single occurrence write only the four basic fields; the raw message,
            // count, last time and last path are added only when the count is above one.
            if (entry.Occurrences > 1)
            {
                WriteLogOccurrences(writer, entry);
            }

            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the repeat details for a log entry, then up to the occurrences the logger returns for
    /// it, each as its path text with the time stored as a ticks attribute.
    /// </summary>
    private static void WriteLogOccurrences(XmlWriter writer, LogEntry entry)
    {
        writer.WriteElementString("rawMessage", entry.RawMessage);
        writer.WriteElementInt("occurrences", entry.Occurrences);
        writer.WriteNullableDateTime("lastDateTime", entry.LastDateTime);
        writer.WriteElementString("lastRelatedPath", entry.LastRelatedPath);

        var occurrences = Logger.Instance.GetOccurrences(entry);
        // When the logger returns no occurrences, the method returns before opening
        // recentOccurrences, so no empty list element is written.
        if (occurrences.Count == 0)
        {
            return;
        }

        writer.WriteStartElement("recentOccurrences");
        foreach (var occurrence in occurrences)
        {
            writer.WriteStartElement("occurrence");
            // Ticks are formatted with the invariant culture, so the number reads the same
            // whatever the machine's regional settings are.
            writer.WriteAttributeString("ticks", occurrence.Time.Ticks.ToString(CultureInfo.InvariantCulture));
            // The path is written as the element's text content, not as a child element.
            writer.WriteString(occurrence.Path);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }
}
