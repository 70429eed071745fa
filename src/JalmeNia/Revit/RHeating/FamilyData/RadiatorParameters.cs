/*
 * Keeps a radiator's parameter values in a name-keyed map and derives heating quantities from
 * them: temperature factor, corrected output, water flow and pressure drops. A second map tracks,
 * per name, whether every merged value agreed, and each getter or update step returns 0 or does
 * nothing when a value it needs is mixed. Recalculate runs the update steps in sequence, and each
 * step stores its result for the next one to read. The static GetData picks, for each element, the
 * lowest-rated family type whose corrected output covers that element's share of its space's heat
 * load. UpdateParameters walks the document's radiators and writes factor, flow and pressure drops
 * back onto each instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System.Windows.Forms;
using JalmeNia.Utilities.Extensions;
using JalmeNia.ElementUtils;
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.RHeating.FamilyData;
using JalmeNia.Revit.UnitUtilities;
using JalmeNia.Utilities;
using Autodesk.Revit.UI;

namespace JalmeNia.Revit.RHeating.FamilyData
{
    public partial class RadiatorParameters
    {
        /// <summary>
        /// Parameter handles used only by UpdateFlow to convert units; RetrieveParameters fills
        /// them when the element constructor is asked to initialise the instance.
        /// </summary>
        private Parameter powerCalculatedP;
        private Parameter flowP;
        /// <summary>
        /// Set only by the element constructor with initInstance true; UpdateFlow and
        /// GetZoneTemperature change behaviour on whether it is null.
        /// </summary>
        private Element radiatorElement;
        private Document _document;
        /// <summary>
        /// Divisor in UpdatePowerCalculated: with FSL 1500 and Length 600, qn = 1500 * 600 / 1000 =
        /// 900.
        /// </summary>
        private double helpLength = 1000;
        private FamilyInstance radiatorInstance;

        /// <summary>
        /// Reset to 0 and recounted on each call to the parameterless UpdateParameters, one per
        /// element that IsRadiator accepts.
        /// </summary>
        public int RadiatorsCount;

        /// <summary>
        /// Values keyed by parameter definition name; every add here is paired with an add to
        /// isValueTheSame, so both maps always hold the same keys.
        /// </summary>
        Dictionary<string, object> values;
        /// <summary>
        /// True while all values merged under a name agree; only SetValueFromList can turn a flag
        /// false, and only SetValue turns it back to true.
        /// </summary>
        Dictionary<string, bool> isValueTheSame;

        public RadiatorParameters()
        {
            values = new Dictionary<string, object>();
            isValueTheSame = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Only this constructor sets _document, which the parameterless UpdateParameters needs for
        /// its collector.
        /// </summary>
        public RadiatorParameters(Document document) : this()
        {
            _document = document;
        }

        public RadiatorParameters(Element element) : this(element, false)
        {
        }

        /// <summary>
        /// Instance parameters are copied first; with initInstance, same-named type parameters then
        /// overwrite them through SetValue, so type values win.
        /// </summary>
        public RadiatorParameters(Element element, bool initInstance) : this()
        {
            foreach (Parameter parameter in element.ParametersSet())
            {
                this.SetValue(parameter.Definition.Name, parameter.GetParameterValue());
            }
            if (initInstance)
            {
                // A type parameter that throws while being read is skipped, and the loop moves on
                // to the rest.
                foreach (Parameter parameter in element.GetObjectTypeAsElement().ParametersSet())
                {
                    try
                    {
                        this.SetValue(parameter.Definition.Name, parameter.GetParameterValue());
                    }
                    catch
                    {

                    }
                }
                // The element must be stored before RetrieveParameters, which reads
                // radiatorElement and radiatorInstance.
                radiatorElement = element;
                radiatorInstance = element as FamilyInstance;
                RetrieveParameters();
            }
        }

        /// <summary>
        /// Looks each handle up on the element, then, when the element is a family instance with a
        /// type, replaces it with the type's lookup whatever that lookup returned.
        /// </summary>
        void RetrieveParameters()
        {
            if (radiatorElement != null)
            {
                powerCalculatedP = radiatorElement.GetParameter(GlobalRadiatorParameters.PowerCalculated_ParameterName);
                if (radiatorInstance != null && radiatorInstance != null && radiatorInstance.Symbol != null)
                {
                    powerCalculatedP = radiatorInstance.Symbol.GetParameter(GlobalRadiatorParameters.PowerCalculated_ParameterName);
                }
                flowP = radiatorElement.GetParameter(GlobalRadiatorParameters.Flow_ParameterName);
                if (radiatorInstance != null && radiatorInstance != null && radiatorInstance.Symbol != null)
                {
                    flowP = radiatorInstance.Symbol.GetParameter(GlobalRadiatorParameters.Flow_ParameterName);
                }
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so a name that was never stored throws KeyNotFoundException
        /// instead of returning false.
        /// </summary>
        public bool IsValueTheSame(string parameter)
        {
            return isValueTheSame[parameter];
        }

        public object GetValue(string parameter)
        {
            return values[parameter];
        }

        /// <summary>
        /// Merges one more element's value: the first value under a name is stored and marked as
        /// agreeing; later values never replace it and only clear the flag when object.Equals says
        /// they differ. Example: 600, 600, then 800 leaves 600 stored with the flag false. Boxed
        /// values of different types, such as an int and a double, count as different.
        /// </summary>
        public void SetValueFromList(string parameter, object value)
        {
            if (!values.ContainsKey(parameter))
            {
                values.Add(parameter, value);
                isValueTheSame.Add(parameter, true);
            }
            if (!values[parameter].Equals(value))
            {
                isValueTheSame[parameter] = false;
            }
        }

        /// <summary>
        /// Always overwrites and sets the flag true, undoing any disagreement recorded by
        /// SetValueFromList.
        /// </summary>
        public void SetValue(string parameter, object value)
        {
            if (!values.ContainsKey(parameter))
            {
                values.Add(parameter, value);
                isValueTheSame.Add(parameter, true);
            }
            values[parameter] = value;
            isValueTheSame[parameter] = true;
        }

        /// <summary>
        /// The temperature value is a ';'-separated string read by position: for "75;65;20" GetTs
        /// gives 75, GetTr 65 and GetTroom 20. A missing name throws, too few fields throw
        /// IndexOutOfRangeException, and double.Parse follows the current culture.
        /// </summary>
        public double GetTs()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.TemperatureValues_ParameterName))
            {
                return double.Parse(GetValue(GlobalRadiatorParameters.TemperatureValues_ParameterName).ToString().Split(';')[0]);
            }
            return 0;
        }

        public double GetTr()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.TemperatureValues_ParameterName))
            {
                return double.Parse(GetValue(GlobalRadiatorParameters.TemperatureValues_ParameterName).ToString().Split(';')[1]);
            }
            return 0;
        }

        public double GetTroom()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.TemperatureValues_ParameterName))
            {
                return double.Parse(GetValue(GlobalRadiatorParameters.TemperatureValues_ParameterName).ToString().Split(';')[2]);
            }
            return 0;
        }

        /// <summary>
        /// Same third field as the instance GetTroom, but any failure, including null, too few
        /// fields or bad text, returns 0.
        /// </summary>
        public static double GetTroom(string temperatureValues)
        {
            try
            {
                return double.Parse(temperatureValues.Split(';')[2]);
            }
            catch (Exception)
            {

                return 0;
            }
        }

        /// <summary>
        /// The unboxing cast throws InvalidCastException unless the stored object is a boxed
        /// double.
        /// </summary>
        public double GetFSL()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.FSL_ParameterName))
            {
                return (double)GetValue(GlobalRadiatorParameters.FSL_ParameterName);
            }
            return 0;
        }

        public double GetLength()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.Length_ParameterName))
            {
                return (double)GetValue(GlobalRadiatorParameters.Length_ParameterName);
            }
            return 0;
        }

        public double GetPowerCalculated()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.PowerCalculated_ParameterName))
            {
                return (double)GetValue(GlobalRadiatorParameters.PowerCalculated_ParameterName);
            }
            return 0;
        }

        /// <summary>
        /// Unlike the other getters it checks the key first, so a missing entry gives 0 instead of
        /// an exception; UpdatePressureDrop relies on this.
        /// </summary>
        public double GetPressureDropB()
        {
            if (values.ContainsKey(GlobalRadiatorParameters.PressureDropB_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.PressureDropB_ParameterName))
            {
                return (double)GetValue(GlobalRadiatorParameters.PressureDropB_ParameterName);
            }
            return 0;
        }

        /// <summary>
        /// Computes ((Ts - Tr) / ln((Ts - Troom) / (Tr - Troom)) / FactorFSL) ^ n. With 75;65;20
        /// the log term is ln(55/45) = 0.2007, so 10 / 0.2007 = 49.83; a FactorFSL of 49.83 gives
        /// 1. If Ts equals Tr the result is NaN. FactorFSL must be stored as a double even though
        /// its flag is not checked.
        /// </summary>
        public double GetFactorTC()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.TemperatureValues_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.n_ParameterName))
            {
                return Math.Pow((GetTs() - GetTr()) / Math.Log((GetTs() - GetTroom()) / (GetTr() - GetTroom())) / (double)GetValue(GlobalRadiatorParameters.FactorFSL_ParameterName), (double)GetValue(GlobalRadiatorParameters.n_ParameterName));
            }
            return 0;
        }

        /// <summary>
        /// Same formula, but the room temperature comes from zoneTemp passed through
        /// DUT_CELSIUS_FromApi instead of from the third temperature field.
        /// </summary>
        public double GetFactorTC(double zoneTemp)
        {
            if (IsValueTheSame(GlobalRadiatorParameters.TemperatureValues_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.n_ParameterName))
            {
                double troom = zoneTemp.DUT_CELSIUS_FromApi();
                return Math.Pow((GetTs() - GetTr()) / Math.Log((GetTs() - troom) / (GetTr() - troom)) / (double)GetValue(GlobalRadiatorParameters.FactorFSL_ParameterName), (double)GetValue(GlobalRadiatorParameters.n_ParameterName));
            }
            return 0;
        }

        /// <summary>
        /// Flow = P / (1.163 * (Ts - Tr)) / 3600, with P taken through DUT_WATTS_FromApi and the
        /// result through DUT_LITERS_PER_SECOND_ToApi. Example before conversion: 1163 / (1.163 *
        /// 10) = 100, then / 3600 = 0.0278.
        /// </summary>
        public double GetFlow(double powerFinal)
        {
            if (IsValueTheSame(GlobalRadiatorParameters.TemperatureValues_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.n_ParameterName))
            {
                return (powerFinal.DUT_WATTS_FromApi() / (1.163 * (GetTs() - GetTr())) / (3600)).DUT_LITERS_PER_SECOND_ToApi();
            }
            return 0;
        }

        /// <summary>
        /// Stores the same value GetFactorTC() returns under the Factor name with its flag true;
        /// when either input is mixed the Factor entry is left as it was.
        /// </summary>
        public void UpdateFactor()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.TemperatureValues_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.n_ParameterName))
            {
                double factor = Math.Pow((GetTs() - GetTr()) / Math.Log((GetTs() - GetTroom()) / (GetTr() - GetTroom())) / (double)GetValue(GlobalRadiatorParameters.FactorFSL_ParameterName), (double)GetValue(GlobalRadiatorParameters.n_ParameterName));
                SetValue(GlobalRadiatorParameters.Factor_ParameterName, factor);
            }
        }

        /// <summary>
        /// Output = qn * factor. Example: FSL 1500, Length 600, factor 0.8 gives 900 * 0.8 = 720. A
        /// Factor entry must already exist, from the element or from UpdateFactor, or the flag
        /// check throws.
        /// </summary>
        public void UpdatePowerCalculated()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.Factor_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.Length_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.FSL_ParameterName))
            {
                double factor = (double)GetValue(GlobalRadiatorParameters.Factor_ParameterName);
                double qn = GetFSL() * GetLength() / helpLength;
                SetValue(GlobalRadiatorParameters.PowerCalculated_ParameterName, qn * factor);
            }
        }

        /// <summary>
        /// Works on the stored values without unit conversion, unlike GetPressureDropR(double). All
        /// six names must exist, and none of them may be mixed.
        /// </summary>
        public void UpdatePressureDropR()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.Flow_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.Factora_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.Factorb_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.kv_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.KCoefficient_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.NominalDiameter_ParameterName))
            {
                double pdr = 0;
                double kCoefficient = (double)GetValue(GlobalRadiatorParameters.KCoefficient_ParameterName);
                double kv = (double)GetValue(GlobalRadiatorParameters.kv_ParameterName);
                double flow = (double)GetValue(GlobalRadiatorParameters.Flow_ParameterName);
                double diameter = (double)GetValue(GlobalRadiatorParameters.NominalDiameter_ParameterName);
                // When kv is effectively zero and K is not, uses the K-coefficient formula, with
                // the nominal diameter scaled by 0.001 inside the circle area pi * d^2 / 4.
                if (Math.Abs(kv) < 0.00001 && Math.Abs(kCoefficient) > 0.00001)
                {
                    pdr = Math.Pow((flow / 1000), 2) * kCoefficient / 2 * 0.98 / Math.Pow((3.14 * Math.Pow((diameter * 0.001), 2)) / 4, 2) * 1000 / (9.8);
                }
                else
                {
                    // Power law 10^(a * log10(flow * 3600) + b), i.e. (flow * 3600)^a * 10^b.
                    // Example: flow 0.01, a = 2, b = 0 gives 36^2 = 1296.
                    double x = (double)GetValue(GlobalRadiatorParameters.Flow_ParameterName) * 3600;
                    pdr = Math.Pow(10, ((double)GetValue(GlobalRadiatorParameters.Factora_ParameterName) * Math.Log10(x) + (double)GetValue(GlobalRadiatorParameters.Factorb_ParameterName)));
                }
                SetValue(GlobalRadiatorParameters.PressureDropR_ParameterName, pdr);
            }
        }

        /// <summary>
        /// Pdv = (flow * 3600 / kv / 1000)^2 * 100000. Example: flow 0.05 and kv 0.18 give 180 /
        /// 0.18 / 1000 = 1, so 100000. A kv within 0.00001 of zero stores 0 instead of dividing.
        /// </summary>
        public void UpdatePressureDropV()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.Flow_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.kv_ParameterName))
            {
                double kv = (double)GetValue(GlobalRadiatorParameters.kv_ParameterName);
                if (Math.Abs(kv) > 0.00001)
                {
                    double pdv = Math.Pow(((double)GetValue(GlobalRadiatorParameters.Flow_ParameterName) * 3600) / kv / 1000, 2) * 100000;
                    SetValue(GlobalRadiatorParameters.PressureDropV_ParameterName, pdv);
                }
                else
                {
                    SetValue(GlobalRadiatorParameters.PressureDropV_ParameterName, 0d);
                }
            }
        }

        /// <summary>
        /// Total is B + R + V, with B counted as 0 when missing or mixed. R and V must both exist
        /// already, because the flag check throws on an unknown name.
        /// </summary>
        public void UpdatePressureDrop()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.PressureDropR_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.PressureDropV_ParameterName))
            {
                double pd = GetPressureDropB() + (double)GetValue(GlobalRadiatorParameters.PressureDropR_ParameterName) + (double)GetValue(GlobalRadiatorParameters.PressureDropV_ParameterName);
                SetValue(GlobalRadiatorParameters.PressureDrop_ParameterName, pd);
            }
        }

        /// <summary>
        /// Rounds factor to 6 places, output, R, V and total to 2, and flow to 3. Math.Round rounds
        /// midpoints to even. Mixed values are left alone, and all six names must exist or the flag
        /// checks throw.
        /// </summary>
        public void Round()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.Factor_ParameterName))
            {
                SetValue(GlobalRadiatorParameters.Factor_ParameterName, Math.Round((double)GetValue(GlobalRadiatorParameters.Factor_ParameterName), 6));
            }
            if (IsValueTheSame(GlobalRadiatorParameters.PowerCalculated_ParameterName))
            {
                SetValue(GlobalRadiatorParameters.PowerCalculated_ParameterName, Math.Round(GetPowerCalculated(), 2));
            }
            if (IsValueTheSame(GlobalRadiatorParameters.Flow_ParameterName))
            {
                SetValue(GlobalRadiatorParameters.Flow_ParameterName, Math.Round((double)GetValue(GlobalRadiatorParameters.Flow_ParameterName), 3));
            }
            if (IsValueTheSame(GlobalRadiatorParameters.PressureDropR_ParameterName))
            {
                SetValue(GlobalRadiatorParameters.PressureDropR_ParameterName, Math.Round((double)GetValue(GlobalRadiatorParameters.PressureDropR_ParameterName), 2));
            }
            if (IsValueTheSame(GlobalRadiatorParameters.PressureDropV_ParameterName))
            {
                SetValue(GlobalRadiatorParameters.PressureDropV_ParameterName, Math.Round((double)GetValue(GlobalRadiatorParameters.PressureDropV_ParameterName), 2));
            }
            if (IsValueTheSame(GlobalRadiatorParameters.PressureDrop_ParameterName))
            {
                SetValue(GlobalRadiatorParameters.PressureDrop_ParameterName, Math.Round((double)GetValue(GlobalRadiatorParameters.PressureDrop_ParameterName), 2));
            }
        }

        /// <summary>
        /// Each step reads what the step before it stored, so the order matters: the factor feeds
        /// the output, the output feeds the flow, and the flow feeds both pressure drops. Rounding
        /// runs last, and only when asked, so that no step computes from a rounded input.
        /// </summary>
        public void Recalculate(bool round)
        {
            this.UpdateFactor();
            this.UpdatePowerCalculated();
            this.UpdateFlow();
            this.UpdatePressureDropR();
            this.UpdatePressureDropV();
            this.UpdatePressureDrop();
            if (round) this.Round();
        }

        /// <summary>
        /// Returns one row per element whose space gives a heat load. Any exception outside the
        /// per-element try discards every row found so far and returns an empty list.
        /// </summary>
        public static List<InsertRadiatorData> GetData(FamilySymbol oFamilySymbol, List<Element> relatedElements)
        {
            List<InsertRadiatorData> inserMaxPowerList = new List<InsertRadiatorData>();
            try
            {
                bool isSelectedOptionFullRoom = true;
                Family oRadiatorFamily = null;
                if (oFamilySymbol.Family != null)
                {
                    oRadiatorFamily = oFamilySymbol.Family;
                }
                if (oRadiatorFamily == null)
                {
                    return inserMaxPowerList;
                }
                IEnumerable<FamilySymbol> symbols = oRadiatorFamily.Symbols();
                // Every type of the family paired with its rated Power and sorted ascending; the
                // query is deferred, so it is re-evaluated for each element it is looped over for.
                var symbolsPower = symbols.Select(symbol => new { symbol, Power = symbol.GetParameterValueAsDoubleNotNullable(GlobalRadiatorParameters.Power_ParameterName) }).OrderBy(a => a.Power).Select(a => new { symbol = a.symbol, Power = a.Power }
                );
                // Elements are grouped by the space number that ElementInfoCS reports, each
                // distinct number handled once.
                foreach (string roomNumber in relatedElements.Select(element => new { element, elementInfo = new ElementInfoCS(element, true) }).Select(a => new { element = a.element, elementNumber = a.elementInfo.SpaceNumber }).Select(a => a.elementNumber).Distinct())
                {
                    // Deferred query: Count() and each foreach re-run it and rebuild
                    // ElementInfoCS, yielding the group's elements in relatedElements order every
                    // time.
                    var elements = relatedElements.Select(element => new { element, elementInfo = new ElementInfoCS(element, true) }).Select(a => new { element = a, Space = a.elementInfo.Space }).Select(a => new { element = a.element, roomNumber = a.element.elementInfo.SpaceNumber }).Where(a => a.roomNumber == roomNumber).Select(a => new { roomNumber = a.roomNumber, element = a.element.element, elementInfo = a.element.elementInfo });
                    int elementsCount = elements.Count();
                    
                    double roomWidth = 0;
                    int wdi = -1;
                    List<WidthData> wdata = new List<WidthData>();
                    // The flag is set true above, so the load is split in proportion to element
                    // width rather than equally.
                    if (isSelectedOptionFullRoom)
                    {
                        foreach (var el1 in elements)
                        {
                            wdi++;
                            double w = 0;
                            double h = 0;
                            BeamUtils.GetWidthAndHeight(el1.element as FamilyInstance, ref w, ref h);
                            roomWidth += w;
                            wdata.Add(new WidthData(wdi, w));
                        }
                        foreach (WidthData widthData in wdata)
                        {
                            // Each element's share is its width over the group total: widths 600
                            // and 400 give 0.6 and 0.4. If every width is 0, the coefficients are
                            // NaN.
                            widthData.WidthCoeficient = widthData.Width / roomWidth;
                        }
                    }
                    // wdi restarts so the second pass lines up by position with wdata, which
                    // relies on the deferred query yielding the same order twice.
                    wdi = -1;
                    foreach (var el in elements)
                    {
                        try
                        {
                            double zoneTemperature = 0;
                            wdi++;
                            double? roomHeating = null;
                            double? heatLoss = null;

                            Space space = el.elementInfo.Space;
                            // An element whose space has no zone is matched against zone
                            // temperature 0; a null space throws, which the per-element catch
                            // turns into skipping that element.
                            if (space.Zone != null)
                            {
                                zoneTemperature = space.Zone.GetParameterValueAsDoubleNotNullable((BuiltInParameter)(-1114308));
                            }

                            // The first space parameter is used unless missing or within 0.001 of
                            // zero; then a second one is tried, and the element is skipped if both
                            // are missing.
                            double? designHeatLoad = space.GetParameterValueAsDoubleNullable((BuiltInParameter)(-1114253));
                            if (designHeatLoad.HasValue)
                            {
                                double val = designHeatLoad.Value;
                                if (Math.Abs(val) > 0.001)
                                {
                                    heatLoss = val;
                                }
                            }
                            if (!heatLoss.HasValue)
                            {
                                heatLoss = el.elementInfo.Space.GetParameterValueAsDoubleNullable((BuiltInParameter)(-1114254));
                            }
                            if (!heatLoss.HasValue)
                            {
                                continue;
                            }
                            if (!isSelectedOptionFullRoom)
                            {
                                roomHeating = heatLoss / elementsCount;
                            }
                            else
                            {
                                // Example: a 2000 load split 0.6/0.4 gives 1200 and 800.
                                roomHeating = heatLoss * wdata[wdi].WidthCoeficient;
                            }
                            if (!roomHeating.HasValue)
                            {
                                continue;
                            }

                            double? recalculatedPower = null;
                            FamilySymbol reccomendedFs = null;

                            double factorTC = -1;
                            RadiatorParameters rpr = null;
                            // Each type is read through the element-only constructor, so only the
                            // type's own parameters feed its temperatures and factor.
                            foreach (var symbolData in symbolsPower)
                            {
                                factorTC = -1;
                                rpr = new RadiatorParameters(symbolData.symbol);
                                double troom = rpr.GetTroom().DUT_CELSIUS_ToApi();
                                double Power = 0;
                                // When the type's rated room temperature, converted with
                                // DUT_CELSIUS_ToApi, matches the zone within 0.001, the type's
                                // stored Factor is used instead of recomputing.
                                if (Math.Abs(troom - zoneTemperature) < 0.001)
                                {
                                    factorTC = symbolData.symbol.GetParameterValueAsDoubleNotNullable(GlobalRadiatorParameters.Factor_ParameterName);
                                    Power = symbolData.Power * factorTC;
                                }
                                else
                                {
                                    factorTC = rpr.GetFactorTC(zoneTemperature);
                                    Power = symbolData.Power * factorTC;
                                }
                                // Walks up the sorted types and stops at the first whose corrected
                                // output is at least the share; if none is, the last,
                                // highest-rated type remains chosen. A NaN share fails the
                                // comparison, so the first type is taken.
                                if (roomHeating.Value > Power)
                                {
                                    recalculatedPower = Power;
                                    reccomendedFs = symbolData.symbol;
                                }
                                else
                                {
                                    recalculatedPower = Power;
                                    reccomendedFs = symbolData.symbol;
                                    break;
                                }
                            }
                            if (!recalculatedPower.HasValue)
                            {
                                continue;
                            }
                            if (reccomendedFs == null)
                            {
                                continue;
                            }
                            // factorTC and recalculatedPower both come from the type the loop
                            // ended on.
                            inserMaxPowerList.Add(new InsertRadiatorData(el.element, reccomendedFs, factorTC, recalculatedPower.Value));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Returns a new empty list rather than the partly filled one.
                return new List<InsertRadiatorData>();
            }
            return inserMaxPowerList;
        }

        /// <summary>
        /// Needs Ts and Tr readable and a known output; with no element the result is stored raw,
        /// otherwise in the units of the flow parameter.
        /// </summary>
        public void UpdateFlow()
        {
            if (IsValueTheSame(GlobalRadiatorParameters.TemperatureValues_ParameterName) && IsValueTheSame(GlobalRadiatorParameters.PowerCalculated_ParameterName))
            {
                if (radiatorElement == null)
                {
                    // Example: 1163 / (1.163 * 10) / 3600 = 0.0278.
                    double flow = GetPowerCalculated() / (1.163 * (GetTs() - GetTr())) / (3600);
                    SetValue(GlobalRadiatorParameters.Flow_ParameterName, flow);
                }
                else
                {
                    double result = 0;
                    // If either handle was not found, flow is stored as 0.
                    if (powerCalculatedP != null && flowP != null)
                    {
                        result = GetPowerCalculated().Parameter_Dut_To_DUT_WATTS(powerCalculatedP) / (1.163 * (GetTs() - GetTr())) / 3600;
                        result = result.Parameter_Dut_To_DUT_LITERS_PER_SECOND(flowP);
                    }
                    SetValue(GlobalRadiatorParameters.Flow_ParameterName, result);
                }
            }
        }

        /// <summary>
        /// Same formula as UpdatePressureDropV, but the flow is converted from API units first and
        /// the result back to API units. The kv threshold here is 0.001; a missing or non-double kv
        /// is caught and gives 0.
        /// </summary>
        public double GetPressureDropV(double Flow)
        {
            try
            {
                double theFlow = Flow.DUT_LITERS_PER_SECOND_FromApi();
                double kv = (double)GetValue(GlobalRadiatorParameters.kv_ParameterName);
                if (Math.Abs(kv) > 0.001)
                {
                    return (Math.Pow(theFlow * 3600 / kv / 1000, 2) * 100000).DUT_PASCALS_ToApi();
                }
            }
            catch (Exception)
            {

            }
            return 0;
        }

        /// <summary>
        /// All eight values are read up front, so a missing or non-double one among them makes the
        /// method return 0. This local helpLength hides the field of the same name.
        /// </summary>
        public double GetPressureDropR(double Flow)
        {
            try
            {
                double kv = (double)GetValue(GlobalRadiatorParameters.kv_ParameterName);
                double KvFactor = (double)GetValue(GlobalRadiatorParameters.KCoefficient_ParameterName);
                double Factora = (double)GetValue(GlobalRadiatorParameters.Factora_ParameterName);
                double Factorb = (double)GetValue(GlobalRadiatorParameters.Factorb_ParameterName);
                double diameter = (double)GetValue(GlobalRadiatorParameters.NominalDiameter_ParameterName);
                double helpFlow = (double)GetValue(GlobalRadiatorParameters.helpFlow_ParameterName);
                double helpLength = (double)GetValue(GlobalRadiatorParameters.helpLength_ParameterName);
                double helpPressure = (double)GetValue(GlobalRadiatorParameters.helpPressure_ParameterName);


                double theFlow = Flow.DUT_LITERS_PER_SECOND_FromApi();
                double theDiameter = diameter.DUT_METERS_FromApi();
                double PressureDropRValue = 0;
                // K formula only when K is positive and kv is not; the diameter is already
                // converted by DUT_METERS_FromApi, so no 0.001 scale appears here.
                if (KvFactor > 0 && kv <= 0)
                {
                    PressureDropRValue = Math.Pow(theFlow / 1000, 2) * KvFactor / 2 * 0.98 / Math.Pow(3.14 * Math.Pow(theDiameter, 2) / 4, 2) * 1000 / 9.8;
                }
                else
                {
                    PressureDropRValue = Math.Pow(10, (Factora * Math.Log10(theFlow * 3600) + Factorb));
                }
                return PressureDropRValue.DUT_PASCALS_ToApi();
            }
            catch (Exception)
            {

            }
            return 0;
        }

        /// <summary>
        /// Accepts a family instance whose category id equals the fixed value below, when its type
        /// either lacks the classification description parameter or carries the radiator
        /// description.
        /// </summary>
        public static bool IsRadiator(Element el)
        {
            if (el is FamilyInstance instance && instance.Category != null)
            {
                if (instance.Category.Id.IntOrLong() == -2001140)
                {
                    Parameter classificationDescription = instance.Symbol.GetParameter(ParameterUtilsAc.GetClassificationDescription());
                    if (classificationDescription == null || classificationDescription.AsString() == JalmeNia.Revit.RHeating.FamilyData.GlobalRadiatorParameters.descriptionRadiators)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects mechanical-equipment instances, not types, and updates each one IsRadiator
        /// accepts, counting them as it goes.
        /// </summary>
        public void UpdateParameters()
        {
            FilteredElementCollector collector = new FilteredElementCollector(_document);
            collector.OfCategory(BuiltInCategory.OST_MechanicalEquipment).WhereElementIsNotElementType();
            RadiatorsCount = 0;
            foreach (Element el in collector)
            {
                if (IsRadiator(el))
                {
                    RadiatorsCount++;
                    UpdateParameters(el as FamilyInstance);
                }
            }
        }

        /// <summary>
        /// Any failure before the writes, such as a missing key, skips this instance silently; each
        /// write then sits in its own try, so one failing write does not stop the later ones.
        /// </summary>
        void UpdateParameters(FamilyInstance familyInstance)
        {
            try
            {
                // A snapshot of instance and type values taken before any write, so later steps
                // use computed locals and these stored values, not what the writes just put on the
                // instance.
                RadiatorParameters rpr = new RadiatorParameters(familyInstance, true);

                double power = 0;
                // Also returns the corrected output through power, which is the input to the flow
                // below.
                double factorTC = rpr.GetFactorTC(familyInstance.Symbol, ref power);
                try
                {
                    familyInstance.SetParameterValue(GlobalRadiatorParameters.FactorTC_ParameterName, factorTC);
                    try
                    {
                        _document.Regenerate();
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception)
                {
                }


                // Flow comes from the corrected output, and both pressure drops come from this
                // flow.
                double flow = rpr.GetFlow(power);
                try
                {
                    familyInstance.SetParameterValue(GlobalRadiatorParameters.Flow_ParameterName, flow);
                    try
                    {
                        _document.Regenerate();
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    double PressureDropR = rpr.GetPressureDropR(flow);
                    familyInstance.SetParameterValue(GlobalRadiatorParameters.PressureDropR_ParameterName, PressureDropR);
                }
                catch (Exception)
                {
                }

                try
                {
                    double PressureDropV = rpr.GetPressureDropV(flow);
                    familyInstance.SetParameterValue(GlobalRadiatorParameters.PressureDropV_ParameterName, PressureDropV);
                }
                catch (Exception)
                {
                }

                try
                {
                    _document.Regenerate();
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Needs radiatorElement, set only by the element constructor with initInstance; returns 0
        /// when the space has no zone.
        /// </summary>
        public double GetZoneTemperature()
        {
            double zoneTemperature = 0;
            ElementInfoCS elementInfo = new ElementInfoCS(radiatorElement, true);

            Space space = elementInfo.Space;
            if (space.Zone != null)
            {
                zoneTemperature = space.Zone.GetParameterValueAsDoubleNotNullable((BuiltInParameter)(-1114308));
            }
            return zoneTemperature;
        }

        /// <summary>
        /// Same choice GetData makes for one type: the stored Factor when rated and zone room
        /// temperatures match within 0.001, else a factor computed for the zone. power = rated
        /// Power * factor, e.g. 1000 * 0.85 = 850.
        /// </summary>
        public double GetFactorTC(FamilySymbol symbol, ref double power)
        {
            double factor = 0;
            double zoneTemperature = GetZoneTemperature();
            double pw = (double)GetValue(GlobalRadiatorParameters.Power_ParameterName);
            if (Math.Abs(GetTroom().DUT_CELSIUS_ToApi() - zoneTemperature) < 0.001)
            {
                factor = symbol.GetParameterValueAsDoubleNotNullable(GlobalRadiatorParameters.Factor_ParameterName);
                power = pw * factor;
            }
            else
            {
                factor = GetFactorTC(zoneTemperature);
                power = pw * factor;
            }
            return factor;
        }

        /// <summary>
        /// One GetData result: the element, the type chosen for it, that type's factor and its
        /// corrected output.
        /// </summary>
        public class InsertRadiatorData
        {
            public Element RelatedElement;
            public Element FamilySymbol;
            public double FactorTC;
            public double RecalculatedPower;

            public InsertRadiatorData()
            {
            }

            public InsertRadiatorData(Element RelatedElement, Element FamilySymbol, double FactorTC, double RecalculatedPower)
            {
                this.RelatedElement = RelatedElement;
                this.FamilySymbol = FamilySymbol;
                this.FactorTC = FactorTC;
                this.RecalculatedPower = RecalculatedPower;
            }
        }

        /// <summary>
        /// Width of one element in a space group and its share of the group's total width; GetData
        /// reads it by list position, which matches Index because items are added in order.
        /// </summary>
        class WidthData
        {
            public int Index;
            public double Width;
            public double WidthCoeficient;
            internal WidthData(int index, double width)
            {
                this.Index = index;
                this.Width = width;
            }
            
        }
    }
}
