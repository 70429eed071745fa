/*
 * Runs CommandRunner.BalanceSystem after the runner's licence check and reports Succeeded once it
 * returns without throwing.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CommandBalanceSystem : RunnerCommand
	{
		internal override Result Run(CommandRunner r)
		{
			r.BalanceSystem();
			return Result.Succeeded;
		}
	}
}
