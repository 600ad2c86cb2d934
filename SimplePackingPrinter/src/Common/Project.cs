/*
 * Holds everything a packing project file describes, plus what the operator selects at run time,
 * and answers label items with current values as text. Load reads the XML root once. The root's
 * attributes become settings, and two string tables go into DataSet. Variables are parsed as
 * decimals and counters as ints. Each Label's child elements become LabelItem objects, chosen by
 * matching the element name to the DrawingType name of a concrete subclass. Dynamic items get a
 * reference back to the project, and GetSourceValue later gives them the weight, a selected row's
 * Name, a variable or a counter by name. SetProperties does the reflective copy from XML to
 * objects for settings and items alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Common.Label;

namespace Common
{
    public class ProjectSettings
    {
        public bool BoxEnabled { get; set; }
        public bool ContainerEnabled { get; set; }
        public bool OperatorEnabled { get; set; }
    }

    /// <summary>
    /// A counter of printed portion labels.
    /// </summary>
    public class Counter
    {
        /// <summary>
        /// MainForm adds one to every counter after each portion label prints successfully; Reset
        /// puts it back to zero.
        /// </summary>
        public string Name { get; set; }
        public int Value { get; set; }

        public void Reset()
        {
            Value = 0;
        }
    }

    /// <summary>
    /// A value the user is asked for; Value holds a decimal.
    /// </summary>
    public class Variable
    {
        public string Name { get; set; }
        /// <summary>
        /// Load always stores a decimal here, which GetSourceValue formats with invariant culture,
        /// e.g. 2.5m gives "2.5".
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// The packing project: operators and containers (tables of DataSet), settings, variables,
    /// counters and labels, and what the user has selected.
    /// </summary>
    public class Project
    {
        /// <summary>
        /// Each name becomes a DataTable with string columns Id, Name and Identifier, filled from
        /// the Row children of the root element of the same name.
        /// </summary>
        private static readonly string[] mS_tables = { "Operators", "Containers" };

        public DataSet DataSet { get; } = new DataSet("Project");
        public ProjectSettings ProjectSettings { get; } = new ProjectSettings();
        public List<Variable> UserRequestVariables { get; } = new List<Variable>();
        public List<Counter> UserCounters { get; } = new List<Counter>();
        public List<LabelTemplate> Labels { get; } = new List<LabelTemplate>();

        /// <summary>
        /// These are rows of the DataSet tables; GetSourceValue reads only their Name column, and a
        /// null selection gives an empty string.
        /// </summary>
        public DataRow SelectedOperator { get; set; }
        public DataRow SelectedPortionTara { get; set; }
        public DataRow SelectedBoxTara { get; set; }
        public DataRow SelectedContainerTara { get; set; }

        /// <summary>
        /// The weight being printed.
        /// </summary>
        public decimal Weight { get; set; }

        public LabelTemplate GetLabel(string kind)
        {
            // First template of that kind, or null when none matches; MainForm then prints
            // nothing.
            return Labels.FirstOrDefault(x => x.Kind == kind);
        }

        /// <summary>
        /// Reads the project file: attributes of an element set the properties of the same name.
        /// </summary>
        public void Load(string fileName)
        {
            // Load is for one call per Project: a second call throws when DataSet.Tables.Add meets
            // an existing table name, and the lists would only grow.
            var root = XDocument.Load(fileName).Root;
            SetProperties(ProjectSettings, root);
            foreach (var tableName in mS_tables)
            {
                var table = DataSet.Tables.Add(tableName);
                foreach (var column in new[] { "Id", "Name", "Identifier" })
                    table.Columns.Add(column, typeof(string));
                // A missing attribute casts to null, so that cell is left empty rather than
                // failing.
                foreach (var row in root.Elements(tableName).Elements("Row"))
                    table.Rows.Add((string)row.Attribute("Id"), (string)row.Attribute("Name"), (string)row.Attribute("Identifier"));
            }
            foreach (var variable in root.Elements("Variables").Elements("Variable"))
                UserRequestVariables.Add(new Variable { Name = (string)variable.Attribute("Name"), Value = decimal.Parse((string)variable.Attribute("Value") ?? "0", CultureInfo.InvariantCulture) });
            foreach (var counter in root.Elements("Counters").Elements("Counter"))
                UserCounters.Add(new Counter { Name = (string)counter.Attribute("Name"), Value = int.Parse((string)counter.Attribute("Value") ?? "0", CultureInfo.InvariantCulture) });

            // Every concrete LabelItem subclass must carry exactly one DrawingTypeAttribute, or
            // Single throws; two types with the same Name make ToDictionary throw. The keys are
            // the element names that Label children must use.
            var itemTypes = typeof(LabelItem).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(LabelItem)) && !t.IsAbstract)
                .ToDictionary(t => ((DrawingTypeAttribute)t.GetCustomAttributes(typeof(DrawingTypeAttribute), false).Single()).Name);
            foreach (var labelElement in root.Elements("Label"))
            {
                var label = new LabelTemplate { Kind = (string)labelElement.Attribute("Kind") };
                foreach (var itemElement in labelElement.Elements())
                {
                    Type itemType;
                    // An unknown element stops Load with FormatException, and labels added before
                    // it stay in Labels; found types need a public parameterless constructor for
                    // Activator.
                    if (!itemTypes.TryGetValue(itemElement.Name.LocalName, out itemType))
                        throw new FormatException("Unknown label item " + itemElement.Name.LocalName);
                    var item = (LabelItem)Activator.CreateInstance(itemType);
                    SetProperties(item, itemElement);
                    var dynamicItem = item as DynamicLabelItem;
                    if (dynamicItem != null)
                        dynamicItem.Project = this;
                    label.Items.Add(item);
                }
                Labels.Add(label);
            }
        }

        /// <summary>
        /// The current value a dynamic item's Source names.
        /// </summary>
        internal string GetSourceValue(string source)
        {
            // The fixed names are checked first, so a variable or counter named "Weight" or
            // "Operator" is never reached; a Weight of 1.25m gives "1.25".
            switch (source)
            {
                case "Weight":
                    return Weight.ToString(CultureInfo.InvariantCulture);
                case "Operator":
                    return SelectedOperator?["Name"].ToString() ?? string.Empty;
                case "PortionTara":
                    return SelectedPortionTara?["Name"].ToString() ?? string.Empty;
                case "BoxTara":
                    return SelectedBoxTara?["Name"].ToString() ?? string.Empty;
                case "ContainerTara":
                    return SelectedContainerTara?["Name"].ToString() ?? string.Empty;
            }
            // Variables are searched before counters, so a variable wins when both share a name; a
            // name found nowhere gives an empty string.
            var variable = UserRequestVariables.FirstOrDefault(x => x.Name == source);
            if (variable != null)
                return Convert.ToString(variable.Value, CultureInfo.InvariantCulture);
            var counter = UserCounters.FirstOrDefault(x => x.Name == source);
            return counter?.Value.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Attributes set the properties they name; a child element sets the properties of the
        /// object its name gives (a barcode's Text, say).
        /// </summary>
        private static void SetProperties(object target, XElement element)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes())
            {
                // GetProperty matches the public property name exactly, with case counting;
                // attributes with no writable property of that name are skipped. Values convert
                // through the property type's TypeConverter with invariant culture, e.g. "12" for
                // an int and "true" for a bool; a value that does not convert throws.
                var property = type.GetProperty(attribute.Name.LocalName);
                if (property == null || !property.CanWrite)
                    continue;
                var converter = TypeDescriptor.GetConverter(property.PropertyType);
                property.SetValue(target, converter.ConvertFromString(null, CultureInfo.InvariantCulture, attribute.Value), null);
            }
            foreach (var child in element.Elements())
            {
                // The child edits the object the property already holds rather than replacing it,
                // so a property that is missing or null makes the child be skipped.
                var property = type.GetProperty(child.Name.LocalName);
                var value = property?.GetValue(target, null);
                if (value != null)
                    SetProperties(value, child);
            }
        }
    }
}
