/*
 * Execute hands the host application to Start. Start builds a three-line text from the package
 * settings and shows it in a modal box titled with the localized commandAbout text, then returns
 * Succeeded.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;
using Ac.Products;

namespace JalmeNia.Revit.RHeating.Commands
{
	/// <summary>
	/// Read-only and not licensed: shows the package's name and version and this component's name.
	/// </summary>
	[Transaction(TransactionMode.ReadOnly)]
	[Journaling(JournalingMode.UsingCommandData)]
	public class About : Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			return Start(commandData.Application);
		}

		public Result Start(UIApplication UiApp)
		{
			Package package = CurrentPackage.Package;
			// The middle line is major.minor.build; for example, values 2, 4 and 117 show as
			// 2.4.117.
			MessageBox.Show(package.DisplayName + "\n" + $"{package.Definition.VersionMajor}.{package.VersionMinor}.{package.VersionBuild}" + "\n" + CurrentComponent.Component.DisplayName,
				Localization.GetString("commandAbout"), MessageBoxButtons.OK, MessageBoxIcon.Information);

			return Result.Succeeded;
		}
	}
}
