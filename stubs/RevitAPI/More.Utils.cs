// Stand-in for Autodesk Revit's API: pipe placeholders and transition fittings, as the maker's MepUtils call them.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB.Plumbing
{
    public partial class Pipe
    {
        /// <summary>The stand-in has no placeholders: a plain pipe between the points, with free end connectors.</summary>
        public static Pipe CreatePlaceholder(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            if (startPoint.DistanceTo(endPoint) < 1e-6) throw new ArgumentException("The pipe is too short.");
            var pipe = new Pipe { Category = Category.Get((long)BuiltInCategory.OST_PipeCurves) };
            pipe.ChangeTypeId(pipeTypeId);
            pipe.LevelId = levelId;
            pipe.AddParameter("Diameter", StorageType.Double, 0.0, false, SpecTypeId.PipeSize, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
            document.Add(pipe);
            XYZ axis = (endPoint - startPoint).Normalize();
            pipe.ConnectorManager.AddConnector(startPoint, -axis, FlowDirectionType.In, Domain.DomainPiping, 0);
            pipe.ConnectorManager.AddConnector(endPoint, axis, FlowDirectionType.Out, Domain.DomainPiping, 0);
            return pipe;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Document
    {
        /// <summary>A transition (type from the pipe type's routing preferences) joined to c1 and c2, which meet at one point.</summary>
        public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2)
        {
            var pipe = connector1.Owner as MEPCurve ?? connector2.Owner as MEPCurve;
            var rpm = (doc.GetElement(pipe?.GetTypeId()) as MEPCurveType)?.RoutingPreferenceManager;
            // Only the first transition rule is taken, whatever the connector sizes. Revit picks
            // the rule whose size criteria fit.
            var symbol = rpm != null && rpm.GetNumberOfRules(RoutingPreferenceRuleGroupType.Transitions) > 0
                ? doc.GetElement(rpm.GetRule(RoutingPreferenceRuleGroupType.Transitions, 0).MEPPartId) as FamilySymbol : null;
            if (symbol == null || connector1.Origin.DistanceTo(connector2.Origin) > 1e-3)
                throw new InvalidOperationException("Failed to insert transition.");
            var fi = new FamilyInstance(symbol, connector1.Origin) { Category = Category.Get((long)BuiltInCategory.OST_PipeFitting) };
            fi.LevelId = pipe.LevelId;
            fi.MEPModel = new MechanicalFitting { PartType = PartType.Transition };
            doc.Add(fi);
            if (connector1.IsConnectedTo(connector2)) connector1.DisconnectFrom(connector2);
            foreach (var c in new[] { connector1, connector2 })
                fi.MEPModel.ConnectorManager.AddConnector(c.Origin, -c.CoordinateSystem.BasisZ, Connector.Opposite(c.Direction), c.Domain, c.Radius, c.MEPSystem)
                    .ConnectTo(c);
            return fi;
        }
    }
}
