// Stand-in for Autodesk Revit's API: the plain XML model file that a Document is read from and written back to.
// Sample (ids are ElementIds; "to" lists joined connectors as owner:connector; values in Revit internal units):
// <model units="METRIC">
//   <units spec="autodesk.spec.aec:length" unit="autodesk.unit.unit:millimeters" />
//   <element class="Level" id="10" name="Level 1" elevation="0" />
//   <element class="PipingSystem" id="20" name="Supply">
//     <p name="Fluid Density" bip="-1140224" storage="Double" value="28.3" spec="autodesk.spec.aec:piping.density" />
//   </element>
//   <element class="PipeType" id="30" name="Steel"><rule group="Elbows" part="41" /></element>
//   <element class="Family" id="40" name="Elbow" category="-2008049" />
//   <element class="FamilySymbol" id="41" name="Standard" family="40" category="-2008049" />
//   <element class="Space" id="50" name="Office" number="101" zone="51" />
//   <element class="FamilyInstance" id="60" type="45" category="-2001140" level="10" point="0 0 1" facing="0 1 0" hand="1 0 0" space="50">
//     <p name="Flow" storage="Double" value="0" readonly="1" spec="autodesk.spec.aec:piping.flow" />
//     <c id="1" origin="0 0 1" z="0 0 -1" dir="In" domain="DomainPiping" type="End" radius="0.03" angle="0" system="20" to="70:1" />
//   </element>
//   <element class="FamilyInstance" id="61" type="41" category="-2008049" part="Elbow" point="1 0 0" />  (MEPModel = MechanicalFitting)
//   <element class="RevitLinkInstance" id="80" link="linked.xml" />
// </model>
// A family document (.rfa path or family="1"): <model family="1"><fp name="Power" storage="Double" spec="..." instance="0" /></model>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    internal static partial class ModelFile
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static Dictionary<string, Type> classes;

        static Type ClassOf(string name)
        {
            if (classes == null)
                classes = typeof(Element).Assembly.GetTypes().Where(t => typeof(Element).IsAssignableFrom(t) && !t.IsAbstract)
                    .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            return classes.TryGetValue(name, out var t) ? t : throw new InvalidDataException("Unknown element class: " + name);
        }

        static string D(double v) => v.ToString("R", Inv);
        static double D(string s) => double.Parse(s, Inv);
        static string P(XYZ p) => D(p.X) + " " + D(p.Y) + " " + D(p.Z);
        static XYZ P(string s) { var a = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(D).ToArray(); return new XYZ(a[0], a[1], a[2]); }
        static ElementId Id(string s) => s == null ? ElementId.InvalidElementId : new ElementId(long.Parse(s, Inv));
        static string A(XElement x, string n) => (string)x.Attribute(n);

        public static Document Read(Application application, string path)
        {
            var root = XDocument.Load(path).Root;
            bool family = A(root, "family") == "1" || path.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase);
            var doc = new Document(application, path, family);
            if (A(root, "units") != null) doc.DisplayUnitSystem = (DisplayUnit)Enum.Parse(typeof(DisplayUnit), A(root, "units"));
            if (A(root, "title") != null) doc.Title = A(root, "title");
            foreach (var u in root.Elements("units"))
                doc.GetUnits().SetFormatOptions(new ForgeTypeId(A(u, "spec")), new FormatOptions(new ForgeTypeId(A(u, "unit"))));
            foreach (var f in root.Elements("fp"))
                doc.FamilyManager?.parameters.Add(new FamilyParameter(new InternalDefinition(A(f, "name"), BuiltInParameter.INVALID, new ForgeTypeId(A(f, "spec"))),
                    (StorageType)Enum.Parse(typeof(StorageType), A(f, "storage")), A(f, "instance") == "1"));

            var read = new List<(Element e, XElement x)>();
            foreach (var x in root.Elements("element"))
            {
                var e = (Element)Activator.CreateInstance(ClassOf(A(x, "class")));
                e.Id = Id(A(x, "id"));
                if (A(x, "uid") != null) e.UniqueId = A(x, "uid");
                e.Name = A(x, "name") ?? "";
                if (A(x, "category") != null) e.Category = Category.Get(long.Parse(A(x, "category"), Inv));
                e.ChangeTypeId(Id(A(x, "type")));
                e.LevelId = Id(A(x, "level"));
                if (A(x, "point") != null) e.Location = new LocationPoint(P(A(x, "point")));
                switch (e)
                {
                    case FamilySymbol s: s.FamilyId = Id(A(x, "family")); break;
                    case FamilyInstance fi:
                        if (A(x, "facing") != null) fi.FacingOrientation = P(A(x, "facing"));
                        if (A(x, "hand") != null) fi.HandOrientation = P(A(x, "hand"));
                        fi.HostId = Id(A(x, "host")); fi.SpaceId = Id(A(x, "space")); fi.RoomId = Id(A(x, "room"));
                        if (A(x, "part") != null) fi.MEPModel = new MechanicalFitting { PartType = (PartType)Enum.Parse(typeof(PartType), A(x, "part")) };
                        break;
                    case Level l: l.Elevation = D(A(x, "elevation") ?? "0"); break;
                    case RevitLinkInstance li: li.LinkPath = A(x, "link") ?? ""; break;
                    case MEPCurveType t:
                        foreach (var r in x.Elements("rule"))
                            t.RoutingPreferenceManager.AddRule((RoutingPreferenceRuleGroupType)Enum.Parse(typeof(RoutingPreferenceRuleGroupType), A(r, "group")),
                                new RoutingPreferenceRule(Id(A(r, "part")), A(r, "description") ?? ""));
                        break;
                }
                if (e is SpatialElement se) se.Number = A(x, "number") ?? "";
                if (e is Space sp) sp.ZoneId = Id(A(x, "zone"));
                foreach (var p in x.Elements("p"))
                {
                    var st = (StorageType)Enum.Parse(typeof(StorageType), A(p, "storage"));
                    string v = A(p, "value");
                    object value = v == null ? null : st == StorageType.Double ? D(v) : st == StorageType.Integer ? int.Parse(v, Inv)
                        : st == StorageType.ElementId ? Id(v) : (object)v;
                    e.AddParameter(A(p, "name") ?? "", st, value, A(p, "readonly") == "1",
                        A(p, "spec") == null ? null : new ForgeTypeId(A(p, "spec")),
                        A(p, "bip") == null ? BuiltInParameter.INVALID : (BuiltInParameter)int.Parse(A(p, "bip"), Inv),
                        A(p, "unit") == null ? null : new ForgeTypeId(A(p, "unit")));
                }
                doc.Add(e);
                read.Add((e, x));
            }

            foreach (var (e, x) in read)
            {
                var cm = (e as FamilyInstance)?.MEPModel.ConnectorManager ?? e.GetType().GetProperty("ConnectorManager")?.GetValue(e) as ConnectorManager;
                if (cm == null) continue;
                foreach (var c in x.Elements("c"))
                {
                    var con = cm.AddConnector(P(A(c, "origin")), P(A(c, "z") ?? "0 0 1"),
                        (FlowDirectionType)Enum.Parse(typeof(FlowDirectionType), A(c, "dir") ?? "Bidirectional"),
                        (Domain)Enum.Parse(typeof(Domain), A(c, "domain") ?? "DomainPiping"), D(A(c, "radius") ?? "0"),
                        doc.GetElement(Id(A(c, "system"))) as MEPSystem, int.Parse(A(c, "id"), Inv));
                    con.ConnectorType = (ConnectorType)Enum.Parse(typeof(ConnectorType), A(c, "type") ?? "End");
                    con.Angle = D(A(c, "angle") ?? "0");
                }
            }
            foreach (var (e, x) in read)
                foreach (var c in x.Elements("c"))
                    foreach (var t in (A(c, "to") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var parts = t.Split(':');
                        var other = Connectors(doc.GetElement(Id(parts[0]))).FirstOrDefault(o => o.Id == int.Parse(parts[1], Inv));
                        Connectors(e).First(o => o.Id == int.Parse(A(c, "id"), Inv)).ConnectTo(other);
                    }
            return doc;
        }

        static IEnumerable<Connector> Connectors(Element e) => e?.OwnConnectors() ?? Enumerable.Empty<Connector>();

        public static void Write(Document doc, string path)
        {
            var root = new XElement("model", new XAttribute("units", doc.DisplayUnitSystem));
            if (doc.IsFamilyDocument) root.Add(new XAttribute("family", "1"));
            foreach (var u in doc.GetUnits().set)
                root.Add(new XElement("units", new XAttribute("spec", u.Key.TypeId), new XAttribute("unit", u.Value.TypeId)));
            foreach (var f in doc.FamilyManager?.parameters ?? new List<FamilyParameter>())
                root.Add(new XElement("fp", new XAttribute("name", f.Definition.Name), new XAttribute("storage", f.StorageType),
                    new XAttribute("spec", f.Definition.GetDataType().TypeId), new XAttribute("instance", f.IsInstance ? "1" : "0")));
            foreach (var e in doc.AllElements)
            {
                var x = new XElement("element", new XAttribute("class", e.GetType().Name), new XAttribute("id", e.Id));
                void Att(string n, object v) { if (v != null) x.Add(new XAttribute(n, v)); }
                void IdAtt(string n, ElementId v) { if (v != ElementId.InvalidElementId) x.Add(new XAttribute(n, v)); }
                Att("uid", e.uniqueId);
                if (e.Name != "") Att("name", e.Name);
                Att("category", e.Category?.Id);
                IdAtt("type", e.GetTypeId());
                IdAtt("level", e.LevelId);
                if (!(e is MEPCurve) && e.Location is LocationPoint lp) Att("point", P(lp.Point));
                switch (e)
                {
                    case FamilySymbol s: IdAtt("family", s.FamilyId); break;
                    case FamilyInstance fi:
                        Att("facing", P(fi.FacingOrientation)); Att("hand", P(fi.HandOrientation));
                        IdAtt("host", fi.HostId); IdAtt("space", fi.SpaceId); IdAtt("room", fi.RoomId);
                        if (fi.MEPModel is MechanicalFitting mf) Att("part", mf.PartType);
                        break;
                    case Level l: Att("elevation", D(l.Elevation)); break;
                    case RevitLinkInstance li: if (li.LinkPath != "") Att("link", li.LinkPath); break;
                    case MEPCurveType t:
                        foreach (var g in t.RoutingPreferenceManager.rules)
                            foreach (var r in g.Value)
                                x.Add(new XElement("rule", new XAttribute("group", g.Key), new XAttribute("part", r.MEPPartId), new XAttribute("description", r.Description ?? "")));
                        break;
                }
                if (e is SpatialElement se && se.Number != "") Att("number", se.Number);
                if (e is Space sp) IdAtt("zone", sp.ZoneId);
                foreach (var p in e.parameters)
                {
                    var px = new XElement("p", new XAttribute("name", p.Definition.Name));
                    var bip = (p.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;
                    if (bip != BuiltInParameter.INVALID) px.Add(new XAttribute("bip", (int)bip));
                    px.Add(new XAttribute("storage", p.StorageType));
                    if (p.value != null) px.Add(new XAttribute("value", p.value is double d ? D(d) : Convert.ToString(p.value, Inv)));
                    if (p.IsReadOnly) px.Add(new XAttribute("readonly", "1"));
                    if (!p.Definition.GetDataType().Empty()) px.Add(new XAttribute("spec", p.Definition.GetDataType().TypeId));
                    if (p.unit != null) px.Add(new XAttribute("unit", p.unit.TypeId));
                    x.Add(px);
                }
                foreach (var c in e.OwnConnectors())
                {
                    var cx = new XElement("c", new XAttribute("id", c.Id), new XAttribute("origin", P(c.Origin)), new XAttribute("z", P(c.BasisZ)),
                        new XAttribute("dir", c.Direction), new XAttribute("domain", c.Domain), new XAttribute("type", c.ConnectorType),
                        new XAttribute("radius", D(c.Radius)), new XAttribute("angle", D(c.Angle)));
                    if (c.MEPSystem != null) cx.Add(new XAttribute("system", c.MEPSystem.Id));
                    var to = string.Join(" ", c.joined.Where(o => o.Owner != null).Select(o => o.Owner.Id + ":" + o.Id));
                    if (to != "") cx.Add(new XAttribute("to", to));
                    x.Add(cx);
                }
                root.Add(x);
            }
            new XDocument(root).Save(path);
        }
    }
}
