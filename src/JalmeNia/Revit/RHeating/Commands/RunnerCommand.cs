using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Gui;

namespace JalmeNia.Revit.RHeating.Commands
{
	/// <summary>
	/// A menu command that runs one CommandRunner job behind the licence check Core(), as cUpdateRadiators does:
	/// without a licence, or when the job throws (shown to the user), it ends Failed.
	/// </summary>
	public abstract class RunnerCommand : Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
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
					return Run(r);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.Show(ex);
			}

			return Result.Failed;
		}

		internal abstract Result Run(CommandRunner r);
	}
}
