using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Ac.Mui
{
    /// <summary>
    /// Texts of the user interface. Each assembly keeps its English texts in one embedded resource
    /// "Strings.txt": one "key=text" a line (the text is all after the first '='); other lines and '#' lines are skipped.
    /// </summary>
    public static class Localization
    {
        private const string ResourceName = "Strings.txt";
        private static readonly Dictionary<Assembly, Dictionary<string, string>> tables = new Dictionary<Assembly, Dictionary<string, string>>();

        /// <summary>
        /// Language code of the user interface.
        /// </summary>
        public static string Language { get; set; } = "en";

        /// <summary>
        /// Text of the key; the key itself when it has none.
        /// </summary>
        public static string GetString(string code)
        {
            return GetString(code, code);
        }

        public static string GetString(string code, string defaultText)
        {
            return GetString(typeof(Localization).Assembly, code, defaultText);
        }

        /// <summary>
        /// Text of the key with its placeholders {0}, {1} ... filled from args.
        /// </summary>
        public static string GetString(string code, string[] args)
        {
            return string.Format(GetString(code), args);
        }

        /// <summary>
        /// Text of the key from the strings of the given assembly; defaultValue when it has none.
        /// </summary>
        public static string GetString(Assembly assembly, string code, string defaultValue)
        {
            string text;
            return code != null && GetTable(assembly).TryGetValue(code, out text) ? text : defaultValue;
        }

        private static bool TryGetString(string code, out string text)
        {
            text = null;
            return !string.IsNullOrEmpty(code) && GetTable(typeof(Localization).Assembly).TryGetValue(code, out text);
        }

        /// <summary>
        /// Gives the container and every control and menu item inside it whose name is a key its text.
        /// </summary>
        public static void SetControlsText(Control container)
        {
            SetControlText(container);
            foreach (Control control in container.Controls)
            {
                SetControlsText(control);
            }
        }

        /// <summary>
        /// Gives the control (and the items of a menu or tool strip) its text when its name is a key.
        /// </summary>
        public static void SetControlText(Control control)
        {
            string text;
            if (TryGetString(control.Name, out text))
            {
                control.Text = text;
            }
            if (control is ToolStrip toolStrip)
            {
                SetItemsText(toolStrip.Items);
            }
        }

        private static void SetItemsText(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                string text;
                if (TryGetString(item.Name, out text))
                {
                    item.Text = text;
                }
                if (item is ToolStripDropDownItem dropDownItem)
                {
                    SetItemsText(dropDownItem.DropDownItems);
                }
            }
        }

        private static Dictionary<string, string> GetTable(Assembly assembly)
        {
            lock (tables)
            {
                Dictionary<string, string> table;
                if (tables.TryGetValue(assembly, out table))
                {
                    return table;
                }
                table = new Dictionary<string, string>();
                using (Stream stream = assembly.GetManifestResourceStream(ResourceName))
                {
                    if (stream != null)
                    {
                        StreamReader reader = new StreamReader(stream);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            int separator = line.IndexOf('=');
                            if (separator > 0 && !line.StartsWith("#"))
                            {
                                table[line.Substring(0, separator)] = line.Substring(separator + 1);
                            }
                        }
                    }
                }
                tables[assembly] = table;
                return table;
            }
        }
    }
}
