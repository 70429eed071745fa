/*
 * Uses the same node structure as the plumbing tree node, without the fixture-information slot. It
 * wraps a Revit element, keeps connectors, flow, velocity and two pressure-drop parts, and links
 * to its parent and children. A tree is assembled top-down with AddChild, which sets each child's
 * parent, and calculation results are written into the properties afterwards. Balanced goes
 * straight to an integer parameter on the element instead of a field.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using JalmeNia.Revit.RHeating.FamilyData;

namespace JalmeNia.Revit.RHeating.Balance
{
    /// <summary>
    /// Class to implement tree elements to calculate tree
    /// </summary>
    public class TreeElement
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
        private List<TreeElement> childs;
        /// <summary> Pressure drop value for element</summary>
        private double pressureDrop;
        private double pressureDropB;
        private double totalLineDrop;
        private double flow;
        /// <summary>
        /// Seeded from the element's pipe velocity parameter by the element constructor; otherwise
        /// 0 until a caller sets it.
        /// </summary>
        private double velocity;
        /// <summary> Tree element parent</summary>
        private TreeElement parent;
        public bool Optimized
        {
            get { return optimized; }
            set { optimized = value; }
        }
        public bool Balanced
        {
            get
            {
                // Only a present parameter with value 1 counts as balanced; everything else,
                // including a missing parameter, reads as false.
                Parameter p = ElementUtils.ParameterUtilsAc.GetParameter(this.element, GlobalRadiatorParameters.Balanced_ParameterName);
                if (p != null && p.AsInteger() == 1)
                    return true;
                return false;
            }
            set
            {
                // With the parameter present, 1 or 0 is stored, matching the value the getter
                // tests for.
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
            get { return element; }
        }
        public ElementId Id
        {
            // Throws when the node was built with the parameterless constructor, since element is
            // then null.
            get { return element.Id; }
        }
        public TreeElement Parent
        {
            get { return parent; }
        }
        /// <summary> Element childs</summary>
        public List<TreeElement> Childs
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
            // For example 800 + 250 = 1050; TotalLineDrop is kept separately and not added.
            get { return pressureDropB+pressureDrop; }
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
        public TreeElement(Element e)
            : this()
        {
            this.element = e;
            Parameter p = ElementUtils.ParameterUtilsAc.GetParameter(e, BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            if (p != null)
                velocity = p.AsDouble();
        }
        public TreeElement()
        {
            // Both constructors pass through here, so Childs is never null.
            this.optimized = false;
            this.childs = new List<TreeElement>();
        }
        /// <summary> Add element</summary>
        public void AddChild(TreeElement e)
        {
            // No duplicate or cycle check is made: the same node can be added twice or under two
            // parents, and Parent then names the last one.
            e.parent = this;
            this.childs.Add(e);
        }
        /// <summary> Remove element</summary>
        public void RemoveChild(TreeElement e)
        {
            // Parent is left unchanged, so a removed node still reports its former parent.
            this.childs.Remove(e);
        }
    }
}
