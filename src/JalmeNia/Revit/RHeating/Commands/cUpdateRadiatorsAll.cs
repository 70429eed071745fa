/*
 * Revit command that refreshes radiator power with the flag set to false. Execute forwards to
 * Start, which builds a CommandRunner and calls RefreshRadiatorPower only when Core returns true;
 * otherwise it returns Failed.
 */
using System;
using System.Text;
using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.Attributes;

using Ac.Mui;
using Ac.Gui;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	class cUpdateRadiatorsAll : Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
	{
		public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
		{
			return Start(commandData.Application);
		}

		public Result Start(UIApplication UiApp)
		{
			try
			{
				CommandRunner r = new CommandRunner(UiApp, null);
				

				if (r.Core())
				{
					// The false flag and the commandRefreshRadiators1 label are the only
					// differences from cUpdateRadiators, which passes true and
					// commandRefreshRadiators2.
					r.RefreshRadiatorPower(false, Localization.GetString("commandRefreshRadiators1"));
					return Result.Succeeded;
				}
			}
			catch (Exception ex)
			{
				// Any exception from the runner is shown here and not rethrown.
				ExceptionHandler.Show(ex);
			}

			return Result.Failed;
		}
	}
}
