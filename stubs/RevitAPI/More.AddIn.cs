// Stand-in for Autodesk Revit's API: shared parameter files and parameter bindings, as the heating add-in's
// SharedParametersCreator uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>The shared parameter file named by SharedParametersFilename; null when there is none.</summary>
        public DefinitionFile OpenSharedParameterFile() => File.Exists(SharedParametersFilename) ? DefinitionFile.Read(SharedParametersFilename) : null;
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>Read from Revit's tab-separated text: "GROUP id name" and "PARAM guid name datatype datacategory group ..." lines.</summary>
    public partial class DefinitionFile : APIObject
    {
        public string Filename { get; private set; }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();

        internal static DefinitionFile Read(string path)
        {
            var file = new DefinitionFile { Filename = path };
            var groups = new Dictionary<string, DefinitionGroup>();
            foreach (var cells in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                if (cells[0] == "GROUP" && cells.Length > 2) file.Groups.items.Add(groups[cells[1]] = new DefinitionGroup(cells[2]));
                else if (cells[0] == "PARAM" && cells.Length > 5 && groups.TryGetValue(cells[5], out var g))
                    g.Definitions.items.Add(new ExternalDefinition(new Guid(cells[1]), cells[2], new ForgeTypeId(cells[3])));
            }
            return file;
        }
    }

    public partial class DefinitionGroups : APIObject, IEnumerable<DefinitionGroup>
    {
        internal readonly List<DefinitionGroup> items = new List<DefinitionGroup>();
        public DefinitionGroup get_Item(string name) => items.FirstOrDefault(g => g.Name == name);
        public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public partial class DefinitionGroup : APIObject
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public partial class Definitions : APIObject, IEnumerable<Definition>
    {
        internal readonly List<Definition> items = new List<Definition>();
        public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public partial class ExternalDefinition : Definition
    {
        readonly string name;
        readonly ForgeTypeId dataType;
        internal ExternalDefinition(Guid guid, string name, ForgeTypeId dataType) { GUID = guid; this.name = name; this.dataType = dataType; }
        public Guid GUID { get; }
        public override string Name => name;
        public override ForgeTypeId GetDataType() => dataType;
    }

    public partial class CategorySet : APIObject, IEnumerable
    {
        readonly List<Category> items = new List<Category>();
        public bool Contains(Category category) => items.Any(c => c.Id == category?.Id);
        public bool Insert(Category category) { if (category == null || Contains(category)) return false; items.Add(category); return true; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract partial class Binding : APIObject { }

    public abstract partial class ElementBinding : Binding
    {
        public CategorySet Categories { get; set; } = new CategorySet();
    }

    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) { Categories = categories; }
    }

    /// <summary>The document's parameter bindings; binding a definition gives every instance of its categories the parameter.</summary>
    public partial class BindingMap : APIObject
    {
        readonly Document document;
        readonly Dictionary<string, Binding> map = new Dictionary<string, Binding>();
        internal BindingMap(Document document) { this.document = document; }

        public int Size => map.Count;
        public bool Contains(Definition key) => key != null && map.ContainsKey(key.Name);

        /// <summary>False when the definition is bound already, as in Revit.</summary>
        public bool Insert(Definition key, Binding item)
        {
            if (!document.IsModifiable) throw new InvalidOperationException("The document is not modifiable: no transaction is open.");
            // Only an InstanceBinding is bound here, and any other binding gives false; Revit also
            // binds a TypeBinding, which gives the parameter to element types.
            if (key == null || Contains(key) || !(item is InstanceBinding binding)) return false;
            map[key.Name] = item;
            document.Log(() => map.Remove(key.Name));
            ForgeTypeId spec = key.GetDataType();
            // Only text, yes/no and integer specs get their own storage here, and every other spec
            // is stored as a double. Revit stores some specs, such as materials, as element ids.
            StorageType storage = spec == SpecTypeId.String.Text ? StorageType.String
                : spec == SpecTypeId.Boolean.YesNo || spec == SpecTypeId.Int.Integer ? StorageType.Integer : StorageType.Double;
            foreach (var e in document.AllElements.Where(e => !(e is ElementType) && e.Category != null && binding.Categories.Contains(e.Category) && e.LookupParameter(key.Name) == null).ToList())
                e.AddParameter(key.Name, storage, null, false, spec);
            return true;
        }
    }

    public partial class Document
    {
        BindingMap parameterBindings;
        public BindingMap ParameterBindings => parameterBindings ?? (parameterBindings = new BindingMap(this));
    }
}
