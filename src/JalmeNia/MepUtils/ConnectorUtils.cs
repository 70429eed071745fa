using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace JalmeNia.MepUtils
{
    public static class ConnectorUtils
    {
        /// <summary>
        /// Two connector origins closer than this (feet) are at the same point.
        /// </summary>
        private const double PointTolerance = 0.001;

        /// <summary>
        /// The connectors of an MEP curve or a family instance; null for an element without connectors.
        /// </summary>
        public static List<Connector> GetConnectors(Element element)
        {
            ConnectorManager manager = (element as MEPCurve)?.ConnectorManager ?? (element as FamilyInstance)?.MEPModel?.ConnectorManager;
            return manager == null ? null : GetConnectors(manager.Connectors);
        }

        public static List<Connector> GetConnectors(ConnectorSet connectors)
        {
            return connectors.Cast<Connector>().ToList();
        }

        public static List<Connector> GetConnectors(List<Element> elements, FlowDirectionType flowDirection)
        {
            return elements.SelectMany(e => e.GetElementsMepConnectors()).Where(c => c.Direction == flowDirection).ToList();
        }

        /// <summary>
        /// The element's physical (not logical) connectors; empty for an element without connectors.
        /// </summary>
        public static List<Connector> GetElementsMepConnectors(this Element element)
        {
            return (GetConnectors(element) ?? new List<Connector>()).Where(c => c.ConnectorType != ConnectorType.Logical).ToList();
        }

        public static List<Connector> GetConnectorsAtPoint(Element element, XYZ point)
        {
            return element.GetElementsMepConnectors().Where(c => c.Origin.DistanceTo(point) < PointTolerance).ToList();
        }

        public static List<Connector> GetConnectorsAtPoint(List<Element> elements, XYZ point)
        {
            return elements.SelectMany(e => GetConnectorsAtPoint(e, point)).ToList();
        }

        /// <summary>
        /// The other elements joined to the connector (systems' logical connectors left out).
        /// </summary>
        public static List<Element> GetConnectedElements(this Connector connector)
        {
            return connector.AllRefs.Cast<Connector>()
                .Where(c => c.ConnectorType != ConnectorType.Logical && c.Owner != null && !(c.Owner is MEPSystem) && c.Owner.Id != connector.Owner.Id)
                .Select(c => c.Owner).GroupBy(e => e.Id).Select(g => g.First()).ToList();
        }

        public static List<FamilyInstance> GetConnectedFamilyInstances(Connector connector)
        {
            return connector.GetConnectedElements().OfType<FamilyInstance>().ToList();
        }
    }
}
