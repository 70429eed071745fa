/*
 * Opens an update web page from a read-only Revit command. Execute forwards to Start, which opens
 * the address from GetUpdateURL and always returns Succeeded.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.Attributes;

using Ac.Mui;
using Ac.Gui;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.ReadOnly)]
	[Journaling(JournalingMode.UsingCommandData)]
	public class commandUpdate : Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			return Start(commandData.Application);
		}

		public Result Start(UIApplication UiApp)
		{
			HttpLinkLauncher.OpenLink(GetUpdateURL());

			return Result.Succeeded;
		}

		/// <summary>
		/// This field is public, static and not readonly, so other code may replace the fallback
		/// before GetUpdateURL reads it.
		/// </summary>
		public static string UpdateUrl = "http://www.updates.example/heating/e-help-110124/";

		public static string GetUpdateURL()
		{
			// A non-null UpdateUrl component parameter takes precedence, even an empty one,
			// because only null is checked.
			if (CurrentComponent.Component.Parameters.GetValue("UpdateUrl") != null)
				return CurrentComponent.Component.Parameters.GetValue("UpdateUrl");

			return UpdateUrl;

		}
	}
}
