/*
 * Computes balancing pressure drops (PressureDropB) for a supply and a return piping network and
 * writes them to element parameters. BuildBalancingTrees must run first: it walks each network's
 * connectors into a tree, records the elements and leaves in shared fields, takes out inner nodes
 * that lack the balancing parameter, and sums line drops. BalanceCircuits and BalanceSystem then
 * read those fields. They pair leaves across the two trees by element id and give each circuit or
 * sibling group the difference to the largest total. Line drops come from BuildLine, which walks
 * against the flow, and from fitting loss coefficients applied to velocity and density.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using JalmeNia.ElementUtils;
using JalmeNia.Revit.RHeating.FamilyData;

using UT = JalmeNia.Revit.UnitUtilities;

namespace JalmeNia.Revit.RHeating.Balance
{
    public class PlumbingBalancer
    {
        /// <summary>
        /// Roots of the two walks; both stay null until BuildBalancingTrees runs, and the getters
        /// below only return them.
        /// </summary>
        PlumbingTreeElement teSupply;
        PlumbingTreeElement teReturn;

        /// <summary>
        /// Every element accepted by the matching walk, in the order BuildTree first reached it,
        /// parent before children; BuildBalancingTree and SetLineDropBalanced go through these
        /// lists.
        /// </summary>
        List<PlumbingTreeElement> elementsSupply;
        List<PlumbingTreeElement> elementsReturn;

        /// <summary>
        /// Elements to which the walk attached no child, keyed by element id. BalanceCircuits and
        /// GetSectionPressureDrop look up a leaf of one tree by the id of a leaf of the other, so
        /// the same terminal element must end both walks or the lookup throws KeyNotFoundException.
        /// </summary>
        Dictionary<ElementId, PlumbingTreeElement> leavesSupply;
        Dictionary<ElementId, PlumbingTreeElement> leavesReturn;

        public PlumbingTreeElement GetBalanceTreeReturn()
        {
            return teReturn;
        }

        public PlumbingTreeElement GetBalanceTreeSuply()
        {
            return teSupply;
        }

        /// <summary>
        /// Balances every circuit against the one with the highest total, then moves the shared
        /// part of the throttling up to common parents. A circuit is a supply leaf with the return
        /// leaf of the same id. Its total is the leaf's own PressureDrop plus the line drop behind
        /// it on each side. Example: totals of 10, 14 and 20 get PressureDropB values of 10, 6 and
        /// 0.
        /// </summary>
        public void BalanceCircuits()
        {
            // Set Drop
            List<PlumbingTreeElement> leavesSupplyList = new List<PlumbingTreeElement>();
            // These line drops use stop false, so each is the full sum along the first path
            // upstream, not cut at the next balancing element.
            List<PlumbingTreeElement> leavesReturnList = new List<PlumbingTreeElement>();

            leavesSupplyList.AddRange(leavesSupply.Values);
            this.SetLineDrop(leavesSupplyList, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            leavesReturnList.AddRange(leavesReturn.Values);
            this.SetLineDrop(leavesReturnList, new TreeWalkDirection(TreeWalkDirection.Direction.Return));

            // Calculate preasure drop for all branchs
            double maxPreasureDrop = 0;
            foreach (PlumbingTreeElement el in leavesSupply.Values)
            {
                PlumbingTreeElement returnBranch = leavesReturn[el.Id];
                double preasureDrop = el.PressureDrop + el.TotalLineDrop + returnBranch.TotalLineDrop;
                if (preasureDrop > maxPreasureDrop)
                {
                    maxPreasureDrop = preasureDrop;
                }
            }

            // Balance all branchs
            foreach (PlumbingTreeElement branch in leavesSupply.Values)
            {
                PlumbingTreeElement returnBranch = leavesReturn[branch.Id];

                Parameter param = ParameterUtilsAc.GetParameter(branch.Element, GlobalRadiatorParameters.PressureDropB_ParameterName);
                Parameter returnParam = ParameterUtilsAc.GetParameter(returnBranch.Element, GlobalRadiatorParameters.PressureDropB_ParameterName);

                double preasureDrop = branch.PressureDrop + branch.TotalLineDrop + returnBranch.TotalLineDrop;

                // Both sides store the same value because the supply and return walks built
                // separate node objects for the one element.
                branch.PressureDropB = maxPreasureDrop - preasureDrop;
                returnBranch.PressureDropB = maxPreasureDrop - preasureDrop;

                // Balanced lets BalanceSystem skip these leaves; Optimized false marks them as
                // candidates for the BalanceSet pass below, which sets it true.
                branch.Balanced = true;
                returnBranch.Balanced = true;

                branch.Optimized = false;
                returnBranch.Optimized = false;

                if (param != null)
                {
                    param.Set(maxPreasureDrop - preasureDrop);
                    returnParam.Set(maxPreasureDrop - preasureDrop);
                }
            }

            // Parent->Branched (Supply, Return)
            Dictionary<ElementId, List<PlumbingTreeElement>> parentBranchSupply = new Dictionary<ElementId,List<PlumbingTreeElement>>();

            foreach (PlumbingTreeElement branch in leavesSupply.Values)
            {
                PlumbingTreeElement parent = branch.Parent;
                if (!parentBranchSupply.ContainsKey(parent.Id))
                {
                    parentBranchSupply.Add(parent.Id, new List<PlumbingTreeElement>());
                }
                parentBranchSupply[parent.Id].Add(branch);
            }

            Dictionary<ElementId, List<PlumbingTreeElement>> parentBranchReturn = new Dictionary<ElementId, List<PlumbingTreeElement>>();

            foreach (PlumbingTreeElement branch in leavesReturn.Values)
            {
                PlumbingTreeElement parent = branch.Parent;
                if (!parentBranchReturn.ContainsKey(parent.Id))
                {
                    parentBranchReturn.Add(parent.Id, new List<PlumbingTreeElement>());
                }
                parentBranchReturn[parent.Id].Add(branch);
            }

            // Optimize
            foreach (PlumbingTreeElement branch in leavesSupply.Values)
            {
                List<PlumbingTreeElement> parentSupply = parentBranchSupply[branch.Parent.Id];
                PlumbingTreeElement returnBranch = leavesReturn[branch.Id];
                List<PlumbingTreeElement> parentReturn = parentBranchReturn[returnBranch.Parent.Id];

                // Reduces the smaller of the circuit's two sibling groups, and the return group on
                // a tie because the supply group must be strictly smaller. BalanceSet flags every
                // member Optimized, so later leaves whose supply or return side was already in a
                // reduced group are skipped, and no group is reduced twice.
                if (!branch.Optimized && !returnBranch.Optimized)
                {
                    if (parentSupply.Count < parentReturn.Count)
                    {
                        BalanceSet(parentSupply);
                    }
                    else
                    {
                        BalanceSet(parentReturn);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the smallest PressureDropB in the set off every member and puts it on the parent.
        /// Example: members at 3, 5 and 8 kPa become 0, 2 and 5, and the parent gets 3. The set
        /// must not be empty and all members must share a parent; a member or parent without the
        /// parameter gets no value written.
        /// </summary>
        void BalanceSet(List<PlumbingTreeElement> set)
        {
            double minPreasureDrop = double.MaxValue;

            PlumbingTreeElement parent = set[0].Parent;

            foreach (PlumbingTreeElement element in set)
            {
                if (element.PressureDropB < minPreasureDrop)
                {
                    minPreasureDrop = element.PressureDropB;
                }
            }

            foreach (PlumbingTreeElement element in set)
            {
                Parameter param = ParameterUtilsAc.GetParameter(element.Element, GlobalRadiatorParameters.PressureDropB_ParameterName);
                element.PressureDropB -= minPreasureDrop;
                param?.Set(element.PressureDropB);
                element.Optimized = true;
            }

            // The parent's PressureDropB is replaced by the minimum, not added to, and the parent
            // is flagged Balanced so BalanceSystem treats it as done.
            Parameter parentParam = ParameterUtilsAc.GetParameter(parent.Element, GlobalRadiatorParameters.PressureDropB_ParameterName);
            parent.Balanced = true;
            parent.PressureDropB = minPreasureDrop;
            parentParam?.Set(minPreasureDrop);

        }

        /// <summary>
        /// Builds a separate tree for one system element and leaves the balancer's fields alone.
        /// The walk follows HVAC as well as piping connectors, and every element it finds gets its
        /// full upstream line drop. The leaf dictionary exists only because the walk needs one and
        /// is then dropped.
        /// </summary>
        public PlumbingTreeElement BuildLineTree(Element eSystem, TreeWalkDirection.Direction direction)
        {
            List<ElementId> visited = new List<ElementId>();
            Dictionary<ElementId, PlumbingTreeElement> leaves = new Dictionary<ElementId, PlumbingTreeElement>();
            PlumbingTreeElement te = new PlumbingTreeElement(eSystem);
            List<PlumbingTreeElement> elementsFromDirection = new List<PlumbingTreeElement>();

            this.BuildTreePlumbing(new TreeWalkDirection(direction), te, visited, elementsFromDirection, leaves);

            SetLineDrop(elementsFromDirection, new TreeWalkDirection(direction));

            return te;
        }

        /// <summary>
        /// Rebuilds all shared state, so a second call discards the earlier trees, lists and flags.
        /// </summary>
        public void BuildBalancingTrees(Element eSupply, Element eReturn)
        {
            elementsSupply = new List<PlumbingTreeElement>();
            elementsReturn = new List<PlumbingTreeElement>();
            leavesSupply = new Dictionary<ElementId, PlumbingTreeElement>();
            leavesReturn = new Dictionary<ElementId, PlumbingTreeElement>();

            List<ElementId> visited = new List<ElementId>();

            teSupply = new PlumbingTreeElement(eSupply);
            teReturn = new PlumbingTreeElement(eReturn);
            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Supply), teSupply, visited, elementsSupply, leavesSupply);
            // Cleared so the return walk can enter elements the supply walk already took; without
            // it, a terminal reached by the supply walk would be refused by the return walk, and
            // the leaf ids would no longer match.
            visited.Clear();
            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Return), teReturn, visited, elementsReturn, leavesReturn);

            // Pruning runs after both walks, once every node's children are known.
            BuildBalancingTree(elementsSupply);
            BuildBalancingTree(elementsReturn);

            // Only elements that carry the balancing parameter get a line drop here, and it ends
            // at the next such element upstream (stop true).
            SetLineDropBalanced(elementsSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            SetLineDropBalanced(elementsReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
        }

        /// <summary>
        /// For each element with PressureDropB, builds its upstream line from the model and stores
        /// the sum of PressureDrop along it, stopping before the next element that carries
        /// PressureDropB. Elements without the parameter keep their TotalLineDrop.
        /// </summary>
        public void SetLineDropBalanced(List<PlumbingTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (PlumbingTreeElement element in elements)
            {
                Parameter param = ParameterUtilsAc.GetParameter(element.Element, GlobalRadiatorParameters.PressureDropB_ParameterName);
                if (param != null)
                {
                    PlumbingTreeElement e = BuildLine(element.Element, direction);
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        CalculateSupplyLine(e, true);
                    }
                    else
                    {
                        CalculateReturnLine(e, true);
                    }
                    element.TotalLineDrop = e.TotalLineDrop;
                }
            }
        }

        /// <summary>
        /// Stores on each element the full PressureDrop sum along its first upstream path (stop
        /// false). The line's starting node gets a connector only when the element has a
        /// non-logical piping connector on its inflow side; without one the element's TotalLineDrop
        /// is left unchanged.
        /// </summary>
        public void SetLineDrop(List<PlumbingTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (PlumbingTreeElement element in elements)
            {
                PlumbingTreeElement elementLeaf = this.BuildLine(element.Element, direction);
                if (elementLeaf.ConnectorIn != null || elementLeaf.ConnectorOut != null)
                {
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        this.CalculateSupplyLine(elementLeaf, false);
                    }
                    else
                    {
                        this.CalculateReturnLine(elementLeaf, false);
                    }
                    element.TotalLineDrop = elementLeaf.TotalLineDrop;
                }
            }
        }

        /// <summary>
        /// Repeats the recursive pass over both trees until both report done, for at most 10
        /// rounds. Each pass flags more nodes Balanced, so a node that had to wait can finish in a
        /// later round. After the tenth round it returns and leaves unfinished nodes as they are.
        /// </summary>
        public void BalanceSystem()
        {
            bool balanced = false;
            for (int i = 0; !balanced && i < 10; ++i)
            {
                balanced = BalanceSystem(teSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
                // &= does not short-circuit, so the return tree is still walked in a round where
                // the supply tree reported false.
                balanced &= BalanceSystem(teReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
            }
        }

        /// <summary>
        /// Balances one node's children against each other, bottom-up. Unfinished children are
        /// handled recursively first, and this node returns false until all of them are done. With
        /// two or more children, each child's circuit is traced with GetSectionPressureDrop. Every
        /// trace must stop at the same element, otherwise the node waits for a later round.
        /// </summary>
        bool BalanceSystem(PlumbingTreeElement tree, TreeWalkDirection direction)
        {
            bool childsBalanced = true;
            // The node is done once every child is balanced; a child already balanced is not
            // walked again, and its unbalanced siblings still are.
            if (tree.Childs.TrueForAll(e => e.Balanced))
            {
                // An empty Childs list also passes TrueForAll, so a leaf reports done at once.
                return true;
            }
            foreach (PlumbingTreeElement e in tree.Childs)
            {
                if (e.Balanced)
                {
                    continue;
                }
                childsBalanced &= BalanceSystem(e, direction);
            }

            if (!childsBalanced)
            {
                return childsBalanced;
            }

            // Only a single child can reach this point, because a childless node returned earlier;
            // with no sibling to compare against, it is just flagged done.
            if (tree.Childs.Count < 2)
            {
                foreach (PlumbingTreeElement e in tree.Childs)
                {
                    e.Balanced = true;
                    SetLeavesBalanced(e);
                }
                return true; // Done
            }

            GetSectionResult res;

            // Each child's total is its own PressureDrop, its TotalLineDrop and the traced section
            // drop. Example: totals of 4, 7 and 5 give PressureDropB values of 3, 0 and 2 in the
            // loop below.
            double maxPreasureDrop = 0;
            ElementId rId = null;
            foreach (PlumbingTreeElement e in tree.Childs)
            {
                res = GetSectionPressureDrop(e, direction);
                double tpDrop = e.PressureDrop + e.TotalLineDrop + res.sectionDrop;
                // The first trace sets the element every other sibling's trace must end at; any
                // mismatch leaves this node for a later round, before anything is written.
                if (rId == null)
                {
                    rId = res.lastId;
                }
                else if (rId != res.lastId)
                {
                    return false;
                }
                if (tpDrop > maxPreasureDrop)
                {
                    maxPreasureDrop = tpDrop;
                }
            }

            foreach (PlumbingTreeElement e in tree.Childs)
            {
                res = GetSectionPressureDrop(e, direction);
                double tpDrop = e.PressureDrop + e.TotalLineDrop + res.sectionDrop;
                // A leaf without a balancing parameter, which BuildBalancingTree keeps, gets no
                // value written.
                ParameterUtilsAc.GetParameter(e.Element, GlobalRadiatorParameters.PressureDropB_ParameterName)?.Set(maxPreasureDrop - tpDrop);
                e.PressureDropB = maxPreasureDrop - tpDrop;
                e.Balanced = true;
                SetLeavesBalanced(e);
            }

            return true;
        }

        /// <summary>
        /// The supply and return walks made separate node objects for the same element, so this
        /// copies the flag by id onto the leaf entries of both trees. An id that is not a leaf
        /// matches neither dictionary and changes nothing.
        /// </summary>
        void SetLeavesBalanced(PlumbingTreeElement e)
        {
            if (leavesSupply.ContainsKey(e.Id))
            {
                leavesSupply[e.Id].Balanced = true;
            }

            if (leavesReturn.ContainsKey(e.Id))
            {
                leavesReturn[e.Id].Balanced = true;
            }
        }

        /// <summary>
        /// Pairs the element where a section trace stopped with the drop summed up to that point.
        /// </summary>
        class GetSectionResult
        {
            public ElementId lastId;
            public double sectionDrop;

            public GetSectionResult(ElementId lastId, double sectionDrop)
            {
                this.lastId = lastId;
                this.sectionDrop = sectionDrop;
            }
        }

        /// <summary>
        /// Traces a circuit from child e: down its first-child chain in this tree, then from the
        /// leaf it reaches to the same-id leaf of the other tree and up that tree's parents. Every
        /// visited node adds its TotalLineDrop; balanced nodes also add their TotalPressureDrop.
        /// The trace stops at the first unbalanced node, or at the other tree's root. The drops of
        /// e itself are left to the caller. Example: a balanced node with line drop 1 and total 2,
        /// then an unbalanced one with line drop 3, gives 6 and the second node's id.
        /// </summary>
        GetSectionResult GetSectionPressureDrop(PlumbingTreeElement e, TreeWalkDirection direction)
        {
            PlumbingTreeElement te = e;
            double drop = 0;

            while (te.Childs.Count > 0)
            {
                te = te.Childs[0];
                drop += te.TotalLineDrop;

                if (!te.Balanced)
                {
                    return new GetSectionResult(te.Id, drop);
                }
                else
                {
                    drop += te.TotalPressureDrop;
                }
            }

            // The leaf reached must also be a key in the other tree's leaf dictionary, or the
            // lookup throws.
            if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
            {
                te = this.leavesReturn[te.Id];
            }
            else
            {
                te = this.leavesSupply[te.Id];
            }

            drop += te.TotalLineDrop;
            te = te.Parent;
            // Keeps the last node climbed, so that when the climb goes past the root, the root's
            // id is returned.
            PlumbingTreeElement teBranch = te;

            while (te != null)
            {
                drop += te.TotalLineDrop;

                if (!te.Balanced)
                {
                    return new GetSectionResult(te.Id, drop);
                }
                
                drop += te.TotalPressureDrop;

                teBranch = te;
                te = te.Parent;
            }

            return new GetSectionResult(teBranch.Id, drop);
        }


        /// <summary>
        /// Takes out each inner node that lacks the balancing parameter and gives its children to
        /// its parent. Because the list is in parent-before-child order, each remaining node's
        /// children end up being its nearest descendants that carry the parameter or are leaves.
        /// Roots and leaves without the parameter stay in place. Every node without it is flagged
        /// Balanced, so the balancing passes treat it as done.
        /// </summary>
        void BuildBalancingTree(List<PlumbingTreeElement> elements)
        {
            foreach (PlumbingTreeElement e in elements)
            {
                Parameter param = ParameterUtilsAc.GetParameter(e.Element, GlobalRadiatorParameters.PressureDropB_ParameterName);
                if (param == null)
                {
                    if (e.Parent != null && e.Childs.Count != 0)
                    {
                        e.Parent.RemoveChild(e);
                        foreach (PlumbingTreeElement child in e.Childs)
                        {
                            e.Parent.AddChild(child);
                        }
                    }
                    e.Balanced = true;
                }
            }
        }

        /// <summary>
        /// Walks the network depth-first in the flow direction: from each non-logical piping
        /// connector of e whose direction is the walk's outflow to each linked non-logical
        /// connector whose direction is the walk's inflow. A linked element accepted by the
        /// recursive call becomes a child. An element is refused when its flow configuration text
        /// is non-empty and does not contain the walk's direction string; a missing or empty
        /// setting lets it through.
        /// </summary>
        bool BuildTree(TreeWalkDirection d, PlumbingTreeElement e, List<ElementId> visited, List<PlumbingTreeElement> elements, Dictionary<ElementId, PlumbingTreeElement> leaves)
        {
            // Refusing visited elements keeps a loop, or a second path to the same element, from
            // adding a second node.
            if (visited.Contains(e.Id))
            {
                return false;
            }

            Parameter param;

            param = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_SYSTEM_FLOW_CONFIGURATION_PARAM);
            if (param != null)
            {
                string flowConfig = param.AsString();
                if (!string.IsNullOrEmpty(flowConfig))
                {
                    if (flowConfig.IndexOf(d.GetDirection()) < 0)
                        return false;
                }
            }

            ConnectorManager mgr = null;

            // Marked visited before the connector check, so an element without a connector manager
            // is refused once and never tried again.
            visited.Add(e.Id);

            if (e.Element is MEPCurve)
            {
                mgr = (e.Element as MEPCurve).ConnectorManager;
            }

            if (e.Element is FamilyInstance)
            {
                mgr = (e.Element as FamilyInstance).MEPModel.ConnectorManager;
            }

            if (mgr == null)
            {
                return false;
            }

            param = ParameterUtilsAc.GetParameter(e.Element, GlobalRadiatorParameters.PressureDrop_ParameterName);
            if (param != null)
            {
                e.PressureDrop = param.AsDouble();
            }

            elements.Add(e);

            // Every accepted element starts as a leaf and is removed from the dictionary below as
            // soon as one child is attached.
            leaves.Add(e.Id, e);

            foreach (Connector c in mgr.Connectors)
            {
                if (c.ConnectorType != ConnectorType.Logical)
                {
                    if (c.Domain == Domain.DomainPiping)
                    {
                        if (c.Direction == d.GetFlowOut())
                        {
                            foreach (Connector c2 in c.AllRefs)
                            {
                                if (c2.ConnectorType != ConnectorType.Logical)
                                {
                                    if (c2.Direction == d.GetFlowIn())
                                    {
                                        PlumbingTreeElement e2 = new PlumbingTreeElement(c2.Owner);
                                        if (BuildTree(d, e2, visited, elements, leaves))
                                        {
                                            e.AddChild(e2);
                                            leaves.Remove(e.Id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same walk as BuildTree with two differences: an element with no flow configuration
        /// parameter at all is refused, while the parameter's value is never checked, and HVAC
        /// connectors are followed as well as piping ones.
        /// </summary>
        bool BuildTreePlumbing(TreeWalkDirection d, PlumbingTreeElement e, List<ElementId> visited, List<PlumbingTreeElement> elements, Dictionary<ElementId, PlumbingTreeElement> leaves)
        {
            if (visited.Contains(e.Id))
            {
                return false;
            }

            Parameter param;
            param = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_SYSTEM_FLOW_CONFIGURATION_PARAM);
            if(param == null)
            {
                return false;
            }

            ConnectorManager mgr = null;

            visited.Add(e.Id);

            if (e.Element is MEPCurve)
            {
                mgr = (e.Element as MEPCurve).ConnectorManager;
            }

            if (e.Element is FamilyInstance)
            {
                mgr = (e.Element as FamilyInstance).MEPModel.ConnectorManager;
            }

            if (mgr == null)
            {
                return false;
            }

            param = ParameterUtilsAc.GetParameter(e.Element, GlobalRadiatorParameters.PressureDrop_ParameterName);
            if (param != null)
            {
                e.PressureDrop = param.AsDouble();
            }

            elements.Add(e);

            leaves.Add(e.Id, e);

            foreach (Connector c in mgr.Connectors)
            {
                if (c.ConnectorType != ConnectorType.Logical)
                {
                    if (c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping)
                    {
                        if (c.Direction == d.GetFlowOut())
                        {
                            foreach (Connector c2 in c.AllRefs)
                            {
                                if (c2.ConnectorType != ConnectorType.Logical)
                                {
                                    if (c2.Direction == d.GetFlowIn())
                                    {
                                        PlumbingTreeElement e2 = new PlumbingTreeElement(c2.Owner);
                                        if (BuildTreePlumbing(d, e2, visited, elements, leaves))
                                        {
                                            e.AddChild(e2);
                                            leaves.Remove(e.Id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Starts a fresh visited list on each call, so every element's line is built independently
        /// of the others.
        /// </summary>
        public PlumbingTreeElement BuildLine(Element eSystem, TreeWalkDirection direction)
        {
            List<ElementId> visited = new List<ElementId>();
            PlumbingTreeElement te = new PlumbingTreeElement(eSystem);
            BuildLine(te, visited, direction);
            return te;
        }

        /// <summary>
        /// Walks against the flow from an element, pointing toward the source, and records the in
        /// and out connectors that UpdatePressureDrop needs. As in the tree walks, an empty flow
        /// setting does not stop the walk.
        /// </summary>
        bool BuildLine(PlumbingTreeElement e, List<ElementId> visited, TreeWalkDirection direction)
        {
            if (visited.Contains(e.Id))
            {
                return false;
            }

            Parameter param;

            string flowConfig = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_SYSTEM_FLOW_CONFIGURATION_PARAM)?.AsString();
            if (!string.IsNullOrEmpty(flowConfig))
            {
                if (flowConfig.IndexOf(direction.GetDirection()) < 0)
                    return false;
            }

            ConnectorManager mgr = null;

            visited.Add(e.Id);

            if (e.Element is MEPCurve)
            {
                mgr = (e.Element as MEPCurve).ConnectorManager;
            }

            if (e.Element is FamilyInstance)
            {
                mgr = (e.Element as FamilyInstance).MEPModel.ConnectorManager;
            }

            if (mgr == null)
            {
                return false;
            }

            param = ParameterUtilsAc.GetParameter(e.Element, GlobalRadiatorParameters.PressureDrop_ParameterName);
            if (param != null)
            {
                e.PressureDrop = param.AsDouble();
            }

            // Velocity is read here so that CalculateSupplyLine and CalculateReturnLine can hand
            // it on to nodes that have none.
            param = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            if (param != null)
            {
                e.Velocity = param.AsDouble();
            }

            foreach (Connector c in mgr.Connectors)
            {
                if (c.ConnectorType != ConnectorType.Logical)
                {
                    if (c.Domain == Domain.DomainPiping)
                    {
                        // In a supply line, this element's inflow connector is its ConnectorIn and
                        // the upstream neighbour's linked connector is that neighbour's
                        // ConnectorOut; a return line swaps the two roles. The starting element
                        // never gets its other connector, so UpdatePressureDrop, which needs both,
                        // leaves its drop unchanged.
                        if (c.Direction == direction.GetFlowIn())
                        {
                            if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                            {
                                e.ConnectorIn = c;
                            }
                            else
                            {
                                e.ConnectorOut = c;
                            }
                            foreach (Connector c2 in c.AllRefs)
                            {
                                if (c2.ConnectorType != ConnectorType.Logical)
                                {
                                    if (c2.Domain == Domain.DomainPiping)
                                    {
                                        if (c2.Direction == direction.GetFlowOut())
                                        {
                                            PlumbingTreeElement e2 = new PlumbingTreeElement(c2.Owner);
                                            if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                                            {
                                                e2.ConnectorOut = c2;
                                            }
                                            else
                                            {
                                                e2.ConnectorIn = c2;
                                            }
                                            // Each accepted upstream element becomes a child, so
                                            // Childs[0] is the first path found; the line
                                            // calculations follow only that one.
                                            if (BuildLine(e2, visited, direction))
                                            {
                                                e.AddChild(e2);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills in a line from the top and sums it from the bottom. A node without velocity takes
        /// its parent's, which was set one call earlier. A node without a pressure drop gets one
        /// from UpdatePressureDrop. The first child is handled recursively before
        /// UpdateTotalLineDrop sums the chain below this node, so every drop it adds has already
        /// been computed.
        /// </summary>
        public void CalculateSupplyLine(PlumbingTreeElement te, bool stop)
        {
            if (te.Velocity == 0 && te.Parent != null)
            {
                te.Velocity = te.Parent.Velocity;
            }
            if (te.PressureDrop == 0)
            {
                UpdatePressureDrop(te);
            }
            if (te.Childs.Count > 0)
            {
                CalculateSupplyLine(te.Childs[0], stop);
            }
            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// Differs from the supply version only in where velocity comes from: a node without one
        /// takes the first non-zero velocity further along the first-child chain, or the value of
        /// the chain's last node, which may be zero, if none is found.
        /// </summary>
        public void CalculateReturnLine(PlumbingTreeElement te, bool stop)
        {
            if (te.Velocity == 0)
            {
                PlumbingTreeElement branch = te;
                while (branch.Velocity == 0)
                {
                    if (branch.Childs.Count > 0)
                    {
                        branch = branch.Childs[0];
                    }
                    else
                    {
                        break;
                    }
                }
                te.Velocity = branch.Velocity;
            }
            if (te.PressureDrop == 0)
            {
                UpdatePressureDrop(te);
            }
            if (te.Childs.Count > 0)
            {
                CalculateReturnLine(te.Childs[0], stop);
            }
            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// Sums PressureDrop along the first-child chain below te, not counting te itself. With
        /// stop set, the sum ends before the first node that carries PressureDropB. Example: te
        /// followed by 2, then 3 with the parameter, then 4 gives 9 without stop and 2 with it.
        /// </summary>
        public void UpdateTotalLineDrop(PlumbingTreeElement te, bool stop)
        {
            PlumbingTreeElement branch = te;
            double dropValue = 0;
            while (branch.Childs.Count > 0)
            {
                branch = branch.Childs[0];
                if (stop && branch.Element != null && ParameterUtilsAc.GetParameter(branch.Element, GlobalRadiatorParameters.PressureDropB_ParameterName) != null)
                {
                    break;
                }
                dropValue += branch.PressureDrop;
            }
            te.TotalLineDrop = dropValue;
        }

        /// <summary>
        /// Computes a fitting's local loss as coefficient × velocity² / 2 × density, in pascals,
        /// converted to the API's internal units. Only a mechanical fitting with both connectors
        /// set gets a new value; other elements keep theirs. A fitting whose part type or tee
        /// layout has no coefficient gets zero. Example: 0.35 at 1 m/s and 1000 kg/m³ gives 175 Pa.
        /// </summary>
        public void UpdatePressureDrop(PlumbingTreeElement te)
        {
            FamilyInstance instance = te.Element as FamilyInstance;

            if (te.ConnectorIn != null && te.ConnectorOut != null)
            {
                if (instance != null)
                {
                    MechanicalFitting fitting = instance.MEPModel as MechanicalFitting;

                    PipingSystem pipeSystem;

                    if (te.ConnectorIn != null)
                    {
                        pipeSystem = te.ConnectorIn.MEPSystem as PipingSystem;
                    }
                    else
                    {
                        pipeSystem = te.ConnectorOut.MEPSystem as PipingSystem;
                    }
                    double koefLoss = 0;

                    if (fitting != null)
                    {
                        if (fitting.PartType == Autodesk.Revit.DB.PartType.Elbow)
                        {
                            Parameter param = ParameterUtilsAc.GetParameter(instance, GlobalRadiatorParameters.CenterRadius_ParameterName);
                            Parameter paramDiametr = ParameterUtilsAc.GetParameter(instance, GlobalRadiatorParameters.NominalDiameter_ParameterName);
                            if (param != null && paramDiametr != null)
                            {
                                // The radius to diameter ratio is scaled by ten and truncated.
                                // Example: 20 over 25 gives 8, which falls in the 0.35 band. At
                                // exactly 7 the second test overrides the first, so the result is
                                // 0.35.
                                int n = (int)(param.AsDouble() / paramDiametr.AsDouble() * 10);

                                if (n <= 7)
                                {
                                    koefLoss = 1;
                                }
                                if (n >= 7 && n < 15)
                                {
                                    koefLoss = 0.35;
                                }
                                if (n >= 15 && n < 25)
                                {
                                    koefLoss = 0.2;
                                }
                                if (n >= 25)
                                {
                                    koefLoss = 0.15;
                                }
                            }
                            else
                            {
                                koefLoss = 0.7;
                            }
                        }

                        if (fitting.PartType == Autodesk.Revit.DB.PartType.Transition)
                        {
                            if (te.ConnectorOut.Radius < te.ConnectorIn.Radius)
                            {
                                koefLoss = 0.5; // сужение
                            }
                            else
                            {
                                koefLoss = 1; // расширение
                            }
                        }

                        if (fitting.PartType == Autodesk.Revit.DB.PartType.Tee)
                        {
                            int cIn = 0; // кол-во вх. патрубков
                            int cOut = 0; // кол-во вых. патрубков
                            // Angles are scaled by 100 and truncated, so 157 matches any angle
                            // from 1.57 up to just under 1.58, and 0 matches anything strictly
                            // between -0.01 and 0.01.
                            int tIn = (int)(te.ConnectorIn.Angle * 100);
                            int tOut = (int)(te.ConnectorOut.Angle * 100);

                            Parameter param = ParameterUtilsAc.GetParameter(instance, GlobalRadiatorParameters.CenterRadius_ParameterName);
                            Parameter paramDiametr = ParameterUtilsAc.GetParameter(instance, GlobalRadiatorParameters.NominalDiameter_ParameterName);

                            // cIn and cOut count the fitting's piping connectors by flow
                            // direction, whatever their connector type.
                            foreach (Connector c in fitting.ConnectorManager.Connectors)
                            {
                                if (c.Domain == Domain.DomainPiping)
                                {
                                    if (c.Direction == FlowDirectionType.In)
                                    {
                                        cIn++;
                                    }
                                    if (c.Direction == FlowDirectionType.Out)
                                    {
                                        cOut++;
                                    }
                                }
                            }

                            // One coefficient table applies when the fitting has both the radius
                            // and the diameter parameters, another when it does not; a layout that
                            // matches no test leaves the coefficient at zero, so the drop comes
                            // out zero.
                            if (param != null && paramDiametr != null)
                            {
                                if (cIn == 1 && cOut == 2 && tIn == 0 && tOut == 157)
                                {
                                    koefLoss = 1.9;
                                }
                                if (cIn == 2 && cOut == 1 && tIn == 157 && tOut == 0)
                                {
                                    koefLoss = 0.4;
                                }
                                if (cIn == 1 && cOut == 2 && tIn == 0 && tOut == 0)
                                {
                                    koefLoss = 0.3;
                                }
                                if (cIn == 2 && cOut == 1 && tIn == 0 && tOut == 0)
                                {
                                    koefLoss = 0.2;
                                }
                            }
                            else
                            {
                                if (cIn == 1 && cOut == 2 && tIn == 0 && tOut == 157)
                                {
                                    koefLoss = 1.3;
                                }
                                if (cIn == 2 && cOut == 1 && tIn == 157 && tOut == 0)
                                {
                                    koefLoss = 0.9;
                                }
                                if (cIn == 1 && cOut == 2 && tIn == 0 && tOut == 0)
                                {
                                    koefLoss = 0.3;
                                }
                                if (cIn == 2 && cOut == 1 && tIn == 0 && tOut == 0)
                                {
                                    koefLoss = 0.6;
                                }
                                if (cIn == 2 && cOut == 1 && tIn == 0 && tOut == 157)
                                {
                                    koefLoss = 3;
                                }
                                if (cIn == 1 && cOut == 2 && tIn == 157 && tOut == 0)
                                {
                                    koefLoss = 1.5;
                                }
                            }

                        }

                        // Density is read only when the parameter stores a double, and a failed
                        // conversion falls back to zero, which also makes the drop zero.
                        Parameter paramDensity = ParameterUtilsAc.GetParameter(pipeSystem, BuiltInParameter.RBS_PIPE_FLUID_DENSITY_PARAM);
                        double density = 0;
                        if (paramDensity != null && paramDensity.StorageType == StorageType.Double)
                        {
                            density = paramDensity.AsDouble();
                        }
                        try
                        {
                            density = UT.UnitsFromApiConversionExtensionMethods.DUT_KILOGRAMS_PER_CUBIC_METER_FromApi(density);
                        }
                        catch
                        {
                            density = 0;
                        }
                        double velocity = UT.UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);

                        double pressure = koefLoss * Math.Pow(velocity, 2) / 2 * density;

                        te.PressureDrop = UT.UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(pressure);
                    }
                }
            }
        }
    }
}
