/*
 * Once the runner's licence check passes, calls CommandRunner.ShowProjectFamilyBrowser and reports
 * Succeeded when the call returns.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CommandProjectFamilyBrowser : RunnerCommand
	{
		internal override Result Run(CommandRunner r)
		{
			r.ShowProjectFamilyBrowser();
			return Result.Succeeded;
		}
	}
}
