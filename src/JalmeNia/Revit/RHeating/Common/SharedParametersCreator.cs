/*
 * Binds twelve fixed parameters (pressure drops, flow, kv value, factor, balanced flag and
 * section) as instance parameters of mechanical equipment and pipe accessories. CreateParameters
 * writes them into a shared parameter file it generates in the temp folder. It then points the
 * application at that file just long enough to read its single group, inserts every definition
 * with one binding, and restores the user's own file. Each parameter's GUID comes from hashing the
 * group and parameter name, so regenerating the file yields the same GUIDs.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalmeNia.Revit.RHeating.FamilyData;

namespace JalmeNia.Revit.RHeating.Common
{
    /// <summary>
    /// Creates the add-in's shared parameters (the balancing and sizing results) and binds them to the radiators
    /// (mechanical equipment) and pipe accessories of the active document, inside the caller's transaction.
    /// A parameter that is bound already is left as it is.
    /// </summary>
    public class SharedParametersCreator
    {
        /// <summary>
        /// The name of the only group in the generated file, and part of each GUID's hash input, so
        /// changing it changes every GUID.
        /// </summary>
        private const string GroupName = "RHeating";
        private readonly UIApplication _uiApp;

        public SharedParametersCreator(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        /// <summary>
        /// A new array is built on each read; each spec's TypeId is written into the file's
        /// DATATYPE column.
        /// </summary>
        private static (string name, ForgeTypeId spec)[] Parameters => new[]
        {
            (GlobalRadiatorParameters.PressureDropB_ParameterName, SpecTypeId.PipingPressure),
            (GlobalRadiatorParameters.PressureDropR_ParameterName, SpecTypeId.PipingPressure),
            (GlobalRadiatorParameters.PressureDropV_ParameterName, SpecTypeId.PipingPressure),
            (GlobalRadiatorParameters.TotalPressureDrop_ParameterName, SpecTypeId.PipingPressure),
            (GlobalRadiatorParameters.SupplyLinePressureDrop_ParameterName, SpecTypeId.PipingPressure),
            (GlobalRadiatorParameters.ReturnLinePressureDrop_ParameterName, SpecTypeId.PipingPressure),
            (GlobalRadiatorParameters.SupplyAndReturnLinePressureDrop_ParameterName, SpecTypeId.PipingPressure),
            (GlobalRadiatorParameters.Flow_ParameterName, SpecTypeId.Flow),
            (GlobalRadiatorParameters.kvValue_ParameterName, SpecTypeId.Number),
            (GlobalRadiatorParameters.FactorTC_ParameterName, SpecTypeId.Number),
            (GlobalRadiatorParameters.Balanced_ParameterName, SpecTypeId.Boolean.YesNo),
            (GlobalRadiatorParameters.Section_ParameterName, SpecTypeId.String.Text),
        };

        public void CreateParameters()
        {
            Autodesk.Revit.ApplicationServices.Application app = _uiApp.Application;
            Document document = _uiApp.ActiveUIDocument.Document;
            // The file name is fixed, so each run overwrites the same temp file.
            string sharedParametersFile = Path.Combine(Path.GetTempPath(), "RHeatingSharedParameters.txt");
            // This is the tab-separated shared parameter format: META gives version 2, group 1
            // holds every parameter, and each PARAM row is visible, user-modifiable and not hidden
            // when it has no value.
            File.WriteAllLines(sharedParametersFile, new[]
            {
                "# This is a Revit shared parameter file.",
                "*META\tVERSION\tMINVERSION", "META\t2\t1",
                "*GROUP\tID\tNAME", "GROUP\t1\t" + GroupName,
                "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE"
            }.Concat(Parameters.Select(p => $"PARAM\t{Guid(p.name)}\t{p.name}\t{p.spec.TypeId}\t\t1\t1\t\t1\t0")));

            // The user's own shared parameter file setting, which the finally block puts back even
            // when reading or binding throws.
            string userFile = app.SharedParametersFilename;
            try
            {
                app.SharedParametersFilename = sharedParametersFile;
                DefinitionFile definitionFile = app.OpenSharedParameterFile();
                CategorySet categories = new CategorySet();
                categories.Insert(Category.GetCategory(document, BuiltInCategory.OST_MechanicalEquipment));
                categories.Insert(Category.GetCategory(document, BuiltInCategory.OST_PipeAccessory));
                InstanceBinding binding = new InstanceBinding(categories);
                // The definitions are read back from the generated file; looking up GroupName
                // finds its group 1.
                foreach (Definition definition in definitionFile.Groups.get_Item(GroupName).Definitions)
                {
                    // Every definition gets the same binding, so each parameter lands on both
                    // categories.
                    document.ParameterBindings.Insert(definition, binding);
                }
            }
            finally
            {
                app.SharedParametersFilename = userFile;
            }
        }

        /// <summary>
        /// The same GUID for a name every time, so the parameters keep their identity across documents.
        /// </summary>
        private static Guid Guid(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                // An MD5 digest is 16 bytes, exactly the size of a Guid; for the Flow parameter
                // the hashed text is "RHeating.Flow".
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(GroupName + "." + name)));
            }
        }
    }
}
