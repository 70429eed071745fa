// Stand-in for Autodesk Revit's API (RevitAPI.dll): Autodesk.Revit.DB elements, ids, parameters, collectors.
// It holds only what the add-in and the maker's libraries call, and does no engineering of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory id) { Value = (long)id; }

        public long Value { get; }
        public static ElementId InvalidElementId => new ElementId(-1L);

        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other?.Value ?? long.MinValue);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public partial class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }

        public string TypeId { get; set; }
        public bool Empty() => TypeId.Length == 0;

        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static partial class SpecTypeId
    {
        static ForgeTypeId S(string n) => new ForgeTypeId("autodesk.spec.aec:" + n);
        public static ForgeTypeId Length => S("length");
        public static ForgeTypeId Number => new ForgeTypeId("autodesk.spec.aec:number");
        public static ForgeTypeId PipeSize => S("pipeSize");
        public static ForgeTypeId PipingPressure => S("piping.pressure");
        public static ForgeTypeId HvacPressure => S("hvac.pressure");
        public static ForgeTypeId Flow => S("piping.flow");
        public static ForgeTypeId HvacPower => S("hvac.power");
        public static ForgeTypeId HeatingLoad => S("hvac.heatingLoad");
        public static ForgeTypeId HvacTemperature => S("hvac.temperature");
        public static ForgeTypeId PipingTemperature => S("piping.temperature");
        public static ForgeTypeId PipingVelocity => S("piping.velocity");
        public static ForgeTypeId PipingDensity => S("piping.density");

        public static partial class String
        {
            public static ForgeTypeId Text => new ForgeTypeId("autodesk.spec:spec.string");
        }

        public static partial class Boolean
        {
            public static ForgeTypeId YesNo => new ForgeTypeId("autodesk.spec:spec.bool");
        }

        public static partial class Int
        {
            public static ForgeTypeId Integer => new ForgeTypeId("autodesk.spec:spec.int64");
        }
    }

    public static partial class UnitTypeId
    {
        static ForgeTypeId U(string n) => new ForgeTypeId("autodesk.unit.unit:" + n);
        public static ForgeTypeId General => U("general");
        public static ForgeTypeId Feet => U("feet");
        public static ForgeTypeId Meters => U("meters");
        public static ForgeTypeId Millimeters => U("millimeters");
        public static ForgeTypeId Pascals => U("pascals");
        public static ForgeTypeId Kilopascals => U("kilopascals");
        public static ForgeTypeId Celsius => U("celsius");
        public static ForgeTypeId Kelvin => U("kelvin");
        public static ForgeTypeId Fahrenheit => U("fahrenheit");
        public static ForgeTypeId Watts => U("watts");
        public static ForgeTypeId LitersPerSecond => U("litersPerSecond");
        public static ForgeTypeId CubicMetersPerHour => U("cubicMetersPerHour");
        public static ForgeTypeId CubicFeetPerSecond => U("cubicFeetPerSecond");
        public static ForgeTypeId KilogramsPerCubicMeter => U("kilogramsPerCubicMeter");
        public static ForgeTypeId MetersPerSecond => U("metersPerSecond");
        public static ForgeTypeId FeetPerSecond => U("feetPerSecond");
    }

    /// <summary>Revit's conversion between internal units (ft, ft³/s, kg/(ft·s²), K, kg·ft²/s³, kg/ft³, ft/s) and display units.</summary>
    public static partial class UnitUtils
    {
        const double Ft = 0.3048;
        // unit -> (factor, offset): display = internal * factor + offset
        static readonly Dictionary<string, (double k, double o)> table = new Dictionary<string, (double, double)>
        {
            [UnitTypeId.General.TypeId] = (1, 0), [UnitTypeId.Feet.TypeId] = (1, 0),
            [UnitTypeId.Meters.TypeId] = (Ft, 0), [UnitTypeId.Millimeters.TypeId] = (Ft * 1000, 0),
            [UnitTypeId.Pascals.TypeId] = (1 / Ft, 0), [UnitTypeId.Kilopascals.TypeId] = (1 / Ft / 1000, 0),
            [UnitTypeId.Kelvin.TypeId] = (1, 0), [UnitTypeId.Celsius.TypeId] = (1, -273.15),
            [UnitTypeId.Fahrenheit.TypeId] = (1.8, -459.67),
            [UnitTypeId.Watts.TypeId] = (Ft * Ft, 0),
            [UnitTypeId.CubicFeetPerSecond.TypeId] = (1, 0), [UnitTypeId.LitersPerSecond.TypeId] = (Ft * Ft * Ft * 1000, 0),
            [UnitTypeId.CubicMetersPerHour.TypeId] = (Ft * Ft * Ft * 3600, 0),
            [UnitTypeId.KilogramsPerCubicMeter.TypeId] = (1 / (Ft * Ft * Ft), 0),
            [UnitTypeId.MetersPerSecond.TypeId] = (Ft, 0), [UnitTypeId.FeetPerSecond.TypeId] = (1, 0),
        };

        static (double k, double o) Get(ForgeTypeId unit) =>
            table.TryGetValue(unit?.TypeId ?? "", out var f) ? f : throw new ArgumentException("Unknown unit: " + unit);

        public static bool IsUnit(ForgeTypeId unit) => unit != null && table.ContainsKey(unit.TypeId);
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) { var f = Get(unit); return value * f.k + f.o; }
        /// <summary>
        /// Only the units in this table convert. Any other unit, inches for instance, throws an
        /// ArgumentException here, while Revit converts every unit it defines.
        /// </summary>
        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) { var f = Get(unit); return (value - f.o) / f.k; }
    }

    public partial class FormatOptions
    {
        public FormatOptions(ForgeTypeId unitTypeId) { unit = unitTypeId; }
        ForgeTypeId unit;
        public ForgeTypeId GetUnitTypeId() => unit;
    }

    /// <summary>A document's display units per spec; specs not set use the defaults of the unit system.</summary>
    public partial class Units
    {
        internal Units(DisplayUnit unitSystem) { system = unitSystem; }
        readonly DisplayUnit system;
        internal readonly Dictionary<ForgeTypeId, ForgeTypeId> set = new Dictionary<ForgeTypeId, ForgeTypeId>();

        /// <summary>
        /// A spec not listed in DefaultUnit gets a null unit here. Revit gives each measurable spec
        /// a unit and throws for a spec that is not measurable.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            new FormatOptions(set.TryGetValue(specTypeId, out var u) ? u : DefaultUnit(specTypeId, system));
        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) => set[specTypeId] = options.GetUnitTypeId();

        internal static ForgeTypeId DefaultUnit(ForgeTypeId spec, DisplayUnit system)
        {
            bool m = system == DisplayUnit.METRIC;
            if (spec == SpecTypeId.Length || spec == SpecTypeId.PipeSize) return m ? UnitTypeId.Millimeters : UnitTypeId.Feet;
            if (spec == SpecTypeId.PipingPressure || spec == SpecTypeId.HvacPressure) return UnitTypeId.Pascals;
            if (spec == SpecTypeId.Flow) return m ? UnitTypeId.LitersPerSecond : UnitTypeId.CubicFeetPerSecond;
            if (spec == SpecTypeId.HvacPower || spec == SpecTypeId.HeatingLoad) return UnitTypeId.Watts;
            if (spec == SpecTypeId.PipingTemperature || spec == SpecTypeId.HvacTemperature) return m ? UnitTypeId.Celsius : UnitTypeId.Fahrenheit;
            if (spec == SpecTypeId.PipingVelocity) return m ? UnitTypeId.MetersPerSecond : UnitTypeId.FeetPerSecond;
            if (spec == SpecTypeId.PipingDensity) return UnitTypeId.KilogramsPerCubicMeter;
            if (spec == SpecTypeId.Number) return UnitTypeId.General;
            return null;
        }
    }

    public enum DisplayUnit { IMPERIAL = 1, METRIC = 2 }
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public enum BuiltInCategory
    {
        OST_Rooms = -2000160,
        OST_GenericModel = -2000151,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_MEPSpaces = -2003600,
        OST_PipeCurves = -2008044,
        OST_PipeFitting = -2008049,
        OST_PipeAccessory = -2008055,
    }

    /// <summary>Only the members the code names. -1114253, -1114254 and -1114308 (read by cast) must stay free;
    /// the named values are the stand-in's own.</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        RBS_PIPE_DIAMETER_PARAM = -1140221,
        RBS_PIPE_VELOCITY_PARAM = -1140223,
        RBS_PIPE_FLUID_DENSITY_PARAM = -1140224,
        RBS_PIPE_FLOW_DIRECTION_PARAM = -1140225,
        RBS_SYSTEM_CLASSIFICATION_PARAM = -1140226,
        RBS_SYSTEM_FLOW_CONFIGURATION_PARAM = -1140227,
        RBS_DUCT_SYSTEM_TYPE_PARAM = -1140228,
    }

    public partial class Category : APIObject
    {
        static readonly Dictionary<long, Category> all = new Dictionary<long, Category>();
        static readonly Dictionary<BuiltInCategory, string> names = new Dictionary<BuiltInCategory, string>
        {
            [BuiltInCategory.OST_Rooms] = "Rooms", [BuiltInCategory.OST_GenericModel] = "Generic Models",
            [BuiltInCategory.OST_MechanicalEquipment] = "Mechanical Equipment", [BuiltInCategory.OST_PlumbingFixtures] = "Plumbing Fixtures",
            [BuiltInCategory.OST_MEPSpaces] = "Spaces", [BuiltInCategory.OST_PipeCurves] = "Pipes",
            [BuiltInCategory.OST_PipeFitting] = "Pipe Fittings", [BuiltInCategory.OST_PipeAccessory] = "Pipe Accessories",
        };

        Category(long id, string name) { Id = new ElementId(id); Name = name; }

        public ElementId Id { get; }
        public string Name { get; }

        /// <summary>
        /// Any id yields a category here, named "Category " followed by the id when it is not
        /// listed. Revit returns null for an id that is not a category of the document.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => Get((long)categoryId);
        public static Category GetCategory(Document document, ElementId categoryId) => Get(categoryId.Value);

        internal static Category Get(long id)
        {
            lock (all)
            {
                if (!all.TryGetValue(id, out var c))
                    all[id] = c = new Category(id, names.TryGetValue((BuiltInCategory)id, out var n) ? n : "Category " + id);
                return c;
            }
        }
    }

    public abstract partial class Definition : APIObject
    {
        public abstract string Name { get; }
        public abstract ForgeTypeId GetDataType();
    }

    public partial class InternalDefinition : Definition
    {
        readonly string name;
        readonly ForgeTypeId dataType;
        public InternalDefinition(string name, BuiltInParameter builtInParameter = BuiltInParameter.INVALID, ForgeTypeId dataType = null)
        {
            this.name = name; BuiltInParameter = builtInParameter; this.dataType = dataType ?? new ForgeTypeId();
        }
        public override string Name => name;
        public BuiltInParameter BuiltInParameter { get; }
        public override ForgeTypeId GetDataType() => dataType;
    }

    public partial class Parameter : APIObject
    {
        internal object value;
        internal ForgeTypeId unit;

        /// <summary>Stand-in: a parameter to add to an element (Element.AddParameter).</summary>
        public Parameter(Definition definition, StorageType storageType, object value = null, bool isReadOnly = false, ForgeTypeId unitTypeId = null)
        {
            Definition = definition; StorageType = storageType; IsReadOnly = isReadOnly; unit = unitTypeId;
            this.value = value is int i && storageType == StorageType.Double ? (double)i : value;
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; set; }
        public Element Element { get; internal set; }
        public bool HasValue => value != null;

        public double AsDouble() => StorageType == StorageType.Double && value is double d ? d : 0;
        public int AsInteger() => StorageType == StorageType.Integer && value is int i ? i : 0;
        public string AsString() => StorageType == StorageType.String ? value as string : null;
        public ElementId AsElementId() => StorageType == StorageType.ElementId && value is ElementId id ? id : ElementId.InvalidElementId;

        /// <summary>The value as shown: doubles in the parameter's display unit, Yes/No, or an element's name.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    var u = GetUnitTypeId();
                    double v = u != null && UnitUtils.IsUnit(u) ? UnitUtils.ConvertFromInternalUnits(AsDouble(), u) : AsDouble();
                    // Rounds to three decimals in the invariant culture with no unit symbol,
                    // whatever the format options. Revit formats by the document's accuracy and
                    // symbol settings.
                    return Math.Round(v, 3).ToString("0.###", CultureInfo.InvariantCulture);
                case StorageType.Integer:
                    return Definition.GetDataType() == SpecTypeId.Boolean.YesNo ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.String: return AsString();
                case StorageType.ElementId:
                    var e = Element?.Document?.GetElement(AsElementId());
                    return e != null ? e.Name : AsElementId().ToString();
            }
            return null;
        }

        /// <summary>The display unit: the one given to this parameter, else the document's unit for its data type.</summary>
        public ForgeTypeId GetUnitTypeId() =>
            unit ?? Element?.Document?.GetUnits().GetFormatOptions(Definition.GetDataType()).GetUnitTypeId();

        // As in Revit: only a parameter of the matching storage type that is not read-only changes; no coercion.
        public bool Set(double value) => SetValue(StorageType.Double, value);
        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(string value) => SetValue(StorageType.String, value);
        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        /// <summary>
        /// No open transaction is required here. Revit throws a
        /// ModificationOutsideTransactionException when a parameter is set outside one.
        /// </summary>
        bool SetValue(StorageType type, object v)
        {
            if (type != StorageType || IsReadOnly) return false;
            var old = value;
            Element?.Document?.Log(() => value = old);
            value = v;
            return true;
        }
    }

    public partial class ParameterSet : APIObject, IEnumerable
    {
        readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> p) { items = p.ToList(); }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class ElementSet : APIObject, IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        public int Size => items.Count;
        public bool Contains(Element e) => items.Any(x => Same(x, e));
        public bool Insert(Element e) { if (Contains(e)) return false; items.Add(e); return true; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        static bool Same(Element a, Element b) => ReferenceEquals(a, b) || (a != null && b != null && a.Document == b.Document && a.Id == b.Id && a.Id != ElementId.InvalidElementId);
    }

    public partial class Element
    {
        ElementId id, typeId = ElementId.InvalidElementId, levelId = ElementId.InvalidElementId;
        internal string uniqueId;
        Location location;
        internal readonly List<Parameter> parameters = new List<Parameter>();

        public ElementId Id { get => id ?? ElementId.InvalidElementId; set => id = value; }
        /// <summary>
        /// Unless set, derived from the Id as eight hex digits, so Id 1000 gives stub-000003e8.
        /// Revit's unique ids are GUID-based strings.
        /// </summary>
        public string UniqueId { get => uniqueId ?? "stub-" + Id.Value.ToString("x8", CultureInfo.InvariantCulture); set => uniqueId = value; }
        public virtual string Name { get; set; } = "";
        public Category Category { get; set; }
        public Document Document { get; internal set; }

        public ElementId LevelId { get => levelId; set { var old = levelId; Log(() => levelId = old); levelId = value ?? ElementId.InvalidElementId; } }

        /// <summary>
        /// Settable here so the stub can place elements. In Revit, Element.Location has only a
        /// getter, and elements move through their Location object or ElementTransformUtils.
        /// </summary>
        public virtual Location Location
        {
            get => location;
            set { var old = location; Log(() => location = old); location = value; if (value != null) value.owner = this; }
        }

        public ElementId GetTypeId() => typeId;
        public ElementId ChangeTypeId(ElementId typeId)
        {
            var old = this.typeId; Log(() => this.typeId = old);
            this.typeId = typeId ?? ElementId.InvalidElementId;
            return this.typeId;
        }

        public ParameterSet Parameters => new ParameterSet(parameters);
        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetParameters(string name) => parameters.Where(p => p.Definition.Name == name).ToList();
        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.INVALID ? null : parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId);

        /// <summary>Stand-in: adds a parameter (by name, and by BuiltInParameter when given) to this element.</summary>
        public Parameter AddParameter(string name, StorageType storageType, object value = null, bool isReadOnly = false,
            ForgeTypeId dataType = null, BuiltInParameter builtInParameter = BuiltInParameter.INVALID, ForgeTypeId unitTypeId = null)
        {
            return AddParameter(new Parameter(new InternalDefinition(name, builtInParameter, dataType), storageType, value, isReadOnly, unitTypeId));
        }

        public Parameter AddParameter(Parameter p)
        {
            p.Element = this; parameters.Add(p);
            Log(() => parameters.Remove(p));
            return p;
        }

        internal void Log(Action undo) => Document?.Log(undo);
        internal virtual IEnumerable<Connector> OwnConnectors() => Enumerable.Empty<Connector>();

        /// <summary>Moves/rotates the element (location, orientation, connectors), undoably.</summary>
        internal virtual void ApplyTransform(Transform t)
        {
            if (location is LocationPoint lp) lp.Point = t.OfPoint(lp.Point);
            else if (location is LocationCurve lc) lc.Curve = lc.Curve.CreateTransformed(t);
            foreach (var c in OwnConnectors()) c.ApplyTransform(t);
        }

        public override string ToString() => GetType().Name + " " + Id + (Name != "" ? " " + Name : "");
    }

    public partial class ElementType : Element
    {
        public string FamilyName => (this as FamilySymbol)?.Family?.Name ?? "";
    }

    public partial class Family : Element
    {
        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document?.AllElements.OfType<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id) ?? Enumerable.Empty<ElementId>());
    }

    public partial class FamilySymbol : ElementType
    {
        public ElementId FamilyId { get; set; } = ElementId.InvalidElementId;
        public Family Family => Document?.GetElement(FamilyId) as Family;
        /// <summary>
        /// Starts true, so Activate changes nothing here. In Revit a symbol with no placed
        /// instances may be inactive and must be activated before it is placed.
        /// </summary>
        public bool IsActive { get; private set; } = true;
        public void Activate() => IsActive = true;
    }

    public partial class Instance : Element
    {
    }

    public partial class FamilyInstance : Instance
    {
        XYZ facing = XYZ.BasisY, hand = XYZ.BasisX;
        MEPModel mepModel;

        public FamilyInstance() { }
        public FamilyInstance(FamilySymbol symbol, XYZ point, Level level = null)
        {
            if (symbol != null) { ChangeTypeId(symbol.Id); Category = symbol.Category; }
            if (point != null) Location = new LocationPoint(point);
            if (level != null) LevelId = level.Id;
        }

        public FamilySymbol Symbol => Document?.GetElement(GetTypeId()) as FamilySymbol;
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;
        public XYZ FacingOrientation { get => facing; set { var o = facing; Log(() => facing = o); facing = value; } }
        public XYZ HandOrientation { get => hand; set { var o = hand; Log(() => hand = o); hand = value; } }
        public ElementId SpaceId { get; set; } = ElementId.InvalidElementId;
        public ElementId RoomId { get; set; } = ElementId.InvalidElementId;
        public Mechanical.Space Space => Document?.GetElement(SpaceId) as Mechanical.Space;
        public Architecture.Room Room => Document?.GetElement(RoomId) as Architecture.Room;

        /// <summary>Never null: a plain MEPModel, or a MechanicalFitting for fittings.</summary>
        public MEPModel MEPModel
        {
            get => mepModel ?? (MEPModel = new MEPModel());
            set { mepModel = value; mepModel.ConnectorManager.Owner = this; }
        }

        internal override IEnumerable<Connector> OwnConnectors() => MEPModel.ConnectorManager.connectors;

        internal override void ApplyTransform(Transform t)
        {
            base.ApplyTransform(t);
            FacingOrientation = t.OfVector(facing);
            HandOrientation = t.OfVector(hand);
        }
    }

    public partial class Level : Element
    {
        public double Elevation { get; set; }
    }

    public partial class View : Element { }

    public partial class SpatialElement : Element
    {
        public string Number { get; set; } = "";
    }

    public partial class RevitLinkInstance : Instance
    {
        /// <summary>Stand-in: path of the linked model file (relative to the host document's folder or absolute).</summary>
        public string LinkPath { get; set; } = "";
        Document link;

        public Document GetLinkDocument()
        {
            if (link != null || Document == null || LinkPath == "") return link;
            string dir = System.IO.Path.GetDirectoryName(Document.PathName.Replace('\\', '/')) ?? "";
            string p = LinkPath.Replace('\\', '/');
            if (!System.IO.Path.IsPathRooted(p) && dir != "") p = System.IO.Path.Combine(dir, p);
            if (!System.IO.File.Exists(p)) return null;
            // One document per linked file, whatever the number of its instances, as in Revit.
            link = Document.Application?.Documents.Cast<Document>().FirstOrDefault(d => d.IsLinked && d.PathName == p)
                ?? ModelFile.Read(Document.Application, p);
            link.IsLinked = true;
            return link;
        }
    }

    public partial class Location : APIObject
    {
        internal Element owner;
    }

    public partial class LocationPoint : Location
    {
        XYZ point;
        public LocationPoint(XYZ point) { this.point = point; }
        public XYZ Point { get => point; set { var o = point; owner?.Log(() => point = o); point = value; } }
    }

    public partial class LocationCurve : Location
    {
        Curve curve;
        public LocationCurve(Curve curve) { this.curve = curve; }
        public Curve Curve { get => curve; set { var o = curve; owner?.Log(() => curve = o); curve = value; } }
    }

    public partial class Reference : APIObject
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }

    public static partial class ElementTransformUtils
    {
        /// <summary>
        /// An id with no element is ignored here. Revit throws an ArgumentException for an element
        /// that is not in the document.
        /// </summary>
        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle) =>
            document.GetElement(elementToRotate)?.ApplyTransform(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) =>
            document.GetElement(elementToMove)?.ApplyTransform(Transform.CreateTranslation(translation));
    }

    public partial class FamilyParameter : APIObject
    {
        public FamilyParameter(Definition definition, StorageType storageType, bool isInstance)
        {
            Definition = definition; StorageType = storageType; IsInstance = isInstance;
        }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsInstance { get; }
    }

    public partial class FamilyParameterSet : APIObject, IEnumerable
    {
        readonly List<FamilyParameter> items;
        internal FamilyParameterSet(List<FamilyParameter> items) { this.items = items; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class FamilyManager : APIObject
    {
        internal readonly List<FamilyParameter> parameters = new List<FamilyParameter>();
        public FamilyParameterSet Parameters => new FamilyParameterSet(parameters);
    }

    /// <summary>Filters the document's elements in place; every filter returns this.</summary>
    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        List<Element> items;
        public FilteredElementCollector(Document document) { items = document.AllElements.ToList(); }

        FilteredElementCollector Where(Func<Element, bool> f) { items = items.Where(f).ToList(); return this; }
        /// <summary>
        /// Matches any type and its subclasses here. Revit's class filter rejects some API types,
        /// such as Room, which need a dedicated filter.
        /// </summary>
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category != null && e.Category.Id.Value == (long)category);
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category != null && e.Category.Id == categoryId);
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

        public ElementId FirstElementId() => items.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        /// <summary>
        /// Enumerates even when no filter was applied. Revit throws an InvalidOperationException
        /// when a collector without filters is iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
