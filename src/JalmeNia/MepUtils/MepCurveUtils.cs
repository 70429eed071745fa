using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace JalmeNia.MepUtils
{
    public static class MepCurveUtils
    {
        /// <summary>
        /// The part (e.g. elbow family symbol) of the first routing-preference rule of the group; null when the group has no rule.
        /// </summary>
        public static Element GetRoutingPreferenceRuleGroupTypeElement(Document document, RoutingPreferenceManager manager, RoutingPreferenceRuleGroupType groupType)
        {
            if (manager.GetNumberOfRules(groupType) == 0)
            {
                return null;
            }
            return document.GetElement(manager.GetRule(groupType, 0).MEPPartId);
        }

        public static Pipe CreatePlaceHolder(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            return Pipe.CreatePlaceholder(document, systemTypeId, pipeTypeId, levelId, startPoint, endPoint);
        }

        /// <summary>
        /// Joins each free end of the pipe to the family instance's connector at the same point: directly when the
        /// sizes agree (and <paramref name="alwaysTransition"/> is false), else through a transition fitting.
        /// </summary>
        public static void ConnectPipeWithTransition(Pipe pipe, FamilyInstance familyInstance, bool alwaysTransition)
        {
            foreach (Connector pipeConnector in pipe.GetElementsMepConnectors().Where(c => !c.IsConnected))
            {
                Connector target = ConnectorUtils.GetConnectorsAtPoint(familyInstance, pipeConnector.Origin).FirstOrDefault(c => !c.IsConnected);
                if (target == null)
                {
                    continue;
                }
                if (!alwaysTransition && System.Math.Abs(target.Radius - pipeConnector.Radius) < 1e-9)
                {
                    pipeConnector.ConnectTo(target);
                }
                else
                {
                    pipe.Document.Create.NewTransitionFitting(pipeConnector, target);
                }
            }
        }
    }
}
