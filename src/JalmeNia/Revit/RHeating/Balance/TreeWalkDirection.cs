/*
 * Records whether a tree walk follows the supply or the return line. It translates that choice
 * into the direction text from the radiator parameters and into the Revit connector flow
 * directions to follow.
 */
using System.Windows.Forms;
using JalmeNia.Revit.Extentions;
using Autodesk.Revit.DB;
using JalmeNia.Revit.RHeating.FamilyData;

namespace JalmeNia.Revit.RHeating.Balance
{
    /// <summary>
    /// Class to save the walking direction and get parameter information on it
    /// </summary>
    public class TreeWalkDirection
    {
        /// <summary> Walking direction in the tree</summary>
        TreeWalkDirection.Direction direction;
        public enum Direction
        {
            Supply,
            Return
        };
        /// <summary> Tree walking direction</summary>
        public TreeWalkDirection.Direction WalkDirection
        {
            get { return direction; }
        }
        public TreeWalkDirection(TreeWalkDirection.Direction direction)
        {
            this.direction = direction;
        }
        /// <summary>
        /// Any value other than Supply, which here means Return, yields the return text.
        /// </summary>
        public string GetDirection()
        {
            if (direction == Direction.Supply)
                return GlobalRadiatorParameters.supplyDirection;
            else
                return GlobalRadiatorParameters.returnDirection;
        }
        /// <summary>
        /// Supply maps to Out and Return to In; GetFlowIn below is the exact mirror, so the two
        /// never return the same value for one walk.
        /// </summary>
        public FlowDirectionType GetFlowOut()
        {
            if (direction == Direction.Supply)
                return FlowDirectionType.Out;
            else
                return FlowDirectionType.In;
        }
        public FlowDirectionType GetFlowIn()
        {
            if (direction == Direction.Supply)
                return FlowDirectionType.In;
            else
                return FlowDirectionType.Out;
        }
    }
}
