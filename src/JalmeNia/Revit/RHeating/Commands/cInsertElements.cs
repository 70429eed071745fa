/*
 * Unlike its sibling commands, it passes on whatever Result CommandRunner.InsertElements returns
 * once the licence check passes.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class cInsertElements : RunnerCommand
	{
		internal override Result Run(CommandRunner r)
		{
			return r.InsertElements();
		}
	}
}
