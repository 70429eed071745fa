/*
 * Holds one node of a pipe-network tree for pressure-drop and balancing calculations: a Revit
 * element with its inlet and outlet connectors, flow, velocity and pressure-drop values, plus
 * parent and child links. Callers link nodes through AddChild and then fill in the numbers, and
 * only velocity is read from the model, at construction. Balanced is not stored in a field. It is
 * read from and written to an integer parameter on the element.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using JalmeNia.Revit.RHeating.FamilyData;

namespace JalmeNia.Revit.RHeating.Balance
{
    /// <summary>
    /// Class to implement plumbing tree elements to calculate tree
    /// </summary>
    public class PlumbingTreeElement
    {
        /// <summary> Pipe element</summary>
        private Element element;
        /// <summary> Optimization information</summary>
        private bool optimized;
        /// <summary> Connector out</summary>
        private Connector cOut;
        /// <summary> Connector in</summary>
        private Connector cIn;
        /// <summary> Child list</summary>
        private List<PlumbingTreeElement> childs;
        /// <summary> Pressure drop value for element</summary>
        private double pressureDrop;
        /// <summary>
        /// Second pressure-drop component, kept apart from pressureDrop and combined with it only
        /// in TotalPressureDrop.
        /// </summary>
        private double pressureDropB;
        private double totalLineDrop;
        private double flow;
        private double velocity;
        /// <summary> Pipe Tree element parent</summary>
        private PlumbingTreeElement parent;
        private PipeFixtureInformation pipeFixtureInformation;
        public bool Optimized
        {
            get { return optimized; }
            set { optimized = value; }
        }
        public PipeFixtureInformation PipeFixtureInformation
        {
            get { return pipeFixtureInformation; }
            set { pipeFixtureInformation = value; }
        }
        public bool Balanced
        {
            get
            {
                // Returns true only when the parameter exists and holds exactly 1; a missing
                // parameter, 0 or any other integer such as 2 all read as false.
                Parameter p = ElementUtils.ParameterUtilsAc.GetParameter(this.element, GlobalRadiatorParameters.Balanced_ParameterName);
                if (p != null && p.AsInteger() == 1)
                    return true;
                return false;
            }
            // A missing parameter is skipped silently.
            set
            {
                // Writes 1 for true and 0 for false, the same encoding the getter tests; as a
                // change to the model it needs an open Revit transaction.
                Parameter p = ElementUtils.ParameterUtilsAc.GetParameter(this.element, GlobalRadiatorParameters.Balanced_ParameterName);
                if (p != null)
                    p.Set(value ? 1 : 0);
            }
        }
        public Connector ConnectorIn
        {
            get
            { return cIn; }
            set { cIn = value; }
        }
        public Connector ConnectorOut
        {
            get { return cOut; }
            set { cOut = value; }
        }
        public Element Element
        {
            get{return element;}
        }
        public ElementId Id
        {
            // Dereferences the wrapped element, so on a node made with the parameterless
            // constructor this throws a NullReferenceException.
            get { return element.Id; }
        }
        public PlumbingTreeElement Parent
        {
            get { return parent; }   
        }
        /// <summary> Element childs</summary>
        public List<PlumbingTreeElement> Childs
        {
            get { return childs; }
        }
        /// <summary> Pressure drop value</summary>
        public double PressureDrop
        {
            get { return pressureDrop; }
            set { pressureDrop = value; }
        }
        public double PressureDropB
        {
            get { return pressureDropB; }
            set { pressureDropB = value; }
        }
        public double TotalPressureDrop
        {
            // Sum of both drop components, e.g. PressureDrop 1200 plus PressureDropB 300 gives
            // 1500; TotalLineDrop is not included.
            get { return pressureDropB + pressureDrop; }
        }
        public double TotalLineDrop
        {
            get { return totalLineDrop; }
            set { totalLineDrop = value; }
        }
        public double Flow
        {
            get { return flow; }
            set { flow = value; }
        }
        public double Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so the child list exists and optimized is
        /// false before the element is stored.
        /// </summary>
        public PlumbingTreeElement(Element e)
            : this()
        {
            this.element = e;
            // Velocity stays 0 when the element has no pipe velocity parameter.
            Parameter p = ElementUtils.ParameterUtilsAc.GetParameter(e, BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            if (p != null)
                velocity = p.AsDouble();
        }
        public PlumbingTreeElement()
        {
            this.optimized = false;
            this.childs = new List<PlumbingTreeElement>();
        }
        /// <summary> Add element</summary>
        public void AddChild(PlumbingTreeElement e)
        {
            // The parent link is set before the child joins the list, with no duplicate check:
            // adding a node twice lists it twice, and adding it under a second parent repoints
            // Parent while it stays in the first parent's list.
            e.parent = this;
            this.childs.Add(e);
        }
        /// <summary> Remove element</summary>
        public void RemoveChild(PlumbingTreeElement e)
        {
            // Removes only the first matching entry and leaves the child's Parent pointing here.
            this.childs.Remove(e);
        }
    }
}
