/*
 * Revit command that refreshes radiator power with the flag set to true and a localized label.
 * Execute forwards to Start, which builds a CommandRunner and calls RefreshRadiatorPower only when
 * Core returns true.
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
	class cUpdateRadiators : Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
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
					r.RefreshRadiatorPower(true, Localization.GetString("commandRefreshRadiators2"));
					return Result.Succeeded;
				}
			}
			catch (Exception ex)
			{
				// The exception is shown to the user and not rethrown. Start then returns Failed,
				// the same result as when Core returns false.
				ExceptionHandler.Show(ex);
			}

			return Result.Failed;
		}
	}
}
