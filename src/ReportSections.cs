/*
 * Finds the ReportSection implementations in this assembly by reflection, creates one of each with
 * its parameterless constructor, and orders them by ExportPriority. GetSections keeps the sections
 * the report options allow, runs accumulation on each, and stores the list on the options object.
 * Later calls with the same options return that stored list with the same instances. FindSection
 * builds a fresh set on every call and returns one section by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PermissionsReporter.Model.Stats;

public static class ReportSections
{
    private static List<ReportSection> CreateSections()
    {
        List<ReportSection> sections = new List<ReportSection>();

        foreach (Type sectionType in GetAssemblyTypes().Where(IsSectionType))
        {
            try
            {
                // A type without a public parameterless constructor, or one whose constructor
                // throws, is skipped without notice.
                if (Activator.CreateInstance(sectionType) is ReportSection section)
                {
                    sections.Add(section);
                }
            }
            catch
            {
            }
        }

        // OrderBy is stable, so sections with equal priority keep the order in which they were
        // found.
        return sections.OrderBy(section => section.ExportPriority).ToList();
    }

    /// <summary>
    /// The types of this assembly. Where the WPF runtime is absent (a test host on another system)
    /// the types built on it do not load, and only the top-level types that did are used.
    /// </summary>
    private static IEnumerable<Type> GetAssemblyTypes()
    {
        try
        {
            return Assembly.GetExecutingAssembly().GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.OfType<Type>().Where(type => (type.Attributes & TypeAttributes.VisibilityMask) is TypeAttributes.Public or TypeAttributes.NotPublic);
        }
    }

    /// <summary>
    /// Only concrete classes in the statistics types' namespace that implement ReportSection qualify.
    /// </summary>
    private static bool IsSectionType(Type type)
    {
        // The namespace must match exactly, so types in nested namespaces are not picked up.
        return type.Namespace == typeof(FolderStats).Namespace &&
            type.GetInterfaces().Contains(typeof(ReportSection)) &&
            !type.IsInterface &&
            !type.IsAbstract;
    }

    private static void Accumulate(ReportSection section)
    {
        // A section that is not an IAccumulator is left as it was created.
        if (section is IAccumulator accumulator)
        {
            accumulator.Accumulate();
        }
    }

    public static List<ReportSection> GetSections(PermissionsReportOptions options)
    {
        // Once the list is stored, the include flags are not read again and accumulation does not
        // run again, even if the options change later.
        if (options.NestedMemberColumns != null)
        {
            return options.NestedMemberColumns;
        }

        List<ReportSection> sections = CreateSections().Where(section => IsIncluded(section, options)).ToList();

        foreach (ReportSection section in sections)
        {
            Accumulate(section);
        }

        options.NestedMemberColumns = sections;
        return sections;
    }

    private static bool IsIncluded(ReportSection section, PermissionsReportOptions options)
    {
        // For four section ids, a section is kept only when both its statistics flag and its data
        // flag are set. For example, a section with the first id needs IncludeFolderStatsData and
        // IncludeFolderData to both be true. Every other section follows its own IncludeByDefault.
        string sectionId = section.SectionId;

        if (sectionId == ResourceStringLoader.GetString(401137277))
        {
            return options.IncludeFolderStatsData && options.IncludeFolderData;
        }

        if (sectionId == ResourceStringLoader.GetString(401137263))
        {
            return options.IncludeFileStatsData && options.IncludeFilePermissionsData;
        }

        if (sectionId == ResourceStringLoader.GetString(401137247))
        {
            return options.IncludePrincipalStatistics && options.IncludePrincipalsReport;
        }

        if (sectionId == ResourceStringLoader.GetString(401137226))
        {
            return options.IncludeShareStatsData && options.IncludeSharePermissionsData;
        }

        return section.IncludeByDefault;
    }

    public static ReportSection? FindSection(string sectionId)
    {
        // The id is matched ignoring case, against new instances rather than the list stored by
        // GetSections. If ids repeat, the first one in ExportPriority order wins.
        ReportSection? section = CreateSections()
            .FirstOrDefault(current => current.SectionId.Equals(sectionId, StringComparison.OrdinalIgnoreCase));

        if (section != null)
        {
            Accumulate(section);
        }

        return section;
    }
}
