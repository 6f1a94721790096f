// Stand-in for Telerik UI for WPF persistence (Telerik.Windows.Persistence.PersistenceManager and
// Telerik.Windows.Persistence.Services.ServiceProvider, ICustomPropertyProvider, CustomPropertyInfo):
// saves an object's state to an XML stream and loads it back, through registered custom property
// providers, or for grids without one the column layout, sort and grouping.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Persistence.Services;

namespace Telerik.Windows.Persistence.Services
{
    /// <summary>
    /// A named value an <see cref="ICustomPropertyProvider"/> saves and restores.
    /// </summary>
    public class CustomPropertyInfo
    {
        public CustomPropertyInfo(string name, Type propertyType)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            PropertyType = propertyType ?? throw new ArgumentNullException(nameof(propertyType));
        }

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }
    }

    public interface ICustomPropertyProvider
    {
        CustomPropertyInfo[] GetCustomProperties();

        void InitializeObject(object context);

        object InitializeValue(CustomPropertyInfo customPropertyInfo, object context);

        object ProvideValue(CustomPropertyInfo customPropertyInfo, object context);

        void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value);
    }

    /// <summary>
    /// Holds the persistence providers registered per owner type.
    /// </summary>
    public static class ServiceProvider
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<Type, Dictionary<Type, object>> Providers = new Dictionary<Type, Dictionary<Type, object>>();

        /// <summary>
        /// Registers the provider for objects of the given type and its subclasses (a later call replaces it).
        /// </summary>
        public static void RegisterPersistenceProvider<T>(Type type, T provider)
            where T : class
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            lock (Gate)
            {
                if (!Providers.TryGetValue(typeof(T), out Dictionary<Type, object> byOwner))
                {
                    byOwner = new Dictionary<Type, object>();
                    Providers[typeof(T)] = byOwner;
                }

                if (provider == null)
                {
                    byOwner.Remove(type);
                }
                else
                {
                    byOwner[type] = provider;
                }
            }
        }

        /// <summary>
        /// The provider registered for the type or its nearest base type, or null.
        /// </summary>
        internal static T GetPersistenceProvider<T>(Type type)
            where T : class
        {
            lock (Gate)
            {
                if (!Providers.TryGetValue(typeof(T), out Dictionary<Type, object> byOwner))
                {
                    return null;
                }

                for (Type current = type; current != null; current = current.BaseType)
                {
                    if (byOwner.TryGetValue(current, out object provider))
                    {
                        return (T)provider;
                    }
                }
            }

            return null;
        }
    }
}

namespace Telerik.Windows.Persistence
{
    /// <summary>
    /// Saves and loads an object's state as XML. Custom property values are written with the
    /// DataContractSerializer, and only when their type (and its generic arguments) is in AllowedTypes
    /// or is a primitive, string or enum; others are skipped on save and on load.
    /// </summary>
    public class PersistenceManager
    {
        private const string RootName = "PersistedState";
        private const string PropertyName = "Property";
        private const string LayoutName = "GridLayout";

        public PersistenceManager()
        {
            AllowedTypes = new List<Type>();
        }

        public IList<Type> AllowedTypes { get; private set; }

        /// <summary>
        /// Allows the grid types a saved grid state contains.
        /// </summary>
        public void AllowGridViewControls()
        {
            Allow(typeof(RadGridView));
            Allow(typeof(RadTreeListView));
            Allow(typeof(GridViewColumn));
            Allow(typeof(GridViewDataColumn));
            Allow(typeof(GridViewLength));
            Allow(typeof(GridViewLengthUnitType));
            Allow(typeof(ColumnSortDescriptor));
            Allow(typeof(ColumnGroupDescriptor));
            Allow(typeof(ListSortDirection));
            Allow(typeof(SortingState));
        }

        /// <summary>
        /// Writes the object's state into a new stream, positioned at its start.
        /// </summary>
        public Stream Save(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var root = new XElement(RootName, new XAttribute("Type", obj.GetType().FullName ?? obj.GetType().Name));
            ICustomPropertyProvider provider = ServiceProvider.GetPersistenceProvider<ICustomPropertyProvider>(obj.GetType());
            // In this stub, an object with no registered provider that is not a grid saves only
            // the empty root element. Telerik's PersistenceManager also persists the object's own
            // properties.
            if (provider != null)
            {
                SaveCustomProperties(provider, obj, root);
            }
            else if (obj is GridViewDataControl grid)
            {
                root.Add(SaveGridLayout(grid));
            }

            var stream = new MemoryStream();
            new XDocument(root).Save(stream);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Reads a state written by <see cref="Save"/> and applies it to the object.
        /// </summary>
        public void Load(object obj, Stream stream)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            XElement root = XDocument.Load(stream).Root;
            if (root == null || root.Name != RootName)
            {
                return;
            }

            ICustomPropertyProvider provider = ServiceProvider.GetPersistenceProvider<ICustomPropertyProvider>(obj.GetType());
            if (provider != null)
            {
                LoadCustomProperties(provider, obj, root);
            }
            else if (obj is GridViewDataControl grid && root.Element(LayoutName) is XElement layout)
            {
                LoadGridLayout(grid, layout);
            }
        }

        private void Allow(Type type)
        {
            if (!AllowedTypes.Contains(type))
            {
                AllowedTypes.Add(type);
            }
        }

        private bool IsAllowed(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
            {
                return true;
            }

            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return IsAllowed(underlying);
            }

            if (!AllowedTypes.Contains(type))
            {
                return false;
            }

            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            return !type.IsGenericType || type.GetGenericArguments().All(IsAllowed);
        }

        private static DataContractSerializer CreateSerializer(Type type)
        {
            // No known types: values are read back as the declared property type.
            return new DataContractSerializer(type);
        }

        private void SaveCustomProperties(ICustomPropertyProvider provider, object obj, XElement root)
        {
            foreach (CustomPropertyInfo info in provider.GetCustomProperties() ?? Array.Empty<CustomPropertyInfo>())
            {
                object value = provider.ProvideValue(info, obj);
                if (value == null || !IsAllowed(info.PropertyType) || !IsAllowed(value.GetType()))
                {
                    continue;
                }

                var element = new XElement(PropertyName, new XAttribute("Name", info.Name));
                using (XmlWriter writer = element.CreateWriter())
                {
                    CreateSerializer(info.PropertyType).WriteObject(writer, value);
                }

                root.Add(element);
            }
        }

        private void LoadCustomProperties(ICustomPropertyProvider provider, object obj, XElement root)
        {
            provider.InitializeObject(obj);

            foreach (CustomPropertyInfo info in provider.GetCustomProperties() ?? Array.Empty<CustomPropertyInfo>())
            {
                XElement element = root.Elements(PropertyName)
                    .FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), info.Name, StringComparison.Ordinal));
                XElement content = element?.Elements().FirstOrDefault();
                if (content == null || !IsAllowed(info.PropertyType))
                {
                    continue;
                }

                object value = provider.InitializeValue(info, obj);
                using (XmlReader reader = content.CreateReader())
                {
                    value = CreateSerializer(info.PropertyType).ReadObject(reader) ?? value;
                }

                provider.RestoreValue(info, obj, value);
            }
        }

        private static XElement SaveGridLayout(GridViewDataControl grid)
        {
            var layout = new XElement(LayoutName);
            foreach (GridViewColumn column in grid.Columns)
            {
                if (string.IsNullOrEmpty(column.UniqueName) || column.DisplayIndex < 0)
                {
                    continue;
                }

                layout.Add(new XElement("Column",
                    new XAttribute("UniqueName", column.UniqueName),
                    new XAttribute("DisplayIndex", column.DisplayIndex),
                    new XAttribute("Width", column.Width.ToString()),
                    new XAttribute("IsVisible", column.IsVisible)));
            }

            foreach (ColumnSortDescriptor sort in grid.SortDescriptors.OfType<ColumnSortDescriptor>())
            {
                if (!string.IsNullOrEmpty(sort.Column?.UniqueName))
                {
                    layout.Add(new XElement("Sort",
                        new XAttribute("Column", sort.Column.UniqueName),
                        new XAttribute("Direction", sort.SortDirection)));
                }
            }

            foreach (ColumnGroupDescriptor group in grid.GroupDescriptors.OfType<ColumnGroupDescriptor>())
            {
                if (!string.IsNullOrEmpty(group.Column?.UniqueName))
                {
                    var element = new XElement("Group", new XAttribute("Column", group.Column.UniqueName));
                    if (group.SortDirection.HasValue)
                    {
                        element.Add(new XAttribute("Direction", group.SortDirection.Value));
                    }
                    layout.Add(element);
                }
            }

            return layout;
        }

        private static void LoadGridLayout(GridViewDataControl grid, XElement layout)
        {
            int columnCount = grid.Columns.Count;
            foreach (XElement element in layout.Elements("Column"))
            {
                GridViewColumn column = grid.Columns[(string)element.Attribute("UniqueName")];
                if (column == null)
                {
                    continue;
                }

                if (int.TryParse((string)element.Attribute("DisplayIndex"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int displayIndex)
                    && columnCount > 0)
                {
                    column.DisplayIndex = Math.Max(0, Math.Min(columnCount - 1, displayIndex));
                }

                if (GridViewLength.TryParse((string)element.Attribute("Width"), out GridViewLength width))
                {
                    column.Width = width;
                }

                if (bool.TryParse((string)element.Attribute("IsVisible"), out bool isVisible))
                {
                    column.IsVisible = isVisible;
                }
            }

            grid.SortDescriptors.SuspendNotifications();
            grid.GroupDescriptors.SuspendNotifications();
            try
            {
                grid.SortDescriptors.Clear();
                foreach (XElement element in layout.Elements("Sort"))
                {
                    GridViewColumn column = grid.Columns[(string)element.Attribute("Column")];
                    if (column != null && Enum.TryParse((string)element.Attribute("Direction"), out ListSortDirection direction))
                    {
                        grid.SortDescriptors.Add(new ColumnSortDescriptor { Column = column, SortDirection = direction });
                    }
                }

                grid.GroupDescriptors.Clear();
                foreach (XElement element in layout.Elements("Group"))
                {
                    GridViewColumn column = grid.Columns[(string)element.Attribute("Column")];
                    if (column == null)
                    {
                        continue;
                    }

                    var group = new ColumnGroupDescriptor { Column = column };
                    if (Enum.TryParse((string)element.Attribute("Direction"), out ListSortDirection direction))
                    {
                        group.SortDirection = direction;
                    }
                    grid.GroupDescriptors.Add(group);
                }
            }
            finally
            {
                grid.GroupDescriptors.ResumeNotifications();
                grid.SortDescriptors.ResumeNotifications();
            }
        }
    }
}
