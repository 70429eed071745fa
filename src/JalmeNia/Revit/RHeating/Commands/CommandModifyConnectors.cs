/*
 * Calls CommandRunner.ModifyConnectors behind the licence check and reports Succeeded when it
 * returns without throwing.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CommandModifyConnectors : RunnerCommand
	{
		internal override Result Run(CommandRunner r)
		{
			r.ModifyConnectors();
			return Result.Succeeded;
		}
	}
}
