/*
 * Balances a pipe network by giving circuits equal pressure drop: the balancing value
 * PressureDropB is set so that every circuit's total reaches that of the worst one.
 * BuildBalancingTrees walks Revit connectors from a supply and a return element into two trees. It
 * records every reached element and the elements left without children, splices out interior
 * elements lacking PressureDropB, and fills line drops. Line drops come from BuildLine and the
 * Calculate*Line methods, which walk the other way along first children and price fittings in
 * UpdatePressureDrop. BalanceCircuits or BalanceSystem then compare summed drops and write the
 * difference as PressureDropB to both the tree nodes and the Revit parameters. The trees and leaf
 * maps live in fields, so BuildBalancingTrees must run before the balancing methods or tree
 * getters are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using JalmeNia.ElementUtils;
using JalmeNia.Revit.UnitUtilities;
using JalmeNia.Revit.RHeating.FamilyData;

namespace JalmeNia.Revit.RHeating.Balance
{
// -------------------------------------------------------------------------------------------------------------------
public class Balancer
{
	/// <summary>
	/// Roots of the two trees built by BuildBalancingTrees; null until it runs.
	/// </summary>
	private TreeElement teSupply;
	private TreeElement teReturn;
	/// <summary>
	/// Every element reached in each walk, in visit order, including ones later spliced out of the
	/// tree.
	/// </summary>
	private List<TreeElement> elementsSupply;
	private List<TreeElement> elementsReturn;
	/// <summary>
	/// Elements that got no child during BuildTree, keyed by ElementId; the same id is looked up in
	/// the opposite map, so a terminal is expected to be a leaf in both trees.
	/// </summary>
	private Dictionary<ElementId,TreeElement> leavesSupply;
	private Dictionary<ElementId,TreeElement> leavesReturn;

	public TreeElement GetBalanceTreeReturn()
	{
		return teReturn;
	}

	public TreeElement GetBalanceTreeSuply()
	{
		return teSupply;
	}

	/// <summary>
	/// Each supply leaf and the return leaf with the same id form one circuit; every circuit gets
	/// PressureDropB equal to the worst circuit minus its own, then sibling groups are trimmed by
	/// BalanceSet. The dictionary indexer throws if a supply leaf has no return leaf with the same
	/// id.
	/// </summary>
	public void BalanceCircuits()
	{
		List<TreeElement> lStSupply;
		List<TreeElement> lStReturn; 
		double fMaxPressureDrop;
		Dictionary<ElementId,List<TreeElement>> dRootsSply;
		Dictionary<ElementId,List<TreeElement>> dRootsRtrn;

		lStSupply= new List<TreeElement>();
		lStReturn= new List<TreeElement>();
		// Leaf line drops are recomputed with stop false, so each covers the whole first-child
		// line, not just up to the next PressureDropB element.
		lStSupply.AddRange(leavesSupply.Values);
		SetLineDrop(lStSupply,new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
		lStReturn.AddRange(leavesReturn.Values);
		SetLineDrop(lStReturn,new TreeWalkDirection(TreeWalkDirection.Direction.Return));

		// Circuits of 900, 600 and 750 give a maximum of 900 here and PressureDropB of 0, 300 and
		// 150 below; the worst circuit gets zero.
		fMaxPressureDrop= 0;
		foreach (TreeElement te1 in leavesSupply.Values)
		{
			TreeElement te2;
			double fPd;

			te2= leavesReturn[te1.Id];
			// A circuit sums the supply leaf's own drop and both line drops; the return leaf's own
			// PressureDrop is not added.
			fPd= te1.PressureDrop+te1.TotalLineDrop+te2.TotalLineDrop;
			if (fMaxPressureDrop<fPd)
			{
				fMaxPressureDrop= fPd;
			}
		}

		foreach (TreeElement te1 in leavesSupply.Values)
		{
			TreeElement te2;
			double fPd;
			Parameter p1;
			Parameter p2;

			te2= leavesReturn[te1.Id];
			p1= te1.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName);
			p2= te2.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName);
			fPd= te1.PressureDrop+te1.TotalLineDrop+te2.TotalLineDrop;
			te1.PressureDropB= fMaxPressureDrop-fPd;
			te2.PressureDropB= fMaxPressureDrop-fPd;
			// Optimized is reset so the grouping pass below can trim both leaves.
			te1.Balanced= true;
			te2.Balanced= true;
			te1.Optimized= false;
			te2.Optimized= false;
			if (p1!=null)
			{
				p1.Set(fMaxPressureDrop-fPd);
				p2.Set(fMaxPressureDrop-fPd);
			}
		}
		// Leaves are grouped by parent id in each tree, so each list holds siblings sharing one
		// branch node.
		dRootsSply= new Dictionary<ElementId, List<TreeElement>>();
		foreach (TreeElement te1 in leavesSupply.Values)
		{
			TreeElement te2;

			te2= te1.Parent;
			if (!dRootsSply.ContainsKey(te2.Id))
			{
				dRootsSply.Add(te2.Id,new List<TreeElement>());
			}
			dRootsSply[te2.Id].Add(te1);
		}
		dRootsRtrn= new Dictionary<ElementId, List<TreeElement>>();
		foreach (TreeElement te1 in leavesReturn.Values)
		{
			TreeElement te2;

			te2= te1.Parent;
			if (!dRootsRtrn.ContainsKey(te2.Id))
			{
				dRootsRtrn.Add(te2.Id,new List<TreeElement>());
			}
			dRootsRtrn[te2.Id].Add(te1);
		}

		// Only the smaller of the supply and return sibling groups goes to BalanceSet, the return
		// group on equal counts; e.g. 3 supply siblings and 2 return siblings trim the return
		// pair. BalanceSet sets Optimized, so circuits in a trimmed group are skipped afterwards.
		foreach (TreeElement te1 in leavesSupply.Values)
		{
			List<TreeElement> lste1;
			TreeElement te2;
			List<TreeElement> lste2;

			lste1= dRootsSply[te1.Parent.Id];
			te2= leavesReturn[te1.Id];
			lste2= dRootsRtrn[te2.Parent.Id];
			if ((!te1.Optimized)&&(!te2.Optimized))
			{
				if (lste1.Count<lste2.Count)
				{
					BalanceSet(lste1);
				}
				else
				{
					BalanceSet(lste2);
				}
			}
		}
	}

	/// <summary>
	/// Lowers every member of one set by the smallest PressureDropB in it and moves that amount
	/// onto the shared parent, so at least one member ends at zero. Example: members at 300 and 500
	/// become 0 and 200, and the parent takes 300. Requires a non-empty set; a member or parent
	/// without the PressureDropB parameter gets no value written.
	/// </summary>
	private void BalanceSet(List<TreeElement> set)
	{
		double fMin= double.MaxValue;
		// The first member's parent stands for the whole set, which holds because sets come from
		// grouping by parent.
		TreeElement commonNode= set[0].Parent;
		Parameter pb;

		foreach (TreeElement te1 in set)
		{
			if (te1.PressureDropB<fMin)
			{
				fMin= te1.PressureDropB;
			}
		}
		foreach (TreeElement te1 in set)
		{
			Parameter p1;

			p1= te1.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName);
			te1.PressureDropB-= fMin;
			if (p1!=null)
			{
				p1.Set(te1.PressureDropB);
			}
			te1.Optimized= true;
		}
		pb= commonNode.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName);
		commonNode.Balanced= true;
		commonNode.PressureDropB= fMin;
		if (pb!=null)
		{
			pb.Set(fMin);
		}
	}

	/// <summary>
	/// Builds one tree from eSystem and fills each node's line drop along the full line; it uses
	/// its own visited list and leaf map and leaves the Balancer fields untouched.
	/// </summary>
	public TreeElement BuildLineTree(Element eSystem,TreeWalkDirection.Direction direction)
	{
		List<ElementId> lIds;
		Dictionary<ElementId,TreeElement> dLeaves;
		TreeElement toptree;
		List<TreeElement> lElements;

		lIds= new List<ElementId>();
		dLeaves= new Dictionary<ElementId, TreeElement>();
		toptree= new TreeElement(eSystem);
		lElements= new List<TreeElement>();
		BuildTree(new TreeWalkDirection(direction),toptree,lIds,lElements,dLeaves);
		SetLineDrop(lElements,new TreeWalkDirection(direction));
		return toptree;
	}

	/// <summary>
	/// Resets all six fields, builds both trees, splices out elements lacking PressureDropB, and
	/// gives each PressureDropB element a line drop that stops at the next such element.
	/// </summary>
	public void BuildBalancingTrees(Element eSupply, Element eReturn)
	{
		List<ElementId> lIds;

		elementsSupply= new List<TreeElement>();
		elementsReturn= new List<TreeElement>();
		leavesSupply= new Dictionary<ElementId, TreeElement>();
		leavesReturn= new Dictionary<ElementId, TreeElement>();
		lIds= new List<ElementId>();
		teSupply= new TreeElement(eSupply);
		teReturn= new TreeElement(eReturn);
		BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Supply),teSupply,lIds,elementsSupply,leavesSupply);
		// Clearing visited lets an element met in the supply walk appear again in the return walk,
		// which is what makes a terminal a leaf in both maps.
		lIds.Clear();
		BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Return),teReturn,lIds,elementsReturn,leavesReturn);

		BuildBalancingTree(elementsSupply);
		BuildBalancingTree(elementsReturn);

		SetLineDropBalanced(elementsSupply,new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
		SetLineDropBalanced(elementsReturn,new TreeWalkDirection(TreeWalkDirection.Direction.Return));
	}

	/// <summary>
	/// Only elements carrying PressureDropB get a line drop; stop true makes UpdateTotalLineDrop
	/// sum just the nodes before the next PressureDropB element, one section. Other elements keep
	/// their previous TotalLineDrop.
	/// </summary>
	public void SetLineDropBalanced(List<TreeElement> elements, TreeWalkDirection direction)
    {
		foreach (TreeElement te in elements)
		{
			if (te.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName)!=null)
			{
				TreeElement te2;

				te2= BuildLine(te.Element,direction);
				if (direction.WalkDirection==TreeWalkDirection.Direction.Supply)
				{
					CalculateSupplyLine(te2,true);
				}
				else
				{
					CalculateReturnLine(te2,true);
				}
				te.TotalLineDrop= te2.TotalLineDrop;
			}
		}
	}

	/// <summary>
	/// For each element, builds the line BuildLine walks from it and sums the whole first-child
	/// chain. An element whose line root got no connector, because BuildLine rejected it or found
	/// no matching piping connector, keeps its previous TotalLineDrop.
	/// </summary>
	public void SetLineDrop(List<TreeElement> elements, TreeWalkDirection direction)
    {
		foreach (TreeElement te in elements)
		{
			TreeElement te2;

			te2= BuildLine(te.Element,direction);
			if ((te2.ConnectorIn!=null)||(te2.ConnectorOut!=null))
			{
				if (direction.WalkDirection==TreeWalkDirection.Direction.Supply)
				{
					CalculateSupplyLine(te2, false);
				}
				else
				{
					CalculateReturnLine(te2, false);
				}
				te.TotalLineDrop= te2.TotalLineDrop;
			}
		}
	}

	/// <summary>
	/// Repeats per-level balancing of both trees up to 10 times, stopping once both report success;
	/// each pass marks more nodes balanced so a failed level can succeed later. The return tree is
	/// walked even when the supply pass failed.
	/// </summary>
	public void BalanceSystem()
	{
		bool balanced;

		balanced= false;
		for (int i = 0; (!balanced)&&(i<10); i++)
		{
			balanced= BalanceSystem(teSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
			balanced&= BalanceSystem(teReturn,new TreeWalkDirection(TreeWalkDirection.Direction.Return));
		}
	}

	/// <summary>
	/// Balances tree's children bottom-up: unbalanced children are handled first, and any failure
	/// from them is returned at once without touching this level.
	/// </summary>
	private bool BalanceSystem(TreeElement tree,TreeWalkDirection direction)
	{
		double fMaxPressureDrop;
		ElementId commonId;
		bool ret;

		ret= true;
		// The level is done once every child is balanced; a child already balanced is not walked
		// again, and its unbalanced siblings still are.
		if (tree.Childs.TrueForAll(te1 => te1.Balanced))
		{
			return true;
		}
		foreach (TreeElement te1 in tree.Childs)
		{
			if (te1.Balanced)
			{
				continue;
			}
			ret&= BalanceSystem(te1,direction);
		}
		if (!ret)
		{
			return ret;
		}
		// A single child, or none, has nothing to balance against, so it is marked balanced with
		// PressureDropB left as it was.
		if (tree.Childs.Count<2)
		{
			foreach (TreeElement te1 in tree.Childs)
			{
				te1.Balanced= true;
				SetLeavesBalanced(te1);
			}
			return true;
		}
		// Each child's resistance is its own PressureDrop, its line drop and the section drop to
		// the next unbalanced node; all children must reach the same such node or the level is
		// left for a later pass.
		fMaxPressureDrop= 0;
		commonId= null;
		foreach (TreeElement te in tree.Childs)
		{
			GetSectionResult gsr;
			double fpressudr;

			gsr= GetSectionPressureDrop(te,direction);
			fpressudr= te.PressureDrop+te.TotalLineDrop+gsr.sectionDrop;
			if (commonId==null)
			{
				commonId= gsr.lastId;
			}
			else
			{
				if (commonId!=gsr.lastId)
				{
					return false;
				}
			}
			if (fpressudr>fMaxPressureDrop)
			{
				fMaxPressureDrop= fpressudr;
			}
		}
		// Example: children at 400 and 250 get PressureDropB 0 and 150, so both paths to the
		// common node sum to 400.
		foreach (TreeElement te in tree.Childs)
		{
			Parameter p;
			GetSectionResult gsr;
			double fpressudr;

			p= te.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName);
			gsr= GetSectionPressureDrop(te,direction);
			fpressudr= te.PressureDrop+te.TotalLineDrop+gsr.sectionDrop;
			// A leaf without PressureDropB, which BuildBalancingTree keeps, gets no value written.
			if (p!=null)
			{
				p.Set(fMaxPressureDrop-fpressudr);
			}
			te.PressureDropB= fMaxPressureDrop-fpressudr;
			te.Balanced= true;
			SetLeavesBalanced(te);
		}
		return true;
	}

	/// <summary>
	/// Marks the entries with this id in both leaf maps, so a terminal balanced in one tree counts
	/// as balanced when GetSectionPressureDrop crosses into the other tree.
	/// </summary>
	private void SetLeavesBalanced(TreeElement e)
	{
		if (leavesSupply.ContainsKey(e.Id))
		{
			leavesSupply[e.Id].Balanced= true;
		}
		if (leavesReturn.ContainsKey(e.Id))
		{
			leavesReturn[e.Id].Balanced= true;
		}
	}

	/// <summary>
	/// Sums drops from e to the first unbalanced node: down e's first-child chain, then from the
	/// leaf across to the same-id leaf of the other tree and up its parents. Every node passed adds
	/// TotalLineDrop and balanced ones also TotalPressureDrop; the stopping node adds only its line
	/// drop and its id is returned, or the other tree's root id if none is found.
	/// </summary>
	private GetSectionResult GetSectionPressureDrop(TreeElement e,TreeWalkDirection direction)
	{
		TreeElement te;
		double fPressureDrop;
		TreeElement te2;

		te= e;
		fPressureDrop= 0;
		while (te.Childs.Count>0)
		{
			te= te.Childs[0];
			fPressureDrop+= te.TotalLineDrop;

			if (!te.Balanced)
			{
				return new GetSectionResult(te.Id,fPressureDrop);
			}
			fPressureDrop+= te.TotalPressureDrop;
		}
		// Reaching here means the whole first-child chain was balanced and te is a leaf, whose
		// entry in the opposite map must exist.
		if (direction.WalkDirection==TreeWalkDirection.Direction.Supply)
		{
			te= leavesReturn[te.Id];
		}
		else
		{
			te= leavesSupply[te.Id];
		}
		// The opposite leaf adds only its line drop; its balanced flag is not checked.
		fPressureDrop+= te.TotalLineDrop;
		te= te.Parent;
		te2= te;
		while (te!=null)
		{
			fPressureDrop+= te.TotalLineDrop;

			if (!te.Balanced)
			{
				return new GetSectionResult(te.Id,fPressureDrop);
			}
			fPressureDrop+= te.TotalPressureDrop;
			te2= te;
			te= te.Parent;
		}
		return new GetSectionResult(te2.Id,fPressureDrop);
	}

	/// <summary>
	/// Interior elements without PressureDropB are spliced out by attaching their children to their
	/// parent, leaving adjustable elements between root and leaves. Every element lacking the
	/// parameter is flagged balanced, spliced or not, so the balancing walks pass over it.
	/// </summary>
	private void BuildBalancingTree(List<TreeElement> elements)
	{
		//---------------------------------------------------------------------------------------------
		// Remove nondynamic adjustable pipes
		//---------------------------------------------------------------------------------------------
		foreach (TreeElement te in elements)
		{
			if (te.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName)==null)
			{
				if ((te.Parent!=null)&&(te.Childs.Count>0))
				{
					te.Parent.RemoveChild(te);
					foreach (TreeElement te2 in te.Childs)
					{
						te.Parent.AddChild(te2);
					}
				}
				te.Balanced= true;
			}
		}
		return;
	}

    /// <summary>
    /// Pairs the id where a section walk stopped with the drop summed on the way; BalanceSystem
    /// compares these ids across siblings.
    /// </summary>
    private class GetSectionResult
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
    /// Recursive walk from e along outgoing piping connectors to the connected elements' incoming
    /// connectors, filling elements and leaves. Returns false, so the caller drops the node, when e
    /// was visited, its flow-direction text names another direction, or it has no connector
    /// manager; visited is set before the connector check, so such an element is never retried.
    /// </summary>
    private bool BuildTree(TreeWalkDirection d, TreeElement e, 
           List<ElementId> visited, 
		   List<TreeElement> elements, 
		   Dictionary<ElementId,TreeElement> leaves)
    {
        if (visited.Contains(e.Id))
        {
            return false;
        }
		Parameter p;

		p= e.Element.GetParameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM);
		if (p!=null)
		{
			string s1;

			s1= p.AsString();
			// An empty or missing flow-direction value accepts the element in either walk.
			if ((!string.IsNullOrEmpty(s1))&&(s1.IndexOf(d.GetDirection())<0))
			{
				return false;
			}
		}
        ConnectorManager cm= null;
        visited.Add(e.Id);
        if (e.Element is MEPCurve)
        {
            MEPCurve m= (MEPCurve)e.Element;
            cm = m.ConnectorManager;
        }
        if (e.Element is FamilyInstance)
        {
            FamilyInstance ff= (FamilyInstance)e.Element;
            cm = (ff.MEPModel).ConnectorManager;            
        }
        if (cm == null)
        {
            return false;
        }
		p= e.Element.GetParameter(GlobalRadiatorParameters.PressureDrop_ParameterName);
		if (p!=null)
		{
			e.PressureDrop= p.AsDouble();
		}
		// Every accepted element starts as a leaf and is removed from leaves once one of its
		// connections yields a child.
		elements.Add(e);
		leaves.Add(e.Id,e);
		foreach (Connector c in cm.Connectors)
		{
			if (c.ConnectorType!=ConnectorType.Logical)
			{
				if (c.Domain==Domain.DomainPiping)
				{
					if (c.Direction==d.GetFlowOut())
					{
						foreach (Connector c2 in c.AllRefs)
						{
							if (c2.ConnectorType!=ConnectorType.Logical)
							{
								if (c2.Direction==d.GetFlowIn())
								{
									TreeElement te2= new TreeElement(c2.Owner);
									if (BuildTree(d,te2,visited,elements, leaves))
									{
										e.AddChild(te2);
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
	/// Builds a separate tree from eSystem, walking against the connector direction BuildTree
	/// follows and recording the connectors and velocity the loss calculation needs; a fresh
	/// visited list keeps each call independent.
	/// </summary>
	public TreeElement BuildLine(Element eSystem,TreeWalkDirection direction)
	{
        List<ElementId> lIds;
		TreeElement toptree;

		lIds= new List<ElementId>();
		toptree = new TreeElement(eSystem);
		BuildLine(toptree,lIds,direction);
        return (toptree);
	}

    /// <summary>
    /// Each node stores its matching connector on its own side, and a child gets the connector it
    /// was reached through on the other side. So a node reached from a parent that also has a
    /// matching connector ends with both set, while the root gets only one and UpdatePressureDrop
    /// skips it.
    /// </summary>
    private bool BuildLine(TreeElement e, 
           List<ElementId> visited, 
		   TreeWalkDirection direction)
    {
        if (visited.Contains(e.Id))
        {
            return false;
        }
		Parameter p1;

		p1= e.Element.GetParameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM);
		string s1;

		s1= p1.AsString();
		if ((!string.IsNullOrEmpty(s1))&&(s1.IndexOf(direction.GetDirection())<0))
		{
			return false;
		}
        ConnectorManager cm = null;
        visited.Add(e.Id);
        if (e.Element is MEPCurve)
        {
            MEPCurve m= (MEPCurve)e.Element;
            cm = m.ConnectorManager;
        }
        if (e.Element is FamilyInstance)
        {
            FamilyInstance ff= (FamilyInstance)e.Element;
            cm = (ff.MEPModel).ConnectorManager;            
        }
        if (cm == null)
        {
            return false;
        }
		p1= e.Element.GetParameter(GlobalRadiatorParameters.PressureDrop_ParameterName);
		if (p1!=null)
		{
			e.PressureDrop= p1.AsDouble();
		}
		p1= e.Element.GetParameter(BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
		if (p1!=null)
		{
			e.Velocity= p1.AsDouble();
		}
		foreach (Connector c in cm.Connectors)
		{
			if (c.ConnectorType!=ConnectorType.Logical)
			{
				if (c.Domain==Domain.DomainPiping)
				{
					if (c.Direction==direction.GetFlowIn())
					{
						if (direction.WalkDirection==TreeWalkDirection.Direction.Supply)
						{
							e.ConnectorIn= c;
						}
						else
						{
							e.ConnectorOut= c;
						}
						foreach (Connector c2 in c.AllRefs)
						{
							if (c2.ConnectorType!=ConnectorType.Logical)
							{
								if (c2.Domain==Domain.DomainPiping)
								{
									if (c2.Direction==direction.GetFlowOut())
									{
										TreeElement te2= new TreeElement(c2.Owner);
										if (direction.WalkDirection==TreeWalkDirection.Direction.Supply)
										{
											te2.ConnectorOut= c2;
										}
										else
										{
											te2.ConnectorIn= c2;
										}
										if (BuildLine(te2,visited,direction))
										{
											e.AddChild(te2);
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
	/// Follows the first-child chain only: a zero velocity takes the parent's, already filled on
	/// the way down, and a zero PressureDrop is priced by UpdatePressureDrop. After the recursion
	/// returns, TotalLineDrop sums the already priced nodes below.
	/// </summary>
	public void CalculateSupplyLine(TreeElement te, bool stop)
	{
		// Calculate Pressure Drop for this element
		if ((te.Velocity==0)&&(te.Parent!=null))
		{
			te.Velocity= te.Parent.Velocity;
		}
		if (te.PressureDrop==0)
		{
			UpdatePressureDrop(te);
		}
		if (te.Childs.Count>0)
		{
			CalculateSupplyLine(te.Childs[0], stop);
		}
		UpdateTotalLineDrop(te, stop);
	}

	/// <summary>
	/// Same as the supply version, except a zero velocity is taken from the first node further down
	/// the first-child chain that has one, or stays zero if none does.
	/// </summary>
	public void CalculateReturnLine(TreeElement te, bool stop)
	{
		// Calculate Pressure Drop for this element
		if (te.Velocity==0)
		{
			TreeElement te2;
			for (te2= te; te2.Velocity==0;te2= te2.Childs[0])
			{
				if (te2.Childs.Count<=0)
				{
					break;
				}
			}
			te.Velocity= te2.Velocity;
		}
		if (te.PressureDrop==0)
		{
			UpdatePressureDrop(te);
		}
		if (te.Childs.Count>0)
		{
			CalculateReturnLine(te.Childs[0], stop);
		}
		UpdateTotalLineDrop(te, stop);
	}

	/// <summary>
	/// Sums PressureDrop of nodes below te on its first-child chain, te excluded; with stop true
	/// the sum ends before the first node carrying PressureDropB. Example: below te a pipe 20,
	/// elbow 15, valve with PressureDropB, pipe 30 give 35 with stop and 65 without.
	/// </summary>
	public void UpdateTotalLineDrop(TreeElement te, bool stop)
	{
		TreeElement te2;
		double fLineDrop;

		te2= te;
		fLineDrop= 0;
		while (te2.Childs.Count>0)
		{
			te2= te2.Childs[0];
			if (stop && (te2.Element!=null) && (te2.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName)!=null))
			{
				break;
			}
			fLineDrop+= te2.PressureDrop;
		}
		te.TotalLineDrop= fLineDrop;
	}

	/// <summary>
	/// Prices one mechanical fitting as a local loss: the coefficient times velocity squared over
	/// two times density, in pascals, converted back to Revit units. Nodes missing either connector
	/// and non-fittings keep their drop; other part types get a zero coefficient and so a zero
	/// drop.
	/// </summary>
	public void UpdatePressureDrop(TreeElement te)
	{
		FamilyInstance fi;
		MechanicalFitting mf;

		fi= te.Element as FamilyInstance;
		if ((te.ConnectorIn==null)||(te.ConnectorOut==null))
		{
			return;
		}
		if (fi!=null)
		{
			mf= fi.MEPModel as MechanicalFitting;
			PipingSystem ps= null;

			if (te.ConnectorIn!=null)
			{
				ps= te.ConnectorIn.MEPSystem as PipingSystem;
			}
			else
			{
				ps= te.ConnectorOut.MEPSystem as PipingSystem;
			}
			double dLoss= 0;
			if (mf!=null)
			{
				if (mf.PartType==PartType.Elbow)
				{
					Parameter p1;
					Parameter p2;

					p1= fi.GetParameter(GlobalRadiatorParameters.CenterRadius_ParameterName);
					p2= fi.GetParameter(GlobalRadiatorParameters.NominalDiameter_ParameterName);
					if ((p1!=null)&&(p2!=null))
					{
						int dProportion;

						// The bend radius over the diameter, truncated to an int: a ratio of 0.79
						// gives 7 and falls in the first band. The value 7 matches both the first
						// and the second test, and the later 0.35 wins.
						dProportion= (int)(p1.AsDouble()/p2.AsDouble()*10.0);
						if (dProportion<=7)
						{
							dLoss= 1;
						}
						if ((dProportion>=7)&&(dProportion<15))
						{
							dLoss= 0.35;
						}
						if ((dProportion>=15)&&(dProportion<25))
						{
							dLoss= 0.2;
						}
						if (dProportion>=25)
						{
							dLoss= 0.15;
						}
					}
					else
					{
						dLoss= 0.7;
					}
				}
				// A transition whose outlet radius is smaller than its inlet's gets 0.5, any other
				// gets 1.
				if (mf.PartType==PartType.Transition)
				{
					if (te.ConnectorOut.Radius<te.ConnectorIn.Radius)
					{
						dLoss= 0.5;
					}
					else
					{
						dLoss= 1;
					}
				}
				// Tees are told apart by counts of incoming and outgoing piping connectors and by
				// the two line connectors' angles as truncated hundredths; an unmatched
				// combination keeps a zero coefficient. The coefficients differ depending on
				// whether both the center-radius and nominal-diameter parameters exist.
				if (mf.PartType==PartType.Tee)
				{
					int i1i;
					int i1o;
					int aci=(int)(te.ConnectorIn.Angle*100.0);
					int aco=(int)(te.ConnectorOut.Angle*100.0);
					Parameter p1;
					Parameter p2;

					i1i= 0;
					i1o= 0;
					foreach (Connector co in mf.ConnectorManager.Connectors)
					{
						if (co.Domain ==Domain.DomainPiping )
						{
							if (co.Direction==FlowDirectionType.In)
							{
								i1i++;
							}
							if (co.Direction==FlowDirectionType.Out)
							{
								i1o++;
							}
						}
					}
					p1= fi.GetParameter(GlobalRadiatorParameters.CenterRadius_ParameterName);
					p2= fi.GetParameter(GlobalRadiatorParameters.NominalDiameter_ParameterName);
					if ((p1!=null)&&(p2!=null))
					{
						if ((i1i==1)&&(i1o==2)&&(aci==0)&&(aco==157))
						{
							dLoss= 1.9;
						}
						if ((i1i==2)&&(i1o==1)&&(aci==157)&&(aco==0))
						{
							dLoss= 0.4;
						}
						if ((i1i==1)&&(i1o==2)&&(aci==0)&&(aco==0))
						{
							dLoss= 0.3;
						}
						if ((i1i==2)&&(i1o==1)&&(aci==0)&&(aco==0))
						{
							dLoss= 0.2;
						}
					}
					else
					{
						if ((i1i==1)&&(i1o==2)&&(aci==0)&&(aco==157))
						{
							dLoss= 1.3;
						}
						if ((i1i==2)&&(i1o==1)&&(aci==157)&&(aco==0))
						{
							dLoss= 0.9;
						}
						if ((i1i==1)&&(i1o==2)&&(aci==0)&&(aco==0))
						{
							dLoss= 0.3;
						}
						if ((i1i==2)&&(i1o==1)&&(aci==0)&&(aco==0))
						{
							dLoss= 0.6;
						}
						if ((i1i==2)&&(i1o==1)&&(aci==0)&&(aco==157))
						{
							dLoss= 3;
						}
						if ((i1i==1)&&(i1o==2)&&(aci==157)&&(aco==0))
						{
							dLoss= 1.5;
						}
					}
				}
				Parameter p;
				double density;

				p= ps.GetParameter(BuiltInParameter.RBS_PIPE_FLUID_DENSITY_PARAM);
				// A missing or non-double density, or a failed conversion, leaves density zero,
				// which makes the loss zero.
				density= 0;
				if ((p!=null)&&(p.StorageType==StorageType.Double))
				{
				    density= p.AsDouble();
				}
				try
				{
					density= density.DUT_KILOGRAMS_PER_CUBIC_METER_FromApi();
				}
				catch
				{
					density= 0;
				}
				double dVelocity= te.Velocity.DUT_METERS_PER_SECOND_FromApi();
				// Example: coefficient 0.35, 1 m/s and 1000 kg/m³ give 0.35 × 1 / 2 × 1000 = 175
				// Pa.
				double loss= dLoss*Math.Pow(dVelocity,2)/2*density;
				te.PressureDrop= loss.DUT_PASCALS_ToApi();
			}
		}
	}
}
}
