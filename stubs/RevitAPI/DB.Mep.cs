// Stand-in for Autodesk Revit's API (RevitAPI.dll): MEP connectors, curves, systems, fittings, routing
// preferences; Autodesk.Revit.DB.Plumbing / .Mechanical / .Architecture and placeholders for .Electrical,
// .Analysis, .ExtensibleStorage (only imported by the code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FlowDirectionType { Bidirectional = 0, In = 1, Out = 2 }
    public enum Domain { DomainUndefined = 0, DomainHvac = 1, DomainElectrical = 2, DomainPiping = 3, DomainCableTrayConduit = 4 }
    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 19, Reference = 20, Logical = 128 }

    public enum PartType
    {
        Undefined = 0, Normal = 1, DuctMounted = 2, JunctionBox = 3, AttachesTo = 4, BreaksInto = 5, Elbow = 6, Tee = 7,
        Transition = 8, Cross = 9, Cap = 10, TapPerpendicular = 11, TapAdjustable = 12, Offset = 13, Union = 14,
    }

    public enum RoutingPreferenceRuleGroupType { Undefined = -1, Segments = 0, Elbows, Junctions, Crosses, Transitions, Unions, MechanicalJoints, Caps }

    public partial class Connector : APIObject
    {
        internal readonly List<Connector> joined = new List<Connector>();
        XYZ origin = XYZ.Zero, basisZ = XYZ.BasisZ;
        MEPSystem system;

        /// <summary>Stand-in: a connector of <paramref name="manager"/> (normally made by ConnectorManager.AddConnector).</summary>
        public Connector(ConnectorManager manager, int id) { ConnectorManager = manager; Id = id; }

        public int Id { get; }
        public ConnectorManager ConnectorManager { get; }
        public Element Owner => ConnectorManager.Owner;
        public XYZ Origin { get => origin; set { var o = origin; Owner?.Log(() => origin = o); origin = value; } }
        /// <summary>Stand-in: the outward axis (CoordinateSystem.BasisZ).</summary>
        public XYZ BasisZ { get => basisZ; set { var o = basisZ; Owner?.Log(() => basisZ = o); basisZ = value.Normalize(); } }
        public Transform CoordinateSystem => Transform.FromZ(origin, basisZ);
        public FlowDirectionType Direction { get; set; }
        public Domain Domain { get; set; } = Domain.DomainPiping;
        public ConnectorType ConnectorType { get; set; } = ConnectorType.End;
        public double Radius { get; set; }
        public double Angle { get; set; }
        public MEPSystem MEPSystem { get => system; set { var o = system; Owner?.Log(() => system = o); system = value; } }

        public bool IsConnected => joined.Count > 0;
        /// <summary>The connectors of other elements joined to this one.</summary>
        public ConnectorSet AllRefs => new ConnectorSet(joined);
        public bool IsConnectedTo(Connector other) => joined.Contains(other);

        public void ConnectTo(Connector other)
        {
            if (other == null || other == this || joined.Contains(other)) return;
            joined.Add(other); other.joined.Add(this);
            Owner?.Log(() => { joined.Remove(other); other.joined.Remove(this); });
        }

        public void DisconnectFrom(Connector other)
        {
            if (other == null || !joined.Contains(other)) return;
            joined.Remove(other); other.joined.Remove(this);
            Owner?.Log(() => { joined.Add(other); other.joined.Add(this); });
        }

        internal void ApplyTransform(Transform t) { Origin = t.OfPoint(origin); BasisZ = t.OfVector(basisZ); }

        internal static FlowDirectionType Opposite(FlowDirectionType d) =>
            d == FlowDirectionType.In ? FlowDirectionType.Out : d == FlowDirectionType.Out ? FlowDirectionType.In : d;

        public override string ToString() => "Connector " + Id + " of " + Owner;
    }

    public partial class ConnectorSet : APIObject, IEnumerable
    {
        readonly List<Connector> items;
        internal ConnectorSet(IEnumerable<Connector> c) { items = c.ToList(); }
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class ConnectorManager : APIObject
    {
        internal readonly List<Connector> connectors = new List<Connector>();
        public Element Owner { get; internal set; }
        public ConnectorSet Connectors => new ConnectorSet(connectors);
        public Connector Lookup(int index) => connectors.FirstOrDefault(c => c.Id == index);

        /// <summary>Stand-in: adds a connector (Id = <paramref name="id"/>, or the next free one).</summary>
        public Connector AddConnector(XYZ origin, XYZ basisZ, FlowDirectionType direction, Domain domain, double radius,
            MEPSystem system = null, int id = -1)
        {
            var c = new Connector(this, id >= 0 ? id : connectors.Count == 0 ? 0 : connectors.Max(x => x.Id) + 1)
            { Origin = origin, BasisZ = basisZ, Direction = direction, Domain = domain, Radius = radius, MEPSystem = system };
            connectors.Add(c);
            Owner?.Log(() => connectors.Remove(c));
            return c;
        }
    }

    public partial class MEPModel : APIObject
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
    }

    public partial class MechanicalFitting : MEPModel
    {
        public PartType PartType { get; set; } = PartType.Normal;
    }

    public partial class HostObject : Element { }
    public partial class HostObjAttributes : ElementType { }

    public partial class MEPCurve : HostObject
    {
        public MEPCurve() { ConnectorManager = new ConnectorManager { Owner = this }; }
        public ConnectorManager ConnectorManager { get; }
        /// <summary>The system of the curve's connectors.</summary>
        public MEPSystem MEPSystem => ConnectorManager.connectors.Select(c => c.MEPSystem).FirstOrDefault(s => s != null);

        /// <summary>A LocationCurve from the first to the second connector.</summary>
        public override Location Location
        {
            get
            {
                var c = ConnectorManager.connectors;
                return c.Count >= 2 && c[0].Origin.DistanceTo(c[1].Origin) > 1e-9
                    ? new LocationCurve(Line.CreateBound(c[0].Origin, c[1].Origin)) { owner = this } : base.Location;
            }
            set => base.Location = value;
        }

        internal override IEnumerable<Connector> OwnConnectors() => ConnectorManager.connectors;
    }

    public partial class MEPCurveType : HostObjAttributes
    {
        public RoutingPreferenceManager RoutingPreferenceManager { get; } = new RoutingPreferenceManager();
    }

    public partial class RoutingPreferenceRule : APIObject
    {
        public RoutingPreferenceRule(ElementId MEPPartId, string description) { this.MEPPartId = MEPPartId; Description = description; }
        public ElementId MEPPartId { get; set; }
        public string Description { get; set; }
    }

    public partial class RoutingPreferenceManager : APIObject
    {
        internal readonly Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>> rules =
            new Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>>();

        List<RoutingPreferenceRule> Group(RoutingPreferenceRuleGroupType g) =>
            rules.TryGetValue(g, out var l) ? l : rules[g] = new List<RoutingPreferenceRule>();

        public int GetNumberOfRules(RoutingPreferenceRuleGroupType groupType) => Group(groupType).Count;
        public RoutingPreferenceRule GetRule(RoutingPreferenceRuleGroupType groupType, int index) => Group(groupType)[index];
        public void AddRule(RoutingPreferenceRuleGroupType groupType, RoutingPreferenceRule rule) => Group(groupType).Add(rule);
    }

    public partial class MEPSystem : Element
    {
        /// <summary>The elements whose connectors belong to this system.</summary>
        public ElementSet Elements
        {
            get
            {
                var set = new ElementSet();
                if (Document != null)
                    foreach (var e in Document.AllElements)
                        if (e.OwnConnectors().Any(c => c.MEPSystem == this)) set.Insert(e);
                return set;
            }
        }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public partial class PipeType : MEPCurveType { }

    public partial class PipingSystem : MEPSystem
    {
    }

    public partial class Pipe : MEPCurve
    {
        /// <summary>A pipe from <paramref name="startConnector"/>'s origin to <paramref name="endPoint"/>, joined to it.</summary>
        public static Pipe Create(Document document, ElementId pipeTypeId, ElementId levelId, Connector startConnector, XYZ endPoint)
        {
            XYZ start = startConnector.Origin;
            if (start.DistanceTo(endPoint) < 1e-6) throw new ArgumentException("The pipe is too short.");
            var pipe = new Pipe { Category = Category.Get((long)BuiltInCategory.OST_PipeCurves) };
            pipe.ChangeTypeId(pipeTypeId);
            pipe.LevelId = levelId;
            pipe.AddParameter("Diameter", StorageType.Double, startConnector.Radius * 2, false, SpecTypeId.PipeSize, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
            document.Add(pipe);
            XYZ axis = (endPoint - start).Normalize();
            var dir = Connector.Opposite(startConnector.Direction);
            var cm = pipe.ConnectorManager;
            var c0 = cm.AddConnector(start, -axis, dir, Domain.DomainPiping, startConnector.Radius, startConnector.MEPSystem);
            cm.AddConnector(endPoint, axis, Connector.Opposite(dir), Domain.DomainPiping, startConnector.Radius, startConnector.MEPSystem);
            c0.ConnectTo(startConnector);
            return pipe;
        }
    }

    public static partial class PlumbingUtils
    {
        /// <summary>The stand-in has no placeholders: the pipes are returned as they are.</summary>
        public static ICollection<ElementId> ConvertPipePlaceholders(Document document, ICollection<ElementId> placeholderIds) =>
            placeholderIds.Where(id => document.GetElement(id) is Pipe).ToList();
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Zone : Element { }

    public partial class Space : SpatialElement
    {
        public ElementId ZoneId { get; set; } = ElementId.InvalidElementId;
        public Zone Zone => Document?.GetElement(ZoneId) as Zone;
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : SpatialElement { }
}

namespace Autodesk.Revit.DB.Electrical
{
    /// <summary>Placeholder: the namespace is only imported by the code.</summary>
    public partial class ElectricalSystem : MEPSystem { }
}

namespace Autodesk.Revit.DB.Analysis
{
    /// <summary>Placeholder: the namespace is only imported by the code.</summary>
    public partial class EnergyAnalysisDetailModel : Element { }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>Placeholder: the namespace is only imported by the code.</summary>
    public partial class SchemaBuilder { }
}
