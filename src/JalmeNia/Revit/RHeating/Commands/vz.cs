/*
 * Revit command that calls CommandRunner.vz once CommandRunner.Core returns true. Start returns
 * Succeeded only on that path. A false Core result, or any exception shown through
 * ExceptionHandler, returns Failed.
 */
using System;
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
	class vz : Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
	{
		public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
		{
			return Start(commandData.Application);
		}

		public Result Start(UIApplication UiApp)
		{
			try
			{
				// The runner is built with a null second argument, as in the radiator refresh
				// commands.
				CommandRunner r = new CommandRunner(UiApp, null);


				if (r.Core())
				{
					r.vz();
					return Result.Succeeded;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.Show(ex);
			}

			return Result.Failed;
		}
	}
}
