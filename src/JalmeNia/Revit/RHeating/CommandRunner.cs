/*
 * Runs the heating add-in's commands inside Revit. Most public methods follow the same shape:
 * gather the selection, open a transaction, run a form or helper, then commit or roll back
 * according to the user's answer. The largest path adds pipes below radiators. AddPipes2Connectors
 * loads or builds a rule-parameter set, which is cached in GlobalConstantsHeating against the
 * document path and serialized under one key, and shows it in a form. InsertPipes2Radiator then
 * works through the selected or picked radiators inside one transaction group, chaining the
 * configured return and supply accessories before routing a riser, a horizontal run and an elbow.
 * The balancing and system commands choose their start elements by matching system-type text
 * against the direction labels in GlobalRadiatorParameters, and most commands first switch those
 * labels to Russian text when Revit runs in Russian.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using Ac.Revit.Menu;
using JalmeNia.ElementExtentions;
using JalmeNia.ElementUtils;
using JalmeNia.ElementUtils.SelectionFilter;
using JalmeNia.Geometry;
using JalmeNia.Global;
using JalmeNia.Licensing;
using JalmeNia.MepUtils;
using JalmeNia.ProgressBar;
using JalmeNia.Revit.Extentions.Common;
using JalmeNia.Revit.Extentions.Common.FailuresPreprocessors;
using JalmeNia.Revit.Extentions.Common.Forms;
using JalmeNia.Revit.Extentions.Common.Interfaces;
using JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters;
using JalmeNia.Revit.Extentions.Forms;
using JalmeNia.Revit.Extentions.MEP.SystemElementsWalker;
using JalmeNia.Revit.Extentions.Utilities;
using JalmeNia.Revit.Extentions.VB.InsertElements;
using JalmeNia.Revit.RHeating.Balance;
using JalmeNia.Revit.RHeating.Common;
using JalmeNia.Revit.RHeating.Controllers;
using JalmeNia.Revit.RHeating.FamilyData;
using JalmeNia.Revit.RHeating.Properties;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.RHeating
{
	/// <summary>
	/// Each instance holds one UI application and one transaction caption, which every command
	/// method reads. The pipe-adding flow also reads and writes static state in
	/// GlobalConstantsHeating, so that state is shared across instances and commands.
	/// </summary>
	class CommandRunner
	{

        /// <summary>
        /// Key under which the pipe rule set is serialized and deserialized. The controller, the
        /// multiconfiguration control and the deserializer all receive this same key, so changing
        /// it leaves settings saved earlier unread.
        /// </summary>
        private string _serializationName_Pipes = "_RHeatingPipesParameters2";
        /// <summary>
        /// Last form shown by AddPipes2Connectors. It outlives the reset loop so that the dialog
        /// result and the edited rule set can still be read after the loop ends.
        /// </summary>
        private FormRuleParameterSetSet _formRuleParameterSetSet;
        private UIApplication _uiApp;
        /// <summary>
        /// Caption for transactions and for the transaction group. It is set once in the
        /// constructor and falls back to the component display name.
        /// </summary>
        private string _transactionName;
        
        /// <summary>
        /// Shows the pipe settings form again and again until the user leaves it with anything
        /// other than Reset. On OK it stores and saves the edited set and runs the insertion. The
        /// cached set is reused only while the active document path equals the cached path;
        /// otherwise it is reloaded, so switching projects does not carry another project's
        /// choices.
        /// </summary>
        public void AddPipes2Connectors()
        {
            while (true)
            {
                RuleParameterSetSet rps = GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet;

                // A cache miss or a different document triggers a reload from the serialized data.
                // The deserializer itself falls back to defaults when nothing can be loaded.
                if (rps == null || _uiApp.ActiveUIDocument.Document.PathName != GlobalConstantsHeating.AddPipes2BottomConnectors_DocumentPathName)
                {
                    rps = DeserializeRuleParameterSetSet4Pipes();
                }

                // With no set available at all, defaults are built, saved under the key and cached
                // together with this document's path.
                if (rps == null)
                {
                    rps = InitDefault4Pipes();

                    rps.Serialize(_serializationName_Pipes);
                    GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet = rps;
                    GlobalConstantsHeating.AddPipes2BottomConnectors_DocumentPathName = _uiApp.ActiveUIDocument.Document.PathName;

                }

                _formRuleParameterSetSet = new FormRuleParameterSetSet(_transactionName, rps, _uiApp.ActiveUIDocument.Document);

                PipesMulticonfigurationController controller = new PipesMulticonfigurationController(_formRuleParameterSetSet, _serializationName_Pipes);
                // The multiconfiguration control gets the same serialization key as the
                // controller, so the configurations it saves or loads live in the same store as
                // this command's settings.
                _formRuleParameterSetSet.controlMulticonfiguration.Init("H002", "", _serializationName_Pipes, controller);

                _formRuleParameterSetSet.Width = 600;

                // The dialog is modal, so execution waits here until the form closes and has set
                // ExitCode and DialogResult.
                _formRuleParameterSetSet.ShowDialog();

                // Reset clears the cached set and loops. The next pass then reads the set again
                // from the serialized data instead of keeping the edited one.
                if (_formRuleParameterSetSet.ExitCode == FormExitCodes.Reset)
                {
                    GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet = null;

                    _formRuleParameterSetSet = null;
                }
                else
                {
                    break;
                }
            }
            

            // Any result other than OK, such as Cancel, ends the command without saving anything
            // or inserting anything.
            if (_formRuleParameterSetSet.DialogResult == DialogResult.OK)
            {
                // The set is cached, persisted and tied to this document before insertion starts,
                // because InsertPipes2Radiator and its helpers read it from the shared cache
                // rather than from a parameter.
                GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet = _formRuleParameterSetSet.RuleParameterSetSet;
                GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet.Serialize(_serializationName_Pipes);
                GlobalConstantsHeating.AddPipes2BottomConnectors_DocumentPathName = _uiApp.ActiveUIDocument.Document.PathName;

                InsertPipes2Radiator();
            }
        }

        /// <summary>
        /// Wraps every pipe insertion in one transaction group that is assimilated at the end, so
        /// the whole run becomes a single undo step named by _transactionName. Radiators come from
        /// the current selection. If no selected element is a radiator, the user picks radiators
        /// one at a time until a pick returns null.
        /// </summary>
        private void InsertPipes2Radiator()
        {
            // Nothing can be created without a pipe type, so the command stops here, before the
            // transaction group is opened.
            var pipeType = GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Common).GetValueObject("PipeType") as Autodesk.Revit.DB.Plumbing.PipeType;
            if (pipeType == null)
            {
                return;
            }

            var tg = new TransactionGroup(_uiApp.ActiveUIDocument.Document);
            tg.Start(_transactionName);

            List<Pipe> addedPipes = new List<Pipe>();

            List<FamilyInstance> selectedRadiators = new List<FamilyInstance>();

            var selectionElements = SelectionUtils.GetElementsSelected(_uiApp);
            if (selectionElements != null && selectionElements.Count > 0)
            {
                // Selected elements that are not radiators are silently left out.
                foreach (Element e in selectionElements)
                {
                    if (IsRadiator(e))
                    {
                        selectedRadiators.Add(e as FamilyInstance);
                    }
                }
            }
            if (selectedRadiators.Count == 0)
            {
                // In this pick loop each pick is processed immediately. Cancelling, which yields a
                // null result, assimilates the group and returns, so the count message at the end
                // is not shown on this path.
                while (true)
                {
                    var filter = new JalmeNia.ElementUtils.SelectionFilter.ElementCategoryFilter(new[] { BuiltInCategory.OST_MechanicalEquipment }, true);
                    string prompt = Localization.GetString("messageSelectRadiator"); ;
                    // The pick is limited to mechanical equipment and is checked against the
                    // radiator classification description parameter.
                    var familyInstanceSelected = SelectionUtils.PromptUserToSelectInModelWithParameterCheck(_uiApp, ObjectType.Element, filter, prompt, ParameterUtilsAc.GetClassificationDescription(), GlobalRadiatorParameters.descriptionRadiators);
                    if (familyInstanceSelected == null)
                    {
                        tg.Assimilate();
                        return;
                    }

                    FamilyInstance fi = familyInstanceSelected as FamilyInstance;
                    // A pick that is not a FamilyInstance is skipped, and the loop asks again.
                    if (fi != null)
                    {
                        InsertPipes2RadiatorPipe(fi, GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet, ref addedPipes);
                    }
                }
            }
            else
            {
                foreach (FamilyInstance fi in selectedRadiators)
                {
                    InsertPipes2RadiatorPipe(fi, GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet, ref addedPipes);
                }
            }

            // Assimilate merges the inner transactions into one undo entry. The message then
            // reports how many pipes remain in addedPipes; pipes from rolled-back radiators have
            // already been removed from the list.
            tg.Assimilate();

            UtilitiesHeating.ShowMessage("message001", new string[] { addedPipes.Count.ToString() });
        }

        /// <summary>
        /// Builds the default set with three groups. Supply and Return each hold two accessory
        /// slots. Common holds the pipe type and three lengths that start at 0. The accessory slots
        /// are lookups into the data set tables, showing FamilyTypeName and keeping Index. The
        /// lengths are typed as Length, so GetLenghtValueDouble later returns them in internal
        /// units.
        /// </summary>
        private RuleParameterSetSet InitDefault4Pipes(string name = "Default")
        {
            RuleParameterSetSet rps = new RuleParameterSetSet() { Items = new List<RuleParameterSet>(), Name = name, Caption = name };

            DataSet ds = GetDataSet4Pipes();

            RuleParameterSet rpsSupply = new RuleParameterSet(); rpsSupply.Name = GlobalConstantsHeating.PipesConfigurationGroup_Supply; rpsSupply.CaptionWidth = 175; rpsSupply.ValueWidth = 200; rpsSupply.RuleParameters = new List<RuleParameter>();
            rpsSupply.Caption = Localization.GetString("globalCaptionSupply"); rpsSupply.VisualisationSize = new Extentions.Common.Serializations.SizeAc(85, 85);
            // The slot names matter. InsertPipes2RadiatorPipe collects every Supply parameter
            // whose name starts with PipeAccessoriesSupply, in list order, so the order of the
            // slots here is the order in which accessories are chained onto the inlet.
            rpsSupply.AddRuleParameter("PipeAccessoriesSupply", Localization.GetString("globalCaptionPipeAccessoriesSupply"), ds.Tables["PipeAccessoriesSupply"], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");
            rpsSupply.AddRuleParameter("PipeAccessoriesSupply1", Localization.GetString("globalCaptionPipeAccessoriesSupply"), ds.Tables["PipeAccessoriesSupply"], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");

            rps.Items.Add(rpsSupply);

            RuleParameterSet rpsReturn = new RuleParameterSet(); rpsReturn.Name = GlobalConstantsHeating.PipesConfigurationGroup_Return; rpsReturn.CaptionWidth = 175; rpsReturn.ValueWidth = 200; rpsReturn.RuleParameters = new List<RuleParameter>();
            rpsReturn.Caption = Localization.GetString("globalCaptionReturn"); rpsReturn.VisualisationSize = new Extentions.Common.Serializations.SizeAc(85, 85);
            // The same prefix rule applies here with PipeAccessoriesReturn. These slots are
            // chained onto the radiator's outlet connector in the order they appear.
            rpsReturn.AddRuleParameter("PipeAccessoriesReturn", Localization.GetString("globalCaptionPipeAccessoriesReturn"), ds.Tables["PipeAccessoriesReturn"], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");
            rpsReturn.AddRuleParameter("PipeAccessoriesReturn1", Localization.GetString("globalCaptionPipeAccessoriesReturn"), ds.Tables["PipeAccessoriesReturn"], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");

            rps.Items.Add(rpsReturn);

            RuleParameterSet rpsCommon = new RuleParameterSet(); rpsCommon.Name = GlobalConstantsHeating.PipesConfigurationGroup_Common; rpsCommon.CaptionWidth = 225; rpsCommon.ValueWidth = 150; rpsCommon.RuleParameters = new List<RuleParameter>();
            rpsCommon.Caption = TranslationUtilities.GetMessageText("globalCaptionCommonData"); rpsCommon.VisualisationSize = new Extentions.Common.Serializations.SizeAc(85, 85);
            // PipeType looks up the PipeType table, which, unlike the accessory tables, has no
            // empty row.
            rpsCommon.AddRuleParameter("PipeType", Localization.GetString("globalCaptionPipeType"), ds.Tables["PipeType"], "TypeName", "Index", "TypeName", "Element", "");

            // Elevation is measured from the radiator's level, not from the connector: the riser
            // ends at the level elevation plus this value.
            rpsCommon.AddRuleParameter(_uiApp.ActiveUIDocument.Document, "Elevation", Localization.GetString("labelElevationFromRadiatorLevel"), SpecTypeId.Length, 0, false, false);
            // HorizontalPipeLength is used only by the horizontal-outlet routing, where it sets
            // the length of the straight pipe out of a straight-through accessory, measured from
            // the radiator mounting point.
            rpsCommon.AddRuleParameter(_uiApp.ActiveUIDocument.Document, "HorizontalPipeLength", Localization.GetString("labelHorizontalPipeLength"), SpecTypeId.Length, 0, false, false);
            // HorizontalDistance is the length of the run laid along the radiator orientation
            // after the riser or the straight pipe. Any value below twice the pipe diameter skips
            // that run.
            rpsCommon.AddRuleParameter(_uiApp.ActiveUIDocument.Document, "HorizontalDistance", Localization.GetString("labelHorizontalDistance"), SpecTypeId.Length, 0, false, false);

            rps.Items.Add(rpsCommon);

            return rps;
        }

        /// <summary>
        /// Десериализует элемент set из файла сериализации, если это возможно.
        /// </summary>
        public RuleParameterSetSet DeserializeRuleParameterSetSet4Pipes(RuleParameterSetSet rpss = null)
        {
            // Loads the set from the saved data, resolving lookups against freshly built tables of
            // this document's types. rpss is passed straight through to Deserialize.
            RuleParameterSetSet rps = null;

            DataSet ds = GetDataSet4Pipes();

            rps = RuleParameterSetSet.Deserialize(_serializationName_Pipes, null, ds, _uiApp.ActiveUIDocument.Document, rpss);
            // When nothing is saved or the data cannot be loaded, defaults are used, so this path
            // hands callers a non-null set.
            if (rps == null)
            {
                rps = InitDefault4Pipes();
            }

            // The Supply and Return widths are overridden on every load, including when defaults
            // were substituted. The 175/200 widths set in InitDefault4Pipes therefore only survive
            // when that method is called directly.
            RuleParameterSet rpsSupply = rps.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Supply);
            rpsSupply.CaptionWidth = 150; rpsSupply.ValueWidth = 321;

            RuleParameterSet rpsReturn = rps.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Return);
            rpsReturn.CaptionWidth = 150; rpsReturn.ValueWidth = 321;

            return rps;
        }

        /// <summary>
        /// Builds the lookup tables for the pipe settings from this document's element types: one
        /// pipe accessory table per slot name and one pipe-type table.
        /// </summary>
        private DataSet GetDataSet4Pipes()
        {
            DataSet ds = new DataSet();

            var none = TranslationUtilities.GetMessageText("globalCaptionNone");

            // Collects pipe accessory types (WhereElementIsElementType), not placed instances.
            var dt = ElementExtentions.ElementInfoCS.GetElementsData(new FilteredElementCollector(_uiApp.ActiveUIDocument.Document).OfCategory(BuiltInCategory.OST_PipeAccessory).WhereElementIsElementType().ToList(), false);
            dt.TableName = "PipeAccessoriesSupply";
            // An empty choice with Index -1 goes in at position 0, so each accessory slot can be
            // left without a fitting.
            DataRow dr = dt.NewRow(); dr["FamilyTypeName"] = none; dr["Index"] = -1; dt.Rows.InsertAt(dr, 0);
            ds.Tables.Add(dt);

            // The copies are taken after the empty row is inserted, so every accessory table
            // starts with it. Each slot name gets its own copy of the table.
            DataTable dt1 = dt.Copy(); dt1.TableName = "PipeAccessoriesSupply1";
            ds.Tables.Add(dt1);

            DataTable dt2 = dt.Copy(); dt2.TableName = "PipeAccessoriesReturn";
            ds.Tables.Add(dt2);

            DataTable dt3 = dt.Copy(); dt3.TableName = "PipeAccessoriesReturn1";
            ds.Tables.Add(dt3);

            // Pipe types get no empty row, so the list offers only real pipe types of the
            // document.
            var pipeTypes = ElementExtentions.ElementInfoCS.GetElementsData(new FilteredElementCollector(_uiApp.ActiveUIDocument.Document).OfClass(typeof(PipeType)).WhereElementIsElementType().ToList(), false);
            pipeTypes.TableName = "PipeType";
            ds.Tables.Add(pipeTypes);

            return ds;
        }

        /// <summary>
        /// Routes pipes from every MEP connector of fi. For each connector that faces straight
        /// down, it adds a riser to the configured elevation, a horizontal run along the facing
        /// direction and an elbow between them, each in its own sub-transaction. A connector that
        /// fails a check shows message003 and is skipped. A horizontal distance below twice the
        /// diameter ends the whole method after the first riser.
        /// </summary>
        private void InsertPipes2RadiatorPipes(FamilyInstance fi, double dElevation, double dHorizontalDistance, PipeType pipeType, ref List<Pipe> addedPipes)
        {
            // Places nothing unless the pipe type's elbow routing preference resolves to a family
            // symbol.
            var element = MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(pipeType.Document, pipeType.RoutingPreferenceManager, RoutingPreferenceRuleGroupType.Elbows);
            if (element == null)
            {
                return;
            }

            var elbowSymbol = element as Autodesk.Revit.DB.FamilySymbol;
            if (elbowSymbol == null)
            {
                return;
            }


            // Downward unit vector. Connector directions and the riser direction are compared
            // against it within 0.001 rad.
            XYZ basisz = XYZ.BasisZ * (-1);
            Level level = LevelUtils.GetLevel(fi);
            // Target height of the riser end in project elevation: the level elevation plus the
            // configured offset.
            double dTopElevation = level.Elevation + dElevation;
            ElementId levelid = level.Id;

            XYZ orientation = fi.FacingOrientation.Normalize();

            var connectors = MepUtils.ConnectorUtils.GetElementsMepConnectors(fi);
            foreach (var radiatorConnector in connectors)
            {
                try
                {
                    // If a pipe accessory hangs on the connector, routing starts from that
                    // accessory's downward connector instead.
                    Connector conn = GetConnector(radiatorConnector);
                    XYZ location = conn.Origin;
                    // Riser end point, directly in line with the connector at the target height.
                    XYZ loc2 = new XYZ(location.X, location.Y, dTopElevation);

                    double diam = conn.Radius * 2;
                    // The minimum run length is two diameters. Example: a connector radius of
                    // 0.033 ft gives a diameter of 0.066 ft, so the riser must be at least 0.132
                    // ft long.
                    double diam2 = diam * 2;

                    // The connector must point down.
                    if (conn.CoordinateSystem.BasisZ.AngleTo(basisz) > 0.001)
                    {
                        UtilitiesHeating.ShowMessage("message003");
                        continue;
                    }

                    // A riser shorter than two diameters is rejected.
                    if (location.DistanceTo(loc2) < diam2)
                    {
                        UtilitiesHeating.ShowMessage("message003");
                        continue;
                    }

                    // The target must lie below the connector. If the elevation were above it, the
                    // vector would point up, at an angle of about π to the downward axis, and the
                    // connector would be skipped.
                    if (VectorUtils.GetVector(location, loc2).AngleTo(basisz) > 0.001)
                    {
                        UtilitiesHeating.ShowMessage("message003");
                        continue;
                    }

                    // A SubTransaction works only inside an open Transaction on the same document.
                    SubTransaction tran = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                    tran.Start();

                    Pipe p1 = Pipe.Create(_uiApp.ActiveUIDocument.Document, pipeType.Id, levelid, conn, loc2);
                    addedPipes.Add(p1);
                    // The new pipe takes the connector's diameter (radius × 2), not the pipe
                    // type's default size.
                    p1.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diam);
                    // Regenerating here puts the pipe's connectors at their final positions before
                    // the next step looks them up by point.
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                    tran.Commit();

                    if (dHorizontalDistance < diam2)
                    {
                        return;
                    }

                    SubTransaction tran1 = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                    tran1.Start();

                    // End of the horizontal run: loc2 moved along the facing direction by the
                    // configured distance.
                    XYZ location1 = loc2 + (orientation * dHorizontalDistance);

                    // The riser's connector at loc2 is its free end, and exactly one must be found
                    // for the horizontal run to start there.
                    var connectors2 = ConnectorUtils.GetConnectorsAtPoint(p1, loc2);
                    Pipe p2 = null;
                    if (connectors2 != null && connectors2.Count == 1)
                    {
                        p2 = Pipe.Create(_uiApp.ActiveUIDocument.Document, pipeType.Id, levelid, connectors2[0], location1);
                        if (p2 != null)
                        {
                            addedPipes.Add(p2);
                            p2.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diam);
                            DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);
                        }
                    }

                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                    tran1.Commit();

                    SubTransaction tran2 = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                    tran2.Start();

                    var connectors0 = ConnectorUtils.GetConnectorsAtPoint(p1, loc2);
                    var connectors1 = ConnectorUtils.GetConnectorsAtPoint(p2, loc2);

                    // Both pipes have a connector at loc2, and the elbow joins them. Any exception
                    // in this block is swallowed and the loop moves on to the next connector;
                    // sub-transactions already committed keep their pipes.
                    _uiApp.ActiveUIDocument.Document.Create.NewElbowFitting(connectors0[0], connectors1[0]);
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                    tran2.Commit();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Routes from one given connector: a riser to the level elevation plus dElevation, then a
        /// horizontal run of dHorizontalDistance and an elbow, in three sub-transactions. Unlike
        /// the all-connectors variant, a failed check returns without a message. With
        /// check2SpaceElement set, the run follows the vector from GetVector2SpaceElement when one
        /// is returned, otherwise the radiator's facing direction.
        /// </summary>
        private void InsertPipes2RadiatorPipesVertical(FamilyInstance radiator, Connector connector, double dElevation, double dHorizontalDistance, PipeType pipeType, ref List<Pipe> addedPipes, bool check2SpaceElement)
        {
            // As in the all-connectors variant, nothing is placed unless an elbow family symbol is
            // found for the pipe type.
            var element = MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(pipeType.Document, pipeType.RoutingPreferenceManager, RoutingPreferenceRuleGroupType.Elbows);
            if (element == null)
            {
                return;
            }

            var elbowSymbol = element as Autodesk.Revit.DB.FamilySymbol;
            if (elbowSymbol == null)
            {
                return;
            }


            XYZ basisz = XYZ.BasisZ * (-1);
            Level level = LevelUtils.GetLevel(radiator);
            double dTopElevation = level.Elevation + dElevation;
            ElementId levelid = level.Id;

            XYZ orientation = radiator.FacingOrientation.Normalize();

            // The facing orientation remains the fallback whenever no vector comes back.
            if (check2SpaceElement)
            {
                XYZ orientation2 = ElementInfoCS.GetVector2SpaceElement(radiator, false);
                if (orientation2 != null)
                {
                    orientation = orientation2;
                }
            }

            try
            {
                // The connector passed in is normally the free end of the last inserted accessory.
                // GetConnector may still swap it for a downward connector of a pipe accessory
                // attached to it.
                Connector conn = GetConnector(connector);
                XYZ location = conn.Origin;
                XYZ loc2 = new XYZ(location.X, location.Y, dTopElevation);

                double diam = conn.Radius * 2;
                double diam2 = diam * 2;

                // These are the same three checks as in the all-connectors variant: the connector
                // faces down, the riser is at least two diameters long, and the target lies below
                // the connector.
                if (conn.CoordinateSystem.BasisZ.AngleTo(basisz) > 0.001)
                {
                    return;
                }

                if (location.DistanceTo(loc2) < diam2)
                {
                    return;
                }

                if (VectorUtils.GetVector(location, loc2).AngleTo(basisz) > 0.001)
                {
                    return;
                }

                SubTransaction tran = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                tran.Start();

                // The riser is added to addedPipes right after it is created. It therefore stays
                // counted even if later steps fail, unless the enclosing transaction rolls back
                // and the caller trims the list.
                Pipe p1 = Pipe.Create(_uiApp.ActiveUIDocument.Document, pipeType.Id, levelid, conn, loc2);
                addedPipes.Add(p1);
                p1.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diam);
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                tran.Commit();

                // A short or zero horizontal distance ends routing with just the riser. With the
                // default value of 0 this always happens.
                if (dHorizontalDistance < diam2)
                {
                    return;
                }

                SubTransaction tran1 = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                tran1.Start();

                XYZ location1 = loc2 + (orientation * dHorizontalDistance);

                var connectors2 = ConnectorUtils.GetConnectorsAtPoint(p1, loc2);
                Autodesk.Revit.DB.Plumbing.Pipe p2 = null;
                if (connectors2 != null && connectors2.Count == 1)
                {
                    // The horizontal run starts from the riser's free connector, so the two pipes
                    // meet at loc2.
                    p2 = Pipe.Create(_uiApp.ActiveUIDocument.Document, pipeType.Id, levelid, connectors2[0], location1);
                    addedPipes.Add(p2);
                    p2.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diam);
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);
                }

                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                tran1.Commit();

                SubTransaction tran2 = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                tran2.Start();

                var connectors0 = ConnectorUtils.GetConnectorsAtPoint(p1, loc2);
                var connectors1 = ConnectorUtils.GetConnectorsAtPoint(p2, loc2);

                // The elbow is created between the two coincident connectors at loc2. An exception
                // here, or anywhere above in the try block, ends the method quietly.
                _uiApp.ActiveUIDocument.Document.Create.NewElbowFitting(connectors0[0], connectors1[0]);
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                tran2.Commit();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Routes from a horizontal accessory outlet; the accessory that owns mainConnector must
        /// have exactly two connectors. For a straight-through accessory, a straight pipe continues
        /// its axis for dFromRadiatorConnector, followed by a horizontal run and an elbow. For an
        /// angled accessory, the horizontal run starts at the accessory's own outlet, and its end
        /// is measured from the point where the two connector axes cross.
        /// </summary>
        private void InsertPipes2RadiatorPipesHorizontal(FamilyInstance radiator, Connector mainConnector, double dFromRadiatorConnector, double dHorizontalDistance,
            PipeType pipeType, ref List<Pipe> addedPipes, XYZ radiatorConnectorPoint, bool check2SpaceElement)
        {
            var element = MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(pipeType.Document, pipeType.RoutingPreferenceManager, RoutingPreferenceRuleGroupType.Elbows);
            if (element == null)
            {
                return;
            }

            var elbowSymbol = element as Autodesk.Revit.DB.FamilySymbol;
            if (elbowSymbol == null)
            {
                return;
            }


            XYZ radiatorMainConnectorPoint = null;

            // These are the connectors of the accessory that owns mainConnector, not those of the
            // radiator.
            var radiatorConnectors = ConnectorUtils.GetConnectors(mainConnector.Owner);
            if (radiatorConnectors == null)
            {
                return;
            }
            if (radiatorConnectors.Count != 2)
            {
                return;
            }
            // Collinear connector directions mean a straight-through accessory; otherwise the
            // accessory turns the flow.
            var isCollinear = VectorUtils.IsCollinearVectors(radiatorConnectors[0].CoordinateSystem.BasisZ, radiatorConnectors[1].CoordinateSystem.BasisZ);

            // A point supplied by the caller takes priority. It is the radiator connector at which
            // the accessory chain started.
            if (radiatorConnectorPoint != null)
            {
                radiatorMainConnectorPoint = radiatorConnectorPoint;
            }

            if (radiatorMainConnectorPoint == null)
            {
                // Otherwise the method takes the first accessory connector that coincides with
                // exactly one radiator connector, meaning the side mounted on the radiator.
                foreach (Connector connector in radiatorConnectors)
                {
                    var radiatorConnectorsAtPoint = MepUtils.ConnectorUtils.GetConnectorsAtPoint(new List<Element> { radiator }, connector.Origin);

                    if (radiatorConnectorsAtPoint != null && radiatorConnectorsAtPoint.Count == 1)
                    {
                        radiatorMainConnectorPoint = radiatorConnectorsAtPoint[0].Origin;
                        break;
                    }
                }
            }

            // Without the mounting point the straight pipe cannot be positioned, so nothing is
            // routed.
            if (radiatorMainConnectorPoint == null)
            {
                return;
            }

            // All new pipes use the radiator's level.
            Level level = radiator.GetLevel();
            ElementId levelid = level.Id;

            XYZ orientation = radiator.FacingOrientation.Normalize();

            if (check2SpaceElement)
            {
                XYZ orientation2 = ElementInfoCS.GetVector2SpaceElement(radiator, false);
                if (orientation2 != null)
                {
                    orientation = orientation2;
                }
            }

            try
            {
                Connector conn = GetConnector(mainConnector);
                XYZ location = conn.Origin;
                XYZ loc2 = null;
                XYZ loc01 = null;
                double diam = conn.Radius * 2;
                double diam2 = diam * 2;

                Pipe pipe2Connect = null;

                if (isCollinear)
                {
                    // The straight pipe must be at least two diameters long.
                    if (dFromRadiatorConnector < diam2)
                    {
                        return;
                    }

                    // The straight pipe ends at the radiator mounting point moved along the outlet
                    // direction. Example: a mounting point of (0,0,1), an outlet pointing +X and a
                    // length of 0.5 ft give loc2 = (0.5,0,1).
                    loc2 = radiatorMainConnectorPoint + (mainConnector.CoordinateSystem.BasisZ * dFromRadiatorConnector);

                    // The length is measured again from the actual start connector. That connector
                    // lies nearer loc2 than the mounting point does, because the accessory's own
                    // length is included in dFromRadiatorConnector.
                    if (location.DistanceTo(loc2) < diam2)
                    {
                        UtilitiesHeating.ShowMessage("message003");
                        return;
                    }

                    SubTransaction tran = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                    tran.Start();

                    pipe2Connect = Pipe.Create(_uiApp.ActiveUIDocument.Document, pipeType.Id, levelid, conn, loc2);
                    addedPipes.Add(pipe2Connect);
                    pipe2Connect.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diam);
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                    tran.Commit();
                }
                else
                {
                    // For an angled accessory there is no straight pipe. Unbound lines through
                    // both connectors, each along its own direction, meet at the accessory's
                    // corner point.
                    Line line0 = LineUtils.NewLineUnbound(radiatorConnectors[0].Origin, radiatorConnectors[0].CoordinateSystem.BasisZ);
                    Line line1 = LineUtils.NewLineUnbound(radiatorConnectors[1].Origin, radiatorConnectors[1].CoordinateSystem.BasisZ);

                    loc01 = IntersectionUtils.GetCurvesIntersectionPoint(line0, line1);
                }

                if (dHorizontalDistance < diam2)
                {
                    return;
                }

                SubTransaction tran1 = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                tran1.Start();

                XYZ location1 = null;

                // In the collinear branch loc01 stays null and the run is measured from loc2. In
                // the angled branch it is measured from the corner point.
                if (loc01 == null)
                {
                    location1 = loc2 + (orientation * dHorizontalDistance);
                }
                else
                {
                    location1 = loc01 + (orientation * dHorizontalDistance);
                }

                List<Connector> pipe2ConnectConnectors = null;
                if (pipe2Connect != null)
                {
                    pipe2ConnectConnectors = ConnectorUtils.GetConnectorsAtPoint(pipe2Connect, loc2);
                }
                else
                {
                    // In the angled case the horizontal pipe runs straight from the accessory
                    // outlet to location1, so no elbow is added.
                    pipe2ConnectConnectors = new List<Connector>() { mainConnector };
                }

                Autodesk.Revit.DB.Plumbing.Pipe horizontalPipe = null;
                if (pipe2ConnectConnectors != null && pipe2ConnectConnectors.Count == 1)
                {
                    horizontalPipe = Pipe.Create(_uiApp.ActiveUIDocument.Document, pipeType.Id, levelid, pipe2ConnectConnectors[0], location1);
                    addedPipes.Add(horizontalPipe);
                    horizontalPipe.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diam);
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);
                }

                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                tran1.Commit();

                // An elbow is needed only where the straight pipe and the horizontal run meet at
                // loc2.
                if (pipe2Connect != null)
                {
                    SubTransaction tran2 = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                    tran2.Start();

                    var connectors0 = ConnectorUtils.GetConnectorsAtPoint(pipe2Connect, loc2);
                    var connectors1 = ConnectorUtils.GetConnectorsAtPoint(horizontalPipe, loc2);

                    // Here the elbow is placed through FittingUtils rather than through
                    // Document.Create directly.
                    FittingUtils.NewElbowFitting(_uiApp.ActiveUIDocument.Document, connectors0[0], connectors1[0]);
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

                    tran2.Commit();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For one flow direction, chains the given accessories onto the radiator's connector of
        /// that direction, turns each one to suit, and after the last one routes pipes from its
        /// free connector. An empty accessory list adds nothing, not even pipes. Each pass decides
        /// where to insert from what is already attached, so the second accessory goes onto the
        /// free end of the first.
        /// </summary>
        private void InsertPipes2RadiatorPipe(FamilyInstance radiator, List<FamilySymbol> pipeAccessories, FlowDirectionType flowDirection, ref List<Pipe> addedPipes, RuleParameterSetSet rps)
        {
            // Lengths are read in internal units, and a missing value reads as 0.
            double dElevation = rps.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Common).GetLenghtValueDouble(_uiApp.ActiveUIDocument.Document, "Elevation", 0);
            double dHorizontalDistance = rps.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Common).GetLenghtValueDouble(_uiApp.ActiveUIDocument.Document, "HorizontalDistance", 0);
            double dHorizontalPipeLength = rps.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Common).GetLenghtValueDouble(_uiApp.ActiveUIDocument.Document, "HorizontalPipeLength", 0);

            var pipeType = rps.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Common).GetValueObject("PipeType") as PipeType;
            if (pipeType == null)
            {
                return;
            }

            // radiatorList is the insertion target when nothing is attached yet. fi tracks the
            // element that the next accessory is fitted onto and that pipes are later routed from.
            List<Element> radiatorList = new List<Element>() { radiator };
            FamilyInstance fi = radiator;

            for (int i = 0; i < pipeAccessories.Count; i++)
            {
                FamilySymbol pipeAccessory = pipeAccessories[i];

                Connector fiConnectorForFitting = null;
                Connector conn1 = null;
                XYZ fiSupplyConnectorRadiatorPoint = null;
                bool fittingInserted = false;

                // Exactly one radiator connector must have this flow direction, with exactly one
                // family instance on it, for the chain search to run. Otherwise, including when
                // nothing is attached yet, the accessory is fitted onto the radiator by direction
                // vector.
                var connectors = ConnectorUtils.GetConnectors(radiatorList, flowDirection);
                if (connectors != null && connectors.Count == 1)
                {
                    fiConnectorForFitting = connectors[0];
                    var conectedFis = ConnectorUtils.GetConnectedFamilyInstances(connectors[0]);
                    // Exactly one family instance is already attached to the connector, such as
                    // the accessory placed in the previous pass.
                    if (conectedFis != null && conectedFis.Count == 1)
                    {
                        Connector newFiSupplyConnectorFitting = null;
                        bool hasFiSupplyConnectorRadiator = false;
                        bool connectedElementsMissing = false;
                        var connectorsRadiatorAccessory = ConnectorUtils.GetConnectors(conectedFis[0]);
                        if (connectorsRadiatorAccessory != null)
                        {
                            // Sorts the attached element's connectors into two kinds: one linked
                            // only to this radiator, and one with nothing connected, which is the
                            // free end to continue from.
                            foreach (var item in connectorsRadiatorAccessory)
                            {
                                var connectedElements = item.GetConnectedElements();
                                // If any connector reports null connected elements, the chain test
                                // is abandoned and the insertion falls back to the radiator.
                                if (connectedElements == null)
                                {
                                    connectedElementsMissing = true;
                                    break;
                                }

                                if (connectedElements.Count == 1 && connectedElements[0].UniqueId == radiator.UniqueId)
                                {
                                    hasFiSupplyConnectorRadiator = true;
                                }
                                if (connectedElements.Count == 0)
                                {
                                    newFiSupplyConnectorFitting = item;
                                }
                            }

                            if (!connectedElementsMissing)
                            {
                                // Only the pattern of a radiator side plus a free end continues
                                // the chain. Any other arrangement, such as both ends already
                                // connected, ends this direction with no further accessories and
                                // no pipes.
                                if (hasFiSupplyConnectorRadiator && newFiSupplyConnectorFitting != null)
                                {
                                    // The radiator connector point is kept so that the horizontal
                                    // routing can later measure from it.
                                    fiSupplyConnectorRadiatorPoint = connectors[0].Origin;
                                    fi = newFiSupplyConnectorFitting.Owner as FamilyInstance;

                                    if (pipeAccessory != null)
                                    {
                                        // fi and fiConnectorForFitting are passed by reference, so
                                        // the call can replace them. The code below treats fi as
                                        // the element to orient and to route from.
                                        newFiSupplyConnectorFitting.InsertFittingConnectors(pipeAccessory, _uiApp.ActiveUIDocument.Document, flowDirection, FormExitCodes.Single, false, ref fi, ref fiConnectorForFitting, true);
                                    }

                                    fittingInserted = true;
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                    }
                }

                // When nothing was chained, the accessory is fitted onto the radiator itself, with
                // connectors chosen by direction vector for this flow.
                if (!fittingInserted && pipeAccessory != null)
                {
                    radiatorList.InsertFittingConnectorsWithDirectionVectorOfConnector(pipeAccessory, _uiApp.ActiveUIDocument.Document, flowDirection, FormExitCodes.Single, false, ref fi, ref fiConnectorForFitting, true);
                }

                // Regenerating here makes fi's connectors reflect the inserted accessory before
                // they are read.
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp);

                var connectors1 = ConnectorUtils.GetConnectors(fi.MEPModel.ConnectorManager.Connectors);
                // The orientation logic handles only two-connector accessories. Any other
                // accessory is neither turned nor routed from, because conn1 stays null.
                if (connectors1.Count == 2)
                {
                    foreach (Connector conn2 in connectors1)
                    {
                        // conn1 is the accessory connector away from the one it was fitted on,
                        // that is, its free outlet, found as the origin more than 0.001 ft away.
                        if (fiConnectorForFitting.Origin.DistanceTo(conn2.Origin) > 0.001)
                        {
                            conn1 = conn2; break;
                        }
                    }


                    var supplyConnectorCross = VectorUtils.GetFamilyInstanceCrossProduct(fi) * (-1);
                    XYZ radiatorConnectorOrientation = radiator.FacingOrientation;

                    // The target direction is the vector returned by GetVector2SpaceElement when
                    // one is returned, otherwise the radiator's facing direction.
                    XYZ radiatorConnectorOrientation2SpaceElement = ElementInfoCS.GetVector2SpaceElement(radiator, false);
                    if (radiatorConnectorOrientation2SpaceElement != null) { radiatorConnectorOrientation = radiatorConnectorOrientation2SpaceElement; }

                    bool rotated = false;
                    // A straight-through accessory (connectors opposite within 0.001 rad) on a
                    // vertical connector is turned about an axis through its location along its
                    // hand orientation. The angle is the one in the horizontal plane from the
                    // target direction to the negated cross product of the instance.
                    if (fiConnectorForFitting.CoordinateSystem.BasisZ.IsVertical())
                    {
                        double angle12 = connectors1[0].CoordinateSystem.BasisZ.AngleTo(connectors1[1].CoordinateSystem.BasisZ);
                        if (Math.Abs(Math.PI - angle12) < 0.001)
                        {
                            Line line = LineUtils.NewLineUnbound(
                             fi.GetLocationPointPoint(),
                             fi.HandOrientation);

                            var angle = radiatorConnectorOrientation.AngleOnPlaneTo(supplyConnectorCross, new XYZ(0, 0, 1));
                            _uiApp.ActiveUIDocument.Document.RotateElement(fi.Id, line, angle);
                            rotated = true;
                        }
                    }

                    // An angled accessory, whose connectors are not opposite, is turned about the
                    // same kind of axis so that its outlet comes round toward the target
                    // direction. A straight-through accessory on a horizontal connector is left as
                    // inserted.
                    if (!rotated)
                    {
                        double angle12 = connectors1[0].CoordinateSystem.BasisZ.AngleTo(connectors1[1].CoordinateSystem.BasisZ);
                        if (Math.Abs(Math.PI - angle12) >= 0.001)
                        {
                            if (conn1 != null)
                            {
                                Line line = LineUtils.NewLineUnbound(
                                 fi.GetLocationPointPoint(),
                                 fi.HandOrientation);

                                var angle = conn1.CoordinateSystem.BasisZ.AngleOnPlaneTo(radiatorConnectorOrientation, line.Direction);
                                _uiApp.ActiveUIDocument.Document.RotateElement(fi.Id, line, angle);
                            }
                        }
                    }
                }

                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp);

                // Pipes are routed only once, from the last accessory's outlet. A vertical outlet
                // gets a riser, and a horizontal one gets the straight or angled horizontal
                // routing.
                if (i >= (pipeAccessories.Count - 1) && conn1 != null)
                {
                    if (conn1.CoordinateSystem.BasisZ.IsVertical())
                    {
                        InsertPipes2RadiatorPipesVertical(radiator, conn1, dElevation, dHorizontalDistance, pipeType, ref addedPipes, true);
                    }
                    else
                    {
                        InsertPipes2RadiatorPipesHorizontal(radiator, conn1, dHorizontalPipeLength, dHorizontalDistance, pipeType, ref addedPipes, fiSupplyConnectorRadiatorPoint, true);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the accessory types chosen in each group by name prefix, then inserts the
        /// return-side chain and pipes followed by the supply side, all in one transaction.
        /// Example: PipeAccessoriesReturn set to a valve and PipeAccessoriesReturn1 left empty give
        /// a return list with one item.
        /// </summary>
        private void InsertPipes2RadiatorPipe(FamilyInstance radiator, RuleParameterSetSet rps, ref List<Pipe> addedPipes)
        {
            List<FamilySymbol> returnPipeAccessories = new List<FamilySymbol>();
            // The return group's accessories go on the radiator's outlet (Out) connector and the
            // supply group's on its inlet (In).
            var returnRps = GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Return);
            foreach (var item in returnRps.RuleParameters)
            {
                // The prefix test compares the first 21 characters, which is the length of
                // PipeAccessoriesReturn. Names shorter than 21 characters are excluded before
                // Substring is reached.
                if (item.Name.Length >= 21 && item.Name.Substring(0, 21) == "PipeAccessoriesReturn")
                {
                    var fitting = returnRps.GetValueObject(item.Name) as FamilySymbol;
                    // Slots whose value does not resolve to a FamilySymbol are left out of the
                    // list.
                    if (fitting != null)
                    {
                        returnPipeAccessories.Add(fitting);
                    }
                }
            }

            List<FamilySymbol> supplyPipeAccessories = new List<FamilySymbol>();
            var supplyRps = GlobalConstantsHeating.AddPipes2BottomConnectors_RuleParameterSetSet.GetRuleParameterSet(GlobalConstantsHeating.PipesConfigurationGroup_Supply);
            foreach (var item in supplyRps.RuleParameters)
            {
                if (item.Name.Length >= 21 && item.Name.Substring(0, 21) == "PipeAccessoriesSupply")
                {
                    var fitting = supplyRps.GetValueObject(item.Name) as FamilySymbol;
                    if (fitting != null)
                    {
                        supplyPipeAccessories.Add(fitting);
                    }
                }
            }

            // The sub-transactions in the routing helpers run inside this transaction, and the
            // outer transaction group collects it.
            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(Ac.Mui.Localization.GetString("commandAddPipes2BottomConnectors"));
            // The count of pipes added before this radiator, used to drop only this radiator's
            // entries if the transaction rolls back.
            int pipesBefore = addedPipes.Count;

            try
            {
                // Return runs first. A failure in either direction rolls back both for this
                // radiator, and the caller still goes on to the next radiator.
                InsertPipes2RadiatorPipe(radiator, returnPipeAccessories, FlowDirectionType.Out, ref addedPipes, rps);
                InsertPipes2RadiatorPipe(radiator, supplyPipeAccessories, FlowDirectionType.In, ref addedPipes, rps);
                tran.Commit();
            }
            catch (Exception)
            {
                tran.RollBack();
                // The rolled-back pipes are no longer in the document, so they are not counted.
                addedPipes.RemoveRange(pipesBefore, addedPipes.Count - pipesBefore);
            }
        }
        
        /// <summary>
        /// A null transactionName means the component display name is used for transaction
        /// captions.
        /// </summary>
        public CommandRunner(UIApplication uiApp, string transactionName = null)
        {
            _uiApp = uiApp;
            if (transactionName == null)
            {
                _transactionName = CurrentComponent.Component.DisplayName;
            }
            else
            {
                _transactionName = transactionName;
            }
        }
        
        public void vz()
		{
		}
		
		/// <summary>
		/// Opens the family data form modally after adjusting the direction labels and fixing the
		/// decimal symbols.
		/// </summary>
		public void FamilyData()
		{
            // For a Russian Revit UI the global supply and return labels are set to Russian text.
            // The balancing and system commands match system-type text against these labels, and
            // the change persists after this command.
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            NumberFormat.FixDecimalSymbols();

            FamilyDataForm form = new FamilyDataForm(_uiApp);
            form.ShowDialog();
        }
		
        /// <summary>
        /// Creates shared parameters in one transaction. On failure the progress window is hidden
        /// and a transaction that is still started is rolled back, with no message shown.
        /// </summary>
        public void CreateSharedParameters()
		{
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            Transaction tran = null;
            try
            {
                tran = new Transaction(_uiApp.ActiveUIDocument.Document);
                // The transaction caption reuses the balance-system command text.
                tran.Start(Localization.GetString("commandBalanceSystem"));

                new SharedParametersCreator(_uiApp).CreateParameters();

                tran.Commit();
            }
            catch
            {
                Progress.Hide();
                if (tran != null)
                {
                    if (tran.GetStatus() == TransactionStatus.Started)
                    {
                        tran.RollBack();
                    }
                }
            }
        }
		
        /// <summary>
        /// Shows the project family browser for four categories and lets the user drag types out of
        /// it repeatedly.
        /// </summary>
        public void ShowProjectFamilyBrowser()
        {
            try
            {
                HashSet<BuiltInCategory> builtInCategories = new HashSet<BuiltInCategory>();
                builtInCategories.Add(BuiltInCategory.OST_MechanicalEquipment);
                builtInCategories.Add(BuiltInCategory.OST_GenericModel);
                builtInCategories.Add(BuiltInCategory.OST_PipeCurves);
                builtInCategories.Add(BuiltInCategory.OST_PipeFitting);

                CategoryBrowserForm categoryBrowserForm = new CategoryBrowserForm();
                categoryBrowserForm.EnableDragDropWithSymbolPlace = true;
                categoryBrowserForm.ShowKeepOldDimensionsCheckBox(false);
                categoryBrowserForm.buttonEditFamilySetVisible(true);
                categoryBrowserForm.buttonCloseVisible(true);
                categoryBrowserForm.buttonOkVisible(false);

                HashSet<ElementId> builtInCategoriesFiltered = null;
                // FillCategories fills builtInCategoriesFiltered, which is passed by reference,
                // from the document, and the result is then handed to Initialize.
                CategoryBrowserForm.FillCategories(_uiApp.ActiveUIDocument.Document, ref builtInCategoriesFiltered, builtInCategories, null);
                categoryBrowserForm.Initialize(_uiApp, builtInCategoriesFiltered);

                categoryBrowserForm.Text = Localization.GetString("commandProjectFamilyBrowser");

                // Each drag-drop exit with a chosen symbol posts a placement request and reopens
                // the browser. Any other exit ends the loop.
                while (true)
                {
                    categoryBrowserForm.ShowDialog();

                    if (!string.IsNullOrEmpty(categoryBrowserForm.exitCode) && categoryBrowserForm.exitCode.Equals("DragDrop") && categoryBrowserForm.selectedFamilySymbolForDrag != null)
                    {
                        try
                        {
                            // A failed placement request is ignored so that the browser can still
                            // reopen.
                            _uiApp.ActiveUIDocument.PostRequestForElementTypePlacement(categoryBrowserForm.selectedFamilySymbolForDrag);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors while setting up or showing the browser are reported with the exception
                // text appended.
                MessageBox.Show(Localization.GetString("messageProjectFamilyBrowser") + ex.Message, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
		
        /// <summary>
        /// Gathers radiators from the documents returned by GetAllDocuments and runs the modify
        /// dialog in one transaction, which is kept only on OK.
        /// </summary>
        public void ModifyElements()
		{
            // Same label switch as in FamilyData.
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            List<ElementInfoCS> radiators = new List<ElementInfoCS>();
            HashSet<ElementInfoCS> selectedRadiators = new HashSet<ElementInfoCS>();

            List<Element> sels = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            foreach (Element e in sels)
            {
                // A selected element counts only if its category is mechanical equipment and it
                // passes IsRadiator.
                if (e != null && e.Category != null && JalmeNia.Utilities.Extensions.ElementIdExtensions.IntOrLong(e.Category.Id) == (long)BuiltInCategory.OST_MechanicalEquipment && IsRadiator(e))
                {
                    selectedRadiators.Add(new ElementInfoCS(e));
                }
            }

            List<Document> ds = DocumentUtils.GetAllDocuments(_uiApp.ActiveUIDocument.Document);

            bool noSelectedElements = false;
            // With no selected radiators, every radiator found below is treated as selected.
            if ((selectedRadiators == null) || (selectedRadiators != null && selectedRadiators.Count == 0))
            {
                if (selectedRadiators == null)
                {
                    selectedRadiators = new HashSet<ElementInfoCS>();
                }
                noSelectedElements = true;
            }

            foreach (Document d in ds)
            {
                var equipment = new FilteredElementCollector(d).OfCategory(BuiltInCategory.OST_MechanicalEquipment).WhereElementIsNotElementType();
                foreach (Element e in equipment)
                {
                    if (e != null && e.Category != null && JalmeNia.Utilities.Extensions.ElementIdExtensions.IntOrLong(e.Category.Id) == (long)BuiltInCategory.OST_MechanicalEquipment && IsRadiator(e))
                    {
                        ElementInfoCS eics = new ElementInfoCS(e);
                        // Radiators from a document whose path differs from the active document's
                        // path are marked read-only.
                        if (_uiApp.ActiveUIDocument.Document.PathName != d.PathName)
                        {
                            eics.ReadOnly = true;
                        }

                        radiators.Add(eics);
                        if (noSelectedElements)
                        {
                            selectedRadiators.Add(eics);
                        }
                    }
                }
            }

            // With no radiators in any document, the command informs the user and stops before a
            // transaction is opened.
            if ((radiators == null) || (radiators != null && radiators.Count == 0))
            {
                MessageBox.Show(Localization.GetString("messageNoRadiators"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(Localization.GetString("commandModifyElements"));

            try
            {
                ModifyElements modifyElements = new ModifyElements();
                modifyElements.ShowDialog(_uiApp, ds, radiators, selectedRadiators);
                if (modifyElements.DialogResult == DialogResult.OK)
                {
                    // The transaction is committed only when the dialog returns OK; otherwise
                    // every change the dialog made is undone.
                    tran.Commit();
                }
                else
                {
                    tran.RollBack();
                }
            }
            catch
            {
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }
        
        /// <summary>
        /// Unlike ModifyElements, this requires an explicit selection made up only of radiators.
        /// The first element that fails the test aborts the command with a message.
        /// </summary>
        public void ModifyConnectors()
		{
            // Same label switch as in FamilyData.
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            List<ElementInfoCS> radiators = new List<ElementInfoCS>();
            HashSet<ElementInfoCS> selectedFamilyInstances = new HashSet<ElementInfoCS>();

            List<Element> sels = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            foreach (Element e in sels)
            {
                Autodesk.Revit.DB.FamilyInstance fi = e as Autodesk.Revit.DB.FamilyInstance;
                if (fi != null)
                {
                    Autodesk.Revit.DB.Parameter p = fi.Symbol.GetParameter(ParameterUtilsAc.GetClassificationDescription());
                    // This comparison is exact and case-sensitive, whereas IsRadiator ignores
                    // case.
                    if (p == null || p.AsString() != GlobalRadiatorParameters.descriptionRadiators)
                    {
                        MessageBox.Show(Localization.GetString("messageSelectRadiator"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    ElementInfoCS eic = new ElementInfoCS(e);

                    radiators.Add(eic);
                    selectedFamilyInstances.Add(eic);
                }
                else
                {
                    MessageBox.Show(Localization.GetString("messageSelectRadiator"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            // An empty selection is reported the same way as a wrong one.
            if (selectedFamilyInstances.Count == 0)
            {
                MessageBox.Show(Localization.GetString("messageSelectRadiator"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            List<Document> ds = DocumentUtils.GetAllDocuments(_uiApp.ActiveUIDocument.Document);

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(Localization.GetString("commandModifyElements"));

            try
            {
                ConnectorModifierForm cmf = new ConnectorModifierForm();
                // The same radiators make up both the full list and the selected set handed to the
                // form.
                cmf.ShowDialog(_uiApp, ds, radiators, selectedFamilyInstances);
                if (cmf.DialogResult == DialogResult.OK)
                {
                    tran.Commit();
                }
                else
                {
                    tran.RollBack();
                }
            }
            catch
            {
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }
		
        /// <summary>
        /// Lets the user pick one pipe accessory type, then fits it onto the radiators' connectors
        /// of the given flow direction. Preselected radiators are processed together once.
        /// Otherwise radiators are picked and processed one at a time until a pick is cancelled.
        /// </summary>
        public void InsertSupplyConnector(FlowDirectionType flowDirection)
        {
            if (_uiApp != null)
            {
                FamilySymbol fittingFamilySymbol = null;

                // The browser is opened on the pipe accessory category.
                ElementId elementId = JalmeNia.Utilities.Extensions.ElementIdWrapper.Create((long)BuiltInCategory.OST_PipeAccessory);

                var controller = new CategoryBrowserController();

                var categoryBrowserForm = new CategoryBrowserForm();

                categoryBrowserForm.radioButtonFemaleConnection.Visible = true;

                categoryBrowserForm.radioButtonMaleConnection.Visible = true;

                categoryBrowserForm.ShowKeepOldDimensionsCheckBox(false);
                categoryBrowserForm.oneSelected = true;
                categoryBrowserForm.Initialize(_uiApp, elementId, null, null, controller);
                categoryBrowserForm.SetFormCaption(Localization.GetString("commandInsertSupplyConnector"));
                FormExitCodes creationOption = FormExitCodes.Single;

                // Repeats until OK yields an element that is a FamilySymbol. Cancel, or OK without
                // a selected id, ends the command.
                while (true)
                {
                    if (categoryBrowserForm.ShowDialog() == DialogResult.OK && categoryBrowserForm.SelectedElementId != null)
                    {
                        Element e = _uiApp.ActiveUIDocument.Document.GetElement(categoryBrowserForm.SelectedElementId);
                        if (e != null)
                        {
                            if (e is Autodesk.Revit.DB.FamilySymbol)
                            {
                                fittingFamilySymbol = e as Autodesk.Revit.DB.FamilySymbol;
                            }
                        }
                        if (categoryBrowserForm.radioButtonFemaleConnection.Checked)
                        {
                            // A female connection maps to FormExitCodes.Second; otherwise Single
                            // is kept. Once set to Second, the value stays set for any later pass
                            // of this loop.
                            creationOption = FormExitCodes.Second;
                        }
                    }
                    else
                    {
                        return;
                    }

                    if (fittingFamilySymbol != null)
                    {
                        break;
                    }
                }

                try
                {
                    // Errors while disposing the form are ignored, since the form is not used
                    // after this point.
                    categoryBrowserForm.Dispose();
                }
                catch
                {
                }

                List<Element> selectedRadiators = new List<Element>();
                List<Element> sels = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
                if (sels.Count > 0)
                {
                    foreach (Element e in sels)
                    {
                        if (e != null && IsRadiator(e))
                        {
                            selectedRadiators.Add(e);
                        }
                    }
                }

                // Example: with two radiators preselected, both are fitted in one call and the
                // loop ends. With one preselected, it is fitted, the list is cleared, and the user
                // is then prompted for further radiators until a pick is cancelled.
                while (true)
                {
                    if (selectedRadiators.Count == 0)
                    {
                        var filter = new JalmeNia.ElementUtils.SelectionFilter.ElementCategoryFilter(new[] { BuiltInCategory.OST_MechanicalEquipment }, true);
                        string prompt = Localization.GetString("messageSelectRadiator"); ;
                        var familyInstanceSelected = SelectionUtils.PromptUserToSelectInModelWithParameterCheck(_uiApp, ObjectType.Element, filter, prompt, ParameterUtilsAc.GetClassificationDescription(), GlobalRadiatorParameters.descriptionRadiators);
                        // A cancelled pick leaves the list empty, and the next check ends the
                        // command.
                        if (familyInstanceSelected != null)
                        {
                            selectedRadiators.Add(familyInstanceSelected);
                        }
                    }

                    if (selectedRadiators != null && selectedRadiators.Count > 0)
                    {
                        InitilizeInsertionOfFittings(selectedRadiators, fittingFamilySymbol, flowDirection, creationOption);
                    }
                    else
                    {
                        return;
                    }

                    if (selectedRadiators.Count == 1)
                    {
                        selectedRadiators.Clear();
                    }
                    else
                    {
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Runs the insertion for all given radiators in one transaction, which is rolled back on
        /// an exception and committed otherwise.
        /// </summary>
        private void InitilizeInsertionOfFittings(List<Element> selectedRadiators, FamilySymbol familySymbol, FlowDirectionType flowDirection, FormExitCodes connectionType)
        {
            if (selectedRadiators != null && selectedRadiators.Count > 0)
            {
                Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
                tran.Start(CurrentComponent.Component.DisplayName);
                try
                {
                    selectedRadiators.InsertFittingConnectorsWithDirectionVectorOfConnector(familySymbol, _uiApp.ActiveUIDocument.Document, flowDirection, connectionType, false);
                }
                catch
                {
                        if (tran.GetStatus() == TransactionStatus.Started)
                    {
                        tran.RollBack();
                    }
                }
                // The transaction is still started only when no exception occurred.
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.Commit();
                }
            }
        }
        
        /// <summary>
        /// The radiator test: the element is a FamilyInstance whose type has the classification
        /// description parameter stored as a string and equal, ignoring case, to
        /// descriptionRadiators. Any exception while reading the type or the parameter yields
        /// false.
        /// </summary>
        public static bool IsRadiator(Autodesk.Revit.DB.Element element)
        {
            if (element is Autodesk.Revit.DB.FamilyInstance)
            {
                try
                {
                    Autodesk.Revit.DB.FamilySymbol rbsFS = (element as Autodesk.Revit.DB.FamilyInstance).Symbol;

                    if (rbsFS != null)
                    {
                        Autodesk.Revit.DB.Parameter p = rbsFS.GetParameter(ParameterUtilsAc.GetClassificationDescription());
                        if (p != null && p.StorageType == Autodesk.Revit.DB.StorageType.String && 
                            p.AsString().ToLower().Equals(GlobalRadiatorParameters.descriptionRadiators.ToLower()))
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Shows a one-field form for choosing the layout number, preset to the current
        /// RadiatorParameters.LayoutValue, and stores the chosen value on OK.
        /// </summary>
        public void SetLayoutValue()
		{
            JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet rps = new JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet();
            rps.CaptionWidth = 200;
            rps.RuleParameters = new List<RuleParameter>();

            JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameter p = new JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameter();
            p.Name = "ruleLayoutNumber";
            p.Caption = Localization.GetString("globalCaption001");
            p.AddKeyValue("1", "1");
            p.AddKeyValue("2", "2 (more 0.75)");
            p.AddKeyValue("5", "5 (more 0.65)");
            p.AddKeyValue("3", "3 (0.75 to 1.0)");
            p.AddKeyValue("4", "4 (0.65 to 1.0)");
            p.ValueString = RadiatorParameters.LayoutValue;
            p.SetDataType(typeof(String));
            rps.RuleParameters.Add(p);

            string formCaption = Localization.GetString("commandSetLayoutValue");
            JalmeNia.Revit.Extentions.Common.Forms.FormRuleParameters form = new JalmeNia.Revit.Extentions.Common.Forms.FormRuleParameters(rps, formCaption);
            // The form is made 50 px narrower and half as tall, since it holds a single field.
            form.Width -= 50;
            form.Height /= 2;
            form.ShowDialog();

            if (form.DialogResult == DialogResult.OK)
            {
                // The value is read back by its parameter name, so the name here must match the
                // one given to the parameter above.
                RadiatorParameters.LayoutValue = form.ParameterSet.GetValueString("ruleLayoutNumber");
            }
        }
		
        /// <summary>
        /// Updates radiator parameters in one transaction under a marquee progress window. When at
        /// least one radiator was found, the user confirms before the commit.
        /// </summary>
        public void RefreshRadiatorParameters()
		{
            // Same label switch as in FamilyData.
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(Localization.GetString("messageRadiatorParametersRefresh"));
            try
            {
                Progress.Show(Localization.GetString("messageProcessingData"), true, false);
                Progress.ProgressMargue();

                RadiatorParameters radiatorParameters = new RadiatorParameters(_uiApp.ActiveUIDocument.Document);
                radiatorParameters.UpdateParameters();

                Progress.Hide();
                // With a RadiatorsCount of zero there is nothing to keep, so the transaction is
                // rolled back after the message.
                if (radiatorParameters.RadiatorsCount > 0)
                {
                    if (MessageBox.Show(Localization.GetString("messageParameterUpdated"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                    {
                        tran.Commit();
                    }
                    else
                    {
                        tran.RollBack();
                    }
                }
                else
                {
                    MessageBox.Show(Localization.GetString("messageNoRadiators"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    tran.RollBack();
                }
            }
            catch
            {
                // Any failure undoes all changes and reports the update as failed.
                Progress.Hide();
                tran.RollBack();
                MessageBox.Show(Localization.GetString("messageParameterUpdateFailed"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
		
        /// <summary>
        /// Refreshes the radiators of the whole active document, giving RadiatorParameters the
        /// linked-document information and inserted-radiator persistence data. The user confirms
        /// the count before the commit.
        /// </summary>
        public void RefreshRadiators()
		{
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            // The command acts only when the active UI document matches; otherwise it returns
            // without a message.
            if (!DocumentUtils.IsActiveUIDocument(_uiApp, _uiApp.ActiveUIDocument.Document))
            {
                return;
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);

            string str = Localization.GetString("commandRefreshRadiators1");

            tran.Start(str);
            try
            {
                RadiatorParameters rp = new RadiatorParameters(_uiApp.ActiveUIDocument.Document);

                rp.Caption = str;
                var LinkedDocumentInformationData = DocumentInfo.GetLinkedDocumentsInformation(_uiApp.ActiveUIDocument.Document);
                rp.LinkedDocumentInformationData = LinkedDocumentInformationData;
                // The persistence data is built from the same linked-document information that was
                // set on rp.
                rp.InsertedRadiatorDataPersistenceData = InsertedRadiatorDataPersistence.Init(_uiApp.ActiveUIDocument.Document, LinkedDocumentInformationData);

                Autodesk.Revit.DB.ElementSet updatedRadiators = new Autodesk.Revit.DB.ElementSet();
                // UpdateRadiators adds each radiator it changes to updatedRadiators, and its Size
                // is the count shown for confirmation.
                rp.UpdateRadiators(ref updatedRadiators);

                Progress.Hide();
                if (updatedRadiators.Size > 0)
                {
                    if (MessageBoxUtilities.ShowTextOKCancel(Localization.GetString("messageRadiatorsUpdated", new string[] { updatedRadiators.Size.ToString() })) == DialogResult.OK)
                    {
                        tran.Commit();
                    }
                    else
                    {
                        tran.RollBack();
                    }
                }
                else
                {
                    MessageBox.Show(Localization.GetString("messageNoRadiators4Update"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    tran.RollBack();
                }
            }
            catch
            {
                Progress.Hide();
                tran.RollBack();
                MessageBox.Show(Localization.GetString("messageParameterUpdateFailed"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Works like RefreshRadiators but is limited to the radiators of the selected rooms or MEP
        /// spaces. With none selected, it reports this and stops before any transaction.
        /// </summary>
        public void RefreshRadiatorsOfSelectedRooms()
        {
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            if (!DocumentUtils.IsActiveUIDocument(_uiApp, _uiApp.ActiveUIDocument.Document))
            {
                return;
            }

            List<Element> selectedSpatialElements = SelectionUtils.GetElementsSelected(_uiApp, new[] { BuiltInCategory.OST_Rooms, BuiltInCategory.OST_MEPSpaces });
            if (selectedSpatialElements == null || (selectedSpatialElements != null && selectedSpatialElements.Count == 0))
            {
                MessageBoxUtilities.ShowText(Localization.GetString("messageNoRoomsSelected"), MessageBoxIcon.Information);
                return;
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            string str = Localization.GetString("commandRefreshRadiators2");

            tran.Start(str);
            try
            {
                RadiatorParameters rp = new RadiatorParameters(_uiApp.ActiveUIDocument.Document);
                rp.Caption = str;
                var LinkedDocumentInformationData = DocumentInfo.GetLinkedDocumentsInformation(_uiApp.ActiveUIDocument.Document);
                rp.LinkedDocumentInformationData = LinkedDocumentInformationData;
                rp.InsertedRadiatorDataPersistenceData = InsertedRadiatorDataPersistence.Init(_uiApp.ActiveUIDocument.Document, LinkedDocumentInformationData);

                Autodesk.Revit.DB.ElementSet updatedRadiators = new Autodesk.Revit.DB.ElementSet();

                // The selected rooms and spaces are passed on, so only their radiators are
                // updated.
                rp.UpdateRadiators(ref updatedRadiators, selectedSpatialElements, false);

                Progress.Hide();
                if (updatedRadiators.Size > 0)
                {
                    if (MessageBoxUtilities.ShowTextOKCancel(Localization.GetString("messageRadiatorsUpdated", new string[] { updatedRadiators.Size.ToString() })) == DialogResult.OK)
                    {
                        tran.Commit();
                    }
                    else
                    {
                        tran.RollBack();
                    }
                }
                else
                {
                    MessageBoxUtilities.ShowText(Localization.GetString("messageNoRadiators4Update"), MessageBoxIcon.Information);
                    tran.RollBack();
                }
            }
            catch
            {
                Progress.Hide();
                tran.RollBack();
                MessageBoxUtilities.ShowText(Localization.GetString("messageParameterUpdateFailed"), MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Builds a line tree from the first selected element whose system-type text contains a
        /// direction label, and shows it in the balancing form. Changes made there are kept only on
        /// OK.
        /// </summary>
        public void ShowSystemElements()
        {
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            Element startElement = null;
            JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction evaluationDirection = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Supply;

            List<Element> sels = JalmeNia.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            foreach (Element e in sels)
            {
                var p = e.GetParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                if (p != null)
                {
                    var pv = p.AsString();
                    // If the text contains both labels, the later check wins and the walk
                    // direction is Return.
                    if (pv.IndexOf(GlobalRadiatorParameters.supplyDirection) >= 0)
                    {
                        startElement = e;
                        evaluationDirection = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Supply;
                    }
                    if (pv.IndexOf(GlobalRadiatorParameters.returnDirection) >= 0)
                    {
                        startElement = e;
                        evaluationDirection = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Return;
                    }
                }
                // The search stops at the first element that matched a label.
                if (startElement != null)
                {
                    break;
                }
            }

            if (startElement == null)
            {
                MessageBox.Show(Localization.GetString("message3"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(Localization.GetString("commandModifyElements"));

            try
            {
                Progress.Show(Localization.GetString("messageProcessingData"), true, false);
                Progress.ProgressMargue();

                JalmeNia.Revit.RHeating.Balance.Balancer balancer = new JalmeNia.Revit.RHeating.Balance.Balancer();

                // The tree is built inside the transaction, so anything written while building it
                // is undone when the form is cancelled.
                JalmeNia.Revit.RHeating.Balance.TreeElement tree = balancer.BuildLineTree(
                    startElement,
                    evaluationDirection);

                // Passes false where BalanceSystem passes true, and uses the start element's
                // system-type text as the caption.
                JalmeNia.Revit.RHeating.Balance.BalancingForm bsf =
                    new JalmeNia.Revit.RHeating.Balance.BalancingForm(
                        _uiApp, false, startElement.GetParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM).AsString());

                bsf.Init(tree);

                Progress.Hide();
                bsf.ShowDialog();

                if (bsf.DialogResult == DialogResult.OK)
                {
                    tran.Commit();
                }
                else
                {
                    tran.RollBack();
                }
            }
            catch
            {
                Progress.Hide();
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }

        /// <summary>
        /// Placeholder-based routing for every connector of fi. For each downward connector with
        /// enough riser and horizontal length, two pipe placeholders (riser and horizontal run) are
        /// created in a transaction, then converted and connected by
        /// ConvertPipePlaceholdersAndUpdatePipes.
        /// </summary>
        private void InsertPipes2Radiator(FamilyInstance fi, double dElevation, double dHorizontalDistance, PipeType pipeType, ElementId pipeSystemTypeId, ref List<Pipe> addedPipes)
        {
            XYZ basisz = XYZ.BasisZ * (-1);
            Level level1 = fi.GetLevel();
            double dTopElevation = level1.Elevation + dElevation;
            ElementId levelid = level1.Id;

            XYZ location = null;
            XYZ loc2 = null;
            double diam = 0;
            double diam2 = 0;
            
            XYZ orientation = fi.FacingOrientation.Normalize();

            var connectors = fi.GetElementsMepConnectors();
            foreach (Autodesk.Revit.DB.Connector conn in connectors)
            {
                List<ElementId> pipeids = new List<ElementId>();

                try
                {
                    // Each connector gets its own transaction with the command caption.
                    Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
                    tran.Start(_transactionName);

                    pipeids = new List<ElementId>();

                    location = conn.Origin;
                    loc2 = new XYZ(location.X, location.Y, dTopElevation);

                    diam = conn.Radius * 2;
                    diam2 = diam * 2;

                    if (conn.CoordinateSystem.BasisZ.AngleTo(basisz) > 0.001)
                    {
                        continue;
                    }

                    // Here the horizontal distance is checked before anything is created, unlike
                    // the other routing methods, which check it only after the riser exists.
                    if (dHorizontalDistance < diam2)
                    {
                        continue;
                    }

                    if (location.DistanceTo(loc2) < diam2)
                    {
                        continue;
                    }

                    if (VectorUtils.GetVector(location, loc2).AngleTo(basisz) > 0.001)
                    {
                        continue;
                    }

                    Autodesk.Revit.DB.Plumbing.Pipe p1 = MepCurveUtils.CreatePlaceHolder(_uiApp.ActiveUIDocument.Document, pipeSystemTypeId, pipeType.Id, levelid, location, loc2);
                    p1.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diam);
                    pipeids.Add(p1.Id);

                    XYZ location1 = loc2 + (orientation * dHorizontalDistance);

                    // The horizontal placeholder starts where the riser ends and extends along the
                    // facing direction.
                    Autodesk.Revit.DB.Plumbing.Pipe p2 = MepCurveUtils.CreatePlaceHolder(_uiApp.ActiveUIDocument.Document, pipeSystemTypeId, pipeType.Id, levelid, loc2, location1);
                    p2.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diam);
                    pipeids.Add(p2.Id);

                    tran.Commit();

                    // Conversion and connection run only after this transaction has committed the
                    // placeholders.
                    ConvertPipePlaceholdersAndUpdatePipes(fi, conn, pipeids, ref addedPipes);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the downward-facing connector (within 0.001 rad of -Z) of the first pipe
        /// accessory connected to conn1 that has one. It returns conn1 itself when none is found or
        /// an exception occurs. Example: a valve on a radiator's bottom connector with a downward
        /// outlet makes routing start at the valve outlet.
        /// </summary>
        private Connector GetConnector(Connector conn1)
        {
            try
            {
                XYZ basisz = XYZ.BasisZ * (-1);
                foreach (Connector conn2 in conn1.AllRefs)
                {
                    var fi = conn2.Owner as Autodesk.Revit.DB.FamilyInstance;

                    if (fi != null && fi.Category != null && JalmeNia.Utilities.Extensions.ElementIdExtensions.IntOrLong(fi.Category.Id) == (long)BuiltInCategory.OST_PipeAccessory)
                    {
                        var connectors = fi.GetElementsMepConnectors();
                        if (connectors != null)
                        {
                            foreach (var connector in connectors)
                            {
                                if (connector.CoordinateSystem.BasisZ.AngleTo(basisz) > 0.001)
                                {
                                    continue;
                                }

                                return connector;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return conn1;
        }

        /// <summary>
        /// Converts the placeholder ids into real pipes, joins each pipe to the connector it
        /// touches among those referencing the radiator connector, adds a transition toward the
        /// radiator, and assigns the radiator connector's piping system. Three transactions run in
        /// sequence, and the first two use PipeFailuresPreprocessor for failure handling.
        /// </summary>
        private void ConvertPipePlaceholdersAndUpdatePipes(FamilyInstance radiator, Connector conn, List<ElementId> pipeids, ref List<Pipe> addedPipes)
        {
            Transaction tran0 = new Transaction(_uiApp.ActiveUIDocument.Document);

            JalmeNia.Revit.Extentions.Utilities.FailureHandlingUtilities.SetFailureHandling(ref tran0, new JalmeNia.Revit.Extentions.Common.FailuresPreprocessors.PipeFailuresPreprocessor());

            tran0.Start(_transactionName);

            // ConvertPipePlaceholders returns the ids of the new pipes, and only these are used
            // afterwards.
            var pipesId = PlumbingUtils.ConvertPipePlaceholders(_uiApp.ActiveUIDocument.Document, pipeids);
            // удаляем временную трубу-заполнитель
            _uiApp.ActiveUIDocument.Document.DeleteElement(pipeids);
            DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiApp.ActiveUIDocument);

            tran0.Commit();

            // присоединяем трубы к коннекторам
            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);

            JalmeNia.Revit.Extentions.Utilities.FailureHandlingUtilities.SetFailureHandling(ref tran, new JalmeNia.Revit.Extentions.Common.FailuresPreprocessors.PipeFailuresPreprocessor());
            
            tran.Start(_transactionName);

            // Ids that no longer resolve to a Pipe are dropped.
            List<Autodesk.Revit.DB.Plumbing.Pipe> pipes = pipesId.Select(id => _uiApp.ActiveUIDocument.Document.GetElement(id) as Autodesk.Revit.DB.Plumbing.Pipe).Where(pipe => pipe != null).ToList();

            foreach(var pipe in pipes)
            {
                if (pipe.Location != null)
                {
                    Connector wrkConn = null;
                    var connectors = pipe.GetElementsMepConnectors();
                    // Looks for a pipe connector lying on a connector that references the radiator
                    // connector, within EPS_XYZ. The first successful ConnectTo ends the inner
                    // search.
                    foreach (Connector conn2 in conn.AllRefs)
                    {
                        foreach (Connector conn3 in connectors)
                        {
                            if (VectorUtils.XYZAlmostEqual(conn2.Origin, conn3.Origin, Extentions.Common.UnitsEnum.EPS_XYZ))
                            {
                                wrkConn = conn3;
                                try
                                {
                                    wrkConn.ConnectTo(conn2);
                                    break;
                                }
                                catch
                                {
                                }
                            }
                            if (wrkConn != null)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Pipes without a location are neither connected nor counted.
                    continue;
                }

                // Called for every located pipe, whether or not a connection was made above.
                JalmeNia.MepUtils.MepCurveUtils.ConnectPipeWithTransition(pipe, radiator, false);

                addedPipes.Add(pipe);
            }

            tran.Commit();

            // A radiator connector without a piping system skips the classification step.
            var pipingSystem = conn.MEPSystem as PipingSystem;
            if (pipingSystem != null)
            {
                Transaction tran2 = new Transaction(_uiApp.ActiveUIDocument.Document);
                tran2.Start(_transactionName);

                foreach(var pipe in pipes)
                {
                    // Writes the system's element id into the system classification parameter of
                    // each converted pipe.
                    JalmeNia.Utilities.Extensions.ParameterExt.SetParameterValue(pipe, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, pipingSystem.Id);
                }

                tran2.Commit();
            }
        }

        /// <summary>
        /// Runs the system elements walker on the selection inside a transaction, which is
        /// committed when the walker returns without an exception.
        /// </summary>
        public void ShowSelectedElementsSystem()
        {
            Transaction tran = null;
            try
            {
                tran = new Transaction(_uiApp.ActiveUIDocument.Document);
                tran.Start(Localization.GetString("commandModifyElements"));

                SystemElementsWalkerManager sewm = new SystemElementsWalkerManager();
                sewm.ShowSelectedElementsSystem(_uiApp, "System Element Walker");

                tran.Commit();
            }
            catch
            {
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }

        /// <summary>
        /// Requires exactly one selected element, which must have the system-type parameter. The
        /// plumbing tree is always walked in the Supply direction.
        /// </summary>
        public void ShowPlumbingSystemElements()
        {
            // Same label switch as in FamilyData, although this command does not compare against
            // the labels.
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            List<Element> sels = JalmeNia.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            if (_uiApp != null && _uiApp.ActiveUIDocument != null && sels != null && sels.Count == 1)
            {
                Element startElement = null;
                JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction evaluationDirection = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Supply;

                foreach (Element e in sels)
                {
                    var p = e.GetParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                    // Any system-type parameter qualifies; its text is not compared with the
                    // direction labels here.
                    if (p != null)
                    {
                        startElement = e;
                        evaluationDirection = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Supply;
                    }
                    if (startElement != null)
                    {
                        break;
                    }
                }

                if (startElement == null)
                {
                    MessageBox.Show(Localization.GetString("message3"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
                tran.Start(Localization.GetString("commandModifyElements"));

                try
                {
                    Progress.Show(Localization.GetString("messageProcessingData"), true, false);
                    Progress.ProgressMargue();

                    JalmeNia.Revit.RHeating.Balance.PlumbingBalancer balancer = new JalmeNia.Revit.RHeating.Balance.PlumbingBalancer();

                    JalmeNia.Revit.RHeating.Balance.PlumbingTreeElement tree = balancer.BuildLineTree(
                        startElement,
                        evaluationDirection);

                    JalmeNia.Revit.RHeating.Balance.PlumbingBalancingForm bsf =
                        new JalmeNia.Revit.RHeating.Balance.PlumbingBalancingForm(
                            _uiApp, false, startElement.GetParameter(
                                BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM).AsString());

                    bsf.Init(tree);

                    Progress.Hide();
                    bsf.ShowDialog();

                    if (bsf.DialogResult == DialogResult.OK)
                    {
                        tran.Commit();
                    }
                    else
                    {
                        tran.RollBack();
                    }
                }
                catch
                {
                    Progress.Hide();
                    if (tran.GetStatus() == TransactionStatus.Started)
                    {
                        tran.RollBack();
                    }
                }
            }
            else
            {
                // Fixed English text, unlike the localized messages used elsewhere.
                MessageBox.Show("Please select one pipe", CurrentPackage.Package.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Runs StartCore through the licensing wrapper and returns whatever that wrapper returns.
        /// </summary>
        public bool Core()
        {
            return JalmeNia.Licensing.Licenses.LaunchProtectedToolFunction(this.StartCore);
        }

        public bool StartCore()
        {
            return CoreProtected();
        }

        /// <summary>
        /// Checks the license and returns false on global errors. It then resets the culture, sets
        /// the language (default en) and the English decimal format, and finally initializes the
        /// app domain with that language.
        /// </summary>
        public bool CoreProtected()
        {
            JalmeNia.Licensing.Licenses.CheckForRHeatingLicense();
            if (GlobalErrorHandler.HaveGlobalErrors())
            {
                return false;
            }

            Ac.Mui.Utils.Culture.ResetCurrentCultureToOriginal();
            Localization.Language = ConfigAppDomain.GetDesiredLanguage("en");
            Ac.Mui.Utils.Culture.SetEnglishDecimalNumberFormat();
            ConfigAppDomain.InitAppDomain(
                Localization.Language,
                Resources.ApplicationData_ProductG48,
                Resources.ApplicationData_SubProductG48,
                Commands.EHelpWeb.GetHelpURL(),
                CurrentComponent.Component.DisplayName);

            return true;
        }

        /// <summary>
        /// The same label switch that most commands perform inline.
        /// </summary>
        private void SetGlobalRadiatorParameters()
        {
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }
        }

        /// <param name="onlySelectedSpatialElements">
        ///     Apply only to selected spatial elements
        /// </param>
        public Result RefreshRadiatorPower(bool onlySelectedSpatialElements, string commName)
        {
            // Updates only radiator power, either over the whole document or only in the selected
            // rooms and spaces. It returns Succeeded only when the user confirms a non-zero
            // update; every other outcome returns Failed.
            if (!DocumentUtils.IsActiveUIDocument(_uiApp, _uiApp.ActiveUIDocument.Document))
            {
                return Result.Failed;
            }

            List<Element> selectedSpatialElements = null;

            // selectedSpatialElements stays null when the update is not restricted, and null is
            // passed on to UpdateRadiators2.
            if (onlySelectedSpatialElements)
            {
                selectedSpatialElements = SelectionUtils.GetElementsSelected(_uiApp, new[] { BuiltInCategory.OST_Rooms, BuiltInCategory.OST_MEPSpaces });
                if (selectedSpatialElements == null || (selectedSpatialElements != null && selectedSpatialElements.Count == 0))
                {
                    MessageBoxUtilities.ShowText(Localization.GetString("messageNoRoomsSelected"), MessageBoxIcon.Information);
                    return Result.Failed;
                }
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);

            tran.Start(commName);
            try
            {
                RadiatorParameters rp = new RadiatorParameters(_uiApp.ActiveUIDocument.Document);

                rp.Caption = commName;

                rp.JustPower = true;

                rp.UpdateJustPower = true;

                var LinkedDocumentInformationData = DocumentInfo.GetLinkedDocumentsInformation(_uiApp.ActiveUIDocument.Document);
                rp.LinkedDocumentInformationData = LinkedDocumentInformationData;
                // Uses InsertedRadiatorDataPersistence2 with false, unlike the other refresh
                // commands. A null result rolls back and returns Failed.
                rp.InsertedRadiatorDataPersistenceData = InsertedRadiatorDataPersistence2.Init(_uiApp.ActiveUIDocument.Document, LinkedDocumentInformationData, false);

                if (rp.InsertedRadiatorDataPersistenceData == null)
                {
                    tran.RollBack();
                    return Result.Failed;
                }

                Autodesk.Revit.DB.ElementSet updatedRadiators = new Autodesk.Revit.DB.ElementSet();

                // UpdateRadiators2 fills updatedRadiators, and its size drives the confirmation.
                rp.UpdateRadiators2(ref updatedRadiators, selectedSpatialElements, false);

                Progress.Hide();
                if (updatedRadiators.Size > 0)
                {
                    if (MessageBoxUtilities.ShowTextOKCancel(Localization.GetString("messageRadiatorsUpdated", new string[] { updatedRadiators.Size.ToString() })) == DialogResult.OK)
                    {
                        tran.Commit();
                        return Result.Succeeded;
                    }
                    else
                    {
                        tran.RollBack();
                        return Result.Failed;
                    }
                }
                else
                {
                    MessageBoxUtilities.ShowText(Localization.GetString("messageNoRadiators4Update"), MessageBoxIcon.Information);
                    tran.RollBack();
                    return Result.Failed;
                }
            }
            catch
            {
                Progress.Hide();
                tran.RollBack();
                MessageBoxUtilities.ShowText(Localization.GetString("messageParameterUpdateFailed"), MessageBoxIcon.Information);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Inserts library elements in one transaction whose commit or rollback follows the result
        /// of ElementParametersInsert. An exception gives Failed.
        /// </summary>
        public Result InsertElements()
        {
            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(_transactionName);
            try
            {
                // The library path depends on the document's display unit system and on the
                // installed component's library location, which may be null.
                string libraryLocation = LibraryUtilities.GetLibraryLocation(_uiApp.ActiveUIDocument.Document.DisplayUnitSystem, LibraryUtilities.GetInstalledLibraryLocation(CurrentComponent.InstalledComponent?.LibraryLocation));
                // InsertElements here is a class being constructed, not a call to this method.
                Result res = new InsertElements(_uiApp, _transactionName, libraryLocation).ElementParametersInsert();

                if (res == Result.Succeeded)
                {
                    tran.Commit();
                }
                else
                {
                    tran.RollBack();
                }
                return res;
            }
            catch
            {
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }

            return Result.Failed;
        }
        
        /// <summary>
        /// Same walker flow as ShowSelectedElementsSystem, but with walker flags (true, false,
        /// false) and its own caption.
        /// </summary>
        public void SelectSelectedElementsSystem()
        {
            Transaction tran = null;
            try
            {
                tran = new Transaction(_uiApp.ActiveUIDocument.Document);
                tran.Start(Localization.GetString("commandSelectSelectedElementsSystem"));

                SystemElementsWalkerManager sewm = new SystemElementsWalkerManager(true, false, false);
                sewm.ShowSelectedElementsSystem(_uiApp, "System Element Walker");

                tran.Commit();
            }
            catch
            {
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }

        /// <summary>
        /// Differs from SelectSelectedElementsSystem only in the second walker flag and in the
        /// caption.
        /// </summary>
        public void SelectSelectedElementsSystemWithoutEnds()
        {
            Transaction tran = null;
            try
            {
                tran = new Transaction(_uiApp.ActiveUIDocument.Document);
                tran.Start(Localization.GetString("commandSelectSelectedElementsSystemWithoutEnds"));

                SystemElementsWalkerManager sewm = new SystemElementsWalkerManager(true, true, false);
                sewm.ShowSelectedElementsSystem(_uiApp, "System Element Walker");

                tran.Commit();
            }
            catch
            {
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }
        
        /// <summary>
        /// Balances the system between one selected supply element and one selected return element.
        /// It builds both trees, balances them, recalculates parameters on the return tree and then
        /// the supply tree, and shows both under one root in the balancing form; the result is kept
        /// on OK.
        /// </summary>
        public void BalanceSystem()
        {
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            Element supplyElement = null;
            Element returnElement = null;

            List<Element> sels = JalmeNia.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);

            // Exactly two elements must be selected. More than two, one or none shows message1.
            if (sels.Count > 2)
            {
                MessageBox.Show(Localization.GetString("message1"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (sels.Count == 1 || sels.Count == 0)
            {
                MessageBox.Show(Localization.GetString("message1"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            foreach (Element e in sels)
            {
                var p = e.GetParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                if (p != null)
                {
                    int counter = 0;
                    var pv = p.AsString();
                    if (pv.IndexOf(GlobalRadiatorParameters.supplyDirection) >= 0)
                    {
                        supplyElement = e;
                        counter++;
                    }
                    if (pv.IndexOf(GlobalRadiatorParameters.returnDirection) >= 0)
                    {
                        returnElement = e;
                        counter++;
                    }
                    // An element whose text contains both labels fills both roles, and the loop
                    // moves straight on to the next element.
                    if (counter == 2)
                    {
                        continue;
                    }
                }
                // The search stops once both roles are filled.
                if (supplyElement != null && returnElement != null)
                {
                    break;
                }
            }

            // Two selected elements that do not cover both labels are reported with message2.
            if (supplyElement == null || returnElement == null) 
            {
                MessageBox.Show(Localization.GetString("message2"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(Localization.GetString("commandBalanceSystem"));

            try
            {
                Progress.Show(Localization.GetString("messageProcessingData"), true, false);
                Progress.ProgressMargue();

                JalmeNia.Revit.RHeating.Balance.Balancer balancer = new JalmeNia.Revit.RHeating.Balance.Balancer();
                balancer.BuildBalancingTrees(
                    supplyElement,
                    returnElement);

                balancer.BalanceSystem();

                // Regeneration after balancing and between the calculations lets each step read
                // updated values.
                _uiApp.ActiveUIDocument.Document.Regenerate();

                CalculateParameters(balancer.GetBalanceTreeReturn());

                _uiApp.ActiveUIDocument.Document.Regenerate();

                CalculateParameters(balancer.GetBalanceTreeSuply());

                _uiApp.ActiveUIDocument.Document.Regenerate();

                var bt1 = balancer.GetBalanceTreeSuply();
                var bt2 = balancer.GetBalanceTreeReturn();

                // The new root only groups the two trees for display.
                JalmeNia.Revit.RHeating.Balance.TreeElement systemBalanceMainTree = new JalmeNia.Revit.RHeating.Balance.TreeElement();
                systemBalanceMainTree.AddChild(bt1);
                systemBalanceMainTree.AddChild(bt2);

                JalmeNia.Revit.RHeating.Balance.BalancingForm bsf = new JalmeNia.Revit.RHeating.Balance.BalancingForm(
                    _uiApp, true, Localization.GetString("commandBalanceSystem"));

                bsf.Init(systemBalanceMainTree);

                Progress.Hide();
                bsf.ShowDialog();

                if (bsf.DialogResult == DialogResult.OK)
                {
                    tran.Commit();
                }
                else
                {
                    tran.RollBack();
                }
            }
            catch
            {
                Progress.Hide();
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }

        /// <summary>
        /// Recursively sets PressureDropB to 0 on this element and on every descendant that has it,
        /// except those whose Balanced parameter is 1.
        /// </summary>
        private void ZeroBalancingTree(JalmeNia.Revit.RHeating.Balance.TreeElement e)
        {
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            var p = e.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName);

            var balancedParameter = e.Element.GetParameter(GlobalRadiatorParameters.Balanced_ParameterName);

            if (p != null)
            {
                if (balancedParameter == null || balancedParameter.AsInteger() != 1)
                {
                    p.Set(0.0);
                }
            }

            foreach (var item in e.Childs)
            {
                ZeroBalancingTree(item);
            }
        }

        /// <summary>
        /// Удаляем данные балансировки
        /// </summary>
        public void DeleteBalanceData()
        {
            // Finds the supply and return elements as BalanceSystem does, with exactly two
            // selected. It builds a line tree for each with its own Balancer, deletes the
            // balancing data on both, and asks before committing.
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            Element supplyElement = null;
            JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction dir1 = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Supply;
            Element returnElement = null;
            JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction dir2 = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Return;

            List<Element> sels = JalmeNia.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);

            if (sels.Count > 2)
            {
                MessageBox.Show(Localization.GetString("message1"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (sels.Count == 1 || sels.Count == 0)
            {
                MessageBox.Show(Localization.GetString("message1"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            foreach (Element e in sels)
            {
                var p = e.GetParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                if (p != null)
                {
                    var pv = p.AsString();
                    if (pv.IndexOf(GlobalRadiatorParameters.supplyDirection) >= 0)
                    {
                        supplyElement = e;
                        dir1 = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Supply;
                    }
                    if (pv.IndexOf(GlobalRadiatorParameters.returnDirection) >= 0)
                    {
                        returnElement = e;
                        dir2 = JalmeNia.Revit.RHeating.Balance.TreeWalkDirection.Direction.Return;
                    }
                }
                if (supplyElement != null && returnElement != null)
                {
                    break;
                }
            }

            if (supplyElement == null || returnElement == null)
            {
                MessageBox.Show(Localization.GetString("message2"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(Localization.GetString("messageDleteBalanceData"));

            try
            {
                Progress.Show(Localization.GetString("messageProcessingData"), true, false);
                Progress.ProgressMargue();

                JalmeNia.Revit.RHeating.Balance.Balancer balancer = new JalmeNia.Revit.RHeating.Balance.Balancer();
                JalmeNia.Revit.RHeating.Balance.Balancer balancer2 = new JalmeNia.Revit.RHeating.Balance.Balancer();

                var bt1 = balancer.BuildLineTree(
                    supplyElement,
                    dir1);
                var bt2 = balancer2.BuildLineTree(
                    returnElement,
                    dir2);

                new CalculationsForSystem().DeleteBalanceData(bt1);

                new CalculationsForSystem().DeleteBalanceData(bt2);

                Progress.Hide();
                // Deleting happens before this question, so Cancel rolls the deletion back.
                if (MessageBox.Show(Localization.GetString("messageBalancingDataDeleteConfirm"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    tran.Commit();
                }
                else
                {
                    tran.RollBack();
                }
            }
            catch (Exception ex)
            {
                Progress.Hide();
                // The exception text is appended to the failure message before the rollback.
                MessageBox.Show(Localization.GetString("messageBalancingDataDeleteFail") + ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }

        /// <summary>
        /// Variant balancing. It resets PressureDropB on both trees, regenerates, and rebuilds the
        /// trees with a fresh Balancer after the reset. It then balances circuits only and shows
        /// the result, which is kept on OK. No progress window is used.
        /// </summary>
        public void BalanceSystem2()
        {
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            Element supplyElement = null;
            Element returnElement = null;

            List<Element> sels = JalmeNia.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);

            // Only a selection of more than two is rejected up front. With fewer, the role search
            // decides, so a single element passes only if its text contains both labels.
            if (sels.Count > 2)
            {
                MessageBox.Show(Localization.GetString("message1"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            foreach (Element e in sels)
            {
                var p = e.GetParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                if (p != null)
                {
                    var pv = p.AsString();
                    if (pv.IndexOf(GlobalRadiatorParameters.supplyDirection) >= 0)
                    {
                        supplyElement = e;
                    }
                    if (pv.IndexOf(GlobalRadiatorParameters.returnDirection) >= 0)
                    {
                        returnElement = e;
                    }
                }
                if (supplyElement != null && returnElement != null)
                {
                    break;
                }
            }

            if (supplyElement == null || returnElement == null)
            {
                MessageBox.Show(Localization.GetString("message2"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Transaction tran = new Transaction(_uiApp.ActiveUIDocument.Document);
            tran.Start(Localization.GetString("commandBalanceSystem"));

            try
            {
                JalmeNia.Revit.RHeating.Balance.Balancer balancer = new JalmeNia.Revit.RHeating.Balance.Balancer();
                balancer.BuildBalancingTrees(
                    supplyElement,
                    returnElement);

                // Both trees are reset before the regeneration that the rebuilt trees follow.
                ZeroBalancingTree2(balancer.GetBalanceTreeSuply());
                ZeroBalancingTree2(balancer.GetBalanceTreeReturn());

                _uiApp.ActiveUIDocument.Document.Regenerate();

                JalmeNia.Revit.RHeating.Balance.Balancer balancer2 = new JalmeNia.Revit.RHeating.Balance.Balancer();
                balancer2.BuildBalancingTrees(
                    supplyElement,
                    returnElement);

                // Calls BalanceCircuits here, whereas BalanceSystem calls the balancer's
                // BalanceSystem.
                balancer2.BalanceCircuits();

                _uiApp.ActiveUIDocument.Document.Regenerate();

                var bt1 = balancer2.GetBalanceTreeSuply();

                var bt2 = balancer2.GetBalanceTreeReturn();

                JalmeNia.Revit.RHeating.Balance.TreeElement systemBalanceMainTree = new JalmeNia.Revit.RHeating.Balance.TreeElement();
                systemBalanceMainTree.AddChild(bt1);
                systemBalanceMainTree.AddChild(bt2);


                JalmeNia.Revit.RHeating.Balance.BalancingForm bsf = new JalmeNia.Revit.RHeating.Balance.BalancingForm(
                    _uiApp, true, Localization.GetString("commandBalanceSystem"));

                bsf.Init(systemBalanceMainTree);

                bsf.ShowDialog();

                if (bsf.DialogResult == DialogResult.OK)
                {
                    tran.Commit();
                }
                else
                {
                    tran.RollBack();
                }
            }
            catch
            {
                if (tran.GetStatus() == TransactionStatus.Started)
                {
                    tran.RollBack();
                }
            }
        }

        /// <summary>
        /// Pre-order walk: each element that has PressureDropB gets
        /// CalculationsForSystem.CalculateParameters before its children are visited. Elements
        /// without the parameter are passed through to their children.
        /// </summary>
        private void CalculateParameters(JalmeNia.Revit.RHeating.Balance.TreeElement e)
        {
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            var p = e.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName);

            if (p != null)
            {
                new CalculationsForSystem(e.Element).CalculateParameters();
            }

            foreach (var item in e.Childs)
            {
                CalculateParameters(item);
            }
        }

        /// <summary>
        /// Sets PressureDropB to 0.000001 on every element that has it, including the elements
        /// whose Balanced value of 1 makes ZeroBalancingTree skip them.
        /// </summary>
        private void ZeroBalancingTree2(JalmeNia.Revit.RHeating.Balance.TreeElement e)
        {
            if (_uiApp != null && _uiApp.Application.Language == LanguageType.Russian)
            {
                GlobalRadiatorParameters.supplyDirection = "Приточная";
                GlobalRadiatorParameters.returnDirection = "Обратная";
            }

            var p = e.Element.GetParameter(GlobalRadiatorParameters.PressureDropB_ParameterName);

            if (p != null)
            {
                p.Set(0.000001);
            }

            foreach (var item in e.Childs)
            {
                ZeroBalancingTree2(item);
            }
        }
    }

}
