/*
 * Opens a help web page from a Revit command without changing the model. Execute forwards to
 * Start, which passes the address chosen by GetHelpURL to HttpLinkLauncher.OpenLink and always
 * returns Succeeded.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.Attributes;

using Ac.Mui;
using Ac.Gui;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.RHeating.Commands
{
	[Transaction(TransactionMode.ReadOnly)]
	[Journaling(JournalingMode.UsingCommandData)]
	public class EHelpWeb : Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			return Start(commandData.Application);
		}

		public Result Start(UIApplication UiApp)
		{
            HttpLinkLauncher.OpenLink(GetHelpURL());

			return Result.Succeeded;
		}
		/// <summary>
		/// HelpAdress
		/// </summary>
		public static string GetHelpURL()
		{
            // The ConfigAppDomain help address for the current component comes first. A null,
            // empty or whitespace value falls through to the component parameter.
            if (!string.IsNullOrWhiteSpace(ConfigAppDomain.GetHelpAdress(CurrentComponent.Component)))
                return ConfigAppDomain.GetHelpAdress(CurrentComponent.Component);

            // Only null is checked here, so an empty EHelpUrl parameter is still returned. The
            // fixed fallback address is never reached in that case.
            if (CurrentComponent.Component.Parameters.GetValue("EHelpUrl") != null)
				return CurrentComponent.Component.Parameters.GetValue("EHelpUrl");

			return "http://www.vendor.example/products/bim-solutions/mep-engineering-heating/e-help";

		}
	}
}
