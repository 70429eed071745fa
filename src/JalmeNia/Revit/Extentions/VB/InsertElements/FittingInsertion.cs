using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using JalmeNia.Revit.Extentions.Common.Forms;

namespace JalmeNia.Revit.Extentions.VB.InsertElements
{
    /// <summary>
    /// Puts accessories and fittings onto connectors.
    /// </summary>
    public static class FittingInsertion
    {
        /// <summary>
        /// Places an instance of the symbol so that its first (Single) or second (Second) connector lies on the
        /// connector, facing it, and joins the two when connect is set. Hands back the instance and that connector.
        /// </summary>
        public static void InsertFittingConnectors(this Connector connector, FamilySymbol symbol, Document doc, FlowDirectionType flowDirection, FormExitCodes connectionType, bool regenerate, ref FamilyInstance fitting, ref Connector fittingConnector, bool connect)
        {
            if (!symbol.IsActive)
            {
                symbol.Activate();
            }
            Level level = doc.GetElement(connector.Owner.LevelId) as Level;
            fitting = doc.Create.NewFamilyInstance(connector.Origin, symbol, level, StructuralType.NonStructural);
            List<Connector> connectors = fitting.MEPModel.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Id).ToList();
            fittingConnector = connectors[connectionType == FormExitCodes.Second ? 1 : 0];

            XYZ from = fittingConnector.CoordinateSystem.BasisZ;
            XYZ to = connector.CoordinateSystem.BasisZ * -1;
            XYZ axis = from.CrossProduct(to);
            if (axis.IsZeroLength() && from.DotProduct(to) < 0)
            {
                axis = from.CrossProduct(XYZ.BasisZ).IsZeroLength() ? from.CrossProduct(XYZ.BasisX) : from.CrossProduct(XYZ.BasisZ);
            }
            if (!axis.IsZeroLength())
            {
                ElementTransformUtils.RotateElement(doc, fitting.Id, Line.CreateUnbound(fittingConnector.Origin, axis), from.AngleTo(to));
            }
            ElementTransformUtils.MoveElement(doc, fitting.Id, connector.Origin - fittingConnector.Origin);

            if (connect)
            {
                fittingConnector.ConnectTo(connector);
            }
            if (regenerate)
            {
                doc.Regenerate();
            }
        }

        /// <summary>
        /// Puts a fitting onto each free connector of the given flow direction of the elements, aligned with the
        /// connector's direction. Hands back the last fitting placed and its connector on the element.
        /// </summary>
        public static void InsertFittingConnectorsWithDirectionVectorOfConnector(this List<Element> elements, FamilySymbol symbol, Document doc, FlowDirectionType flowDirection, FormExitCodes connectionType, bool regenerate, ref FamilyInstance fitting, ref Connector fittingConnector, bool connect)
        {
            foreach (Element element in elements)
            {
                ConnectorManager manager = (element as FamilyInstance)?.MEPModel?.ConnectorManager ?? (element as MEPCurve)?.ConnectorManager;
                if (manager == null)
                {
                    continue;
                }
                foreach (Connector connector in manager.Connectors.Cast<Connector>().Where(c => c.Direction == flowDirection && !c.IsConnected).ToList())
                {
                    connector.InsertFittingConnectors(symbol, doc, flowDirection, connectionType, regenerate, ref fitting, ref fittingConnector, connect);
                }
            }
        }

        public static void InsertFittingConnectorsWithDirectionVectorOfConnector(this List<Element> elements, FamilySymbol symbol, Document doc, FlowDirectionType flowDirection, FormExitCodes connectionType, bool regenerate)
        {
            FamilyInstance fitting = null;
            Connector fittingConnector = null;
            elements.InsertFittingConnectorsWithDirectionVectorOfConnector(symbol, doc, flowDirection, connectionType, regenerate, ref fitting, ref fittingConnector, true);
        }
    }
}
