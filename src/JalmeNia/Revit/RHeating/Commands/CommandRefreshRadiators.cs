/*
 * Runs CommandRunner.RefreshRadiatorParameters after the licence check and returns Succeeded once
 * it comes back without an exception.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CommandRefreshRadiators : RunnerCommand
	{
		internal override Result Run(CommandRunner r)
		{
			r.RefreshRadiatorParameters();
			return Result.Succeeded;
		}
	}
}
