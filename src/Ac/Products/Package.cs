using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Ac.Products
{
    /// <summary>
    /// An installed product package and its components, read from the package settings file:
    /// &lt;Package Id DisplayName VersionMajor VersionMinor VersionBuild&gt; with &lt;Parameter Name Value/&gt;s
    /// and &lt;Component Id DisplayName ProgramDataFolder LibraryLocation&gt;s, which have their own parameters.
    /// Folders are relative to the settings file's folder.
    /// </summary>
    public class Package
    {
        public ProductDefinition Definition { get; private set; }
        public string DisplayName { get; private set; }
        public int VersionMinor { get; private set; }
        public int VersionBuild { get; private set; }
        public ProductParameters Parameters { get; private set; }
        public List<Component> Components { get; private set; }

        public static Package Load(string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            return new Package
            {
                Definition = new ProductDefinition((string)root.Attribute("Id"), (int?)root.Attribute("VersionMajor") ?? 0),
                DisplayName = (string)root.Attribute("DisplayName"),
                VersionMinor = (int?)root.Attribute("VersionMinor") ?? 0,
                VersionBuild = (int?)root.Attribute("VersionBuild") ?? 0,
                Parameters = new ProductParameters(root),
                Components = root.Elements("Component").Select(c => new Component(c, folder)).ToList()
            };
        }
    }

    /// <summary>
    /// A component of a package (one add-in) and where it is installed.
    /// </summary>
    public class Component
    {
        internal Component(XElement element, string folder)
        {
            Definition = new ProductDefinition((string)element.Attribute("Id"), 0);
            DisplayName = (string)element.Attribute("DisplayName");
            Parameters = new ProductParameters(element);
            Installed = new InstalledComponent(FullPath(folder, (string)element.Attribute("ProgramDataFolder")), FullPath(folder, (string)element.Attribute("LibraryLocation")));
        }

        public ProductDefinition Definition { get; }
        public string DisplayName { get; }
        public ProductParameters Parameters { get; }
        public InstalledComponent Installed { get; }

        private static string FullPath(string folder, string path)
        {
            return path == null ? null : Path.GetFullPath(Path.Combine(folder, path));
        }
    }

    public class InstalledComponent
    {
        public InstalledComponent(string programDataFolder, string libraryLocation)
        {
            ProgramDataFolder = programDataFolder;
            LibraryLocation = libraryLocation;
        }

        public string ProgramDataFolder { get; }
        public string LibraryLocation { get; }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, int versionMajor)
        {
            Id = id;
            VersionMajor = versionMajor;
        }

        public string Id { get; }
        public int VersionMajor { get; }
    }

    /// <summary>
    /// The named parameters of a package or component.
    /// </summary>
    public class ProductParameters
    {
        private readonly Dictionary<string, string> values;

        internal ProductParameters(XElement owner)
        {
            values = owner.Elements("Parameter").ToDictionary(p => (string)p.Attribute("Name"), p => (string)p.Attribute("Value"));
        }

        /// <summary>
        /// The parameter's value; null when it is not set.
        /// </summary>
        public string GetValue(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }
    }
}
