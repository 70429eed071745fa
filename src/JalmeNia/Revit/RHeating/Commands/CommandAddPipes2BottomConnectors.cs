/*
 * Once the runner's licence check passes, runs CommandRunner.AddPipes2Connectors and reports
 * Succeeded when that call returns.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CommandAddPipes2BottomConnectors : RunnerCommand
	{
		internal override Result Run(CommandRunner r)
		{
			r.AddPipes2Connectors();
			return Result.Succeeded;
		}
	}
}
