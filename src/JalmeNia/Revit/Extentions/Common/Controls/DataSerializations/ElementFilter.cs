using System.Collections.Generic;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.Extentions.Common.Controls.DataSerializations
{
    /// <summary>
    /// The fields a browser offers for grouping its rows, and the name under which the user's
    /// choice of them is kept in the application data.
    /// </summary>
    public class ElementFilter
    {
        public List<Field> Fields { get; set; } = new List<Field>();
        public List<Group> Groups { get; set; } = new List<Group>();
        public string SerializationName { get; set; }

        /// <summary>
        /// Null when nothing was saved yet; throws when the saved file cannot be read.
        /// </summary>
        public ElementFilterSelected DeserializeSelected()
        {
            return (ElementFilterSelected)ApplicationData.DeserializeXml(typeof(ElementFilterSelected), SerializationName);
        }

        public void SerializeSelected(ElementFilterSelected selected)
        {
            ApplicationData.SerializeXml(selected, SerializationName);
        }
    }

    /// <summary>
    /// The user's choice: names of the grouping fields, in grouping order.
    /// </summary>
    public class ElementFilterSelected
    {
        public List<string> Fields { get; set; } = new List<string>();
        public List<string> Groups { get; set; } = new List<string>();
    }

    public class Field
    {
        /// <summary>
        /// Column name of the field in the browser's table.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Localisation key of the field's caption.
        /// </summary>
        public string mlCode { get; set; }
    }

    public class Group
    {
    }
}
