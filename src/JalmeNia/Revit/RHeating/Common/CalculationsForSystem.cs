/*
 * Computes balancing results for a heating element and writes them into its Revit parameters, or
 * resets those parameters to zero. Line pressure drops come from a Balance.Balancer, which builds
 * the supply or return line from the element and reports TotalLineDrop. The summed
 * supply-and-return value is then read back to form the total pressure drop, so
 * CalculateParameters must run those two steps in that order. The k value comes from flow and
 * pressure-drop parameters, looked up on the element and then on its family symbol. Each write
 * needs an existing, writable parameter, and any exception is swallowed, so a failed write leaves
 * the old value.
 */
using System;
using Autodesk.Revit.DB;
using JalmeNia.ElementUtils;

namespace JalmeNia.Revit.RHeating.Common
{
    public class CalculationsForSystem
    {
        /// <summary>
        /// Element used by CalculateParameters. It stays null with the parameterless constructor,
        /// and then CalculateParameters changes nothing because each step returns early on null.
        /// </summary>
        private Element _element;

        public CalculationsForSystem()
        {

        }


        /// <summary>
        /// Binds the element that CalculateParameters works on. A null argument is accepted and
        /// makes that method do nothing.
        /// </summary>
        public CalculationsForSystem(Element element)
        {

            _element = element;
        }

        /// <summary>
        /// Order matters here. CalculateTotalPressureDrop reads the supply-and-return parameter
        /// that CalculateSupplyAndReturnDrop has just written, so swapping them would sum a stale
        /// value. CalculateKValue depends on neither step.
        /// </summary>
        public void CalculateParameters()
        {
            this.CalculateSupplyAndReturnDrop(_element);
            this.CalculateTotalPressureDrop(_element);
            this.CalculateKValue(_element);

        }

        /// <summary>
        /// Builds the line from the element in the supply direction and has the balancer compute
        /// it. The line's TotalLineDrop is then stored in the supply-line pressure drop parameter
        /// of the line's own Element. Null input does nothing.
        /// </summary>
        public void CalculateSupplyLinePressureDrop(Element element)
        {
            if (element != null)
            {
                Balance.Balancer balancer = new Balance.Balancer();
                Balance.TreeElement line = balancer.BuildLine(element, new Balance.TreeWalkDirection(Balance.TreeWalkDirection.Direction.Supply));
                balancer.CalculateSupplyLine(line, false);

                Parameter dropParameter = line.Element.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyLinePressureDrop_ParameterName);
                // The result is written only to an existing, writable parameter stored as a
                // double; otherwise it is discarded.
                if (dropParameter != null && !dropParameter.IsReadOnly && dropParameter.StorageType == StorageType.Double)
                {
                    try
                    {
                        dropParameter.Set(line.TotalLineDrop);
                    }
                    catch
                    {
                    }
                }

            }
        }


        /// <summary>
        /// Works like the supply-line method but walks in the return direction and writes the
        /// return-line pressure drop parameter.
        /// </summary>
        public void CalculateReturnLinePressureDrop(Element element)
        {
            if (element != null)
            {
                Balance.Balancer balancer = new Balance.Balancer();
                Balance.TreeElement line = balancer.BuildLine(element, new Balance.TreeWalkDirection(Balance.TreeWalkDirection.Direction.Return));
                balancer.CalculateReturnLine(line, false);

                Parameter dropParameter = line.Element.GetParameter(FamilyData.GlobalRadiatorParameters.ReturnLinePressureDrop_ParameterName);
                if (dropParameter != null && !dropParameter.IsReadOnly && dropParameter.StorageType == StorageType.Double)
                {
                    try
                    {
                        dropParameter.Set(line.TotalLineDrop);
                    }
                    catch
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Builds both lines from the same element with one balancer and stores the sum of their
        /// TotalLineDrop values on the supply line's Element. For example, supply 1200 plus return
        /// 800 stores 2000.
        /// </summary>
        public void CalculateSupplyAndReturnDrop(Element element)
        {
            if (element != null)
            {
                Balance.Balancer balancer = new Balance.Balancer();
                Balance.TreeElement supplyLine = balancer.BuildLine(element, new Balance.TreeWalkDirection(Balance.TreeWalkDirection.Direction.Supply));
                Balance.TreeElement returnLine = balancer.BuildLine(element, new Balance.TreeWalkDirection(Balance.TreeWalkDirection.Direction.Return));

                balancer.CalculateSupplyLine(supplyLine, false);
                balancer.CalculateReturnLine(returnLine, false);

                Parameter dropParameter = supplyLine.Element.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyAndReturnLinePressureDrop_ParameterName);
                if (dropParameter != null && !dropParameter.IsReadOnly && dropParameter.StorageType == StorageType.Double)
                {
                    try
                    {
                        dropParameter.Set(supplyLine.TotalLineDrop + returnLine.TotalLineDrop);
                    }
                    catch
                    {
                    }
                }
            }
        }

      

        /// <summary>
        /// Total equals the supply-and-return drop plus PressureDrop, all read from the element
        /// itself with no symbol fallback; for example, 2000 plus 3500 stores 5500. Nothing is
        /// written if any of the three parameters is missing, or if the target is read-only or not
        /// a double.
        /// </summary>
        public void CalculateTotalPressureDrop(Element element)
        {
            if (element != null)
            {
                Parameter suuplyReturn = element.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyAndReturnLinePressureDrop_ParameterName);
                Parameter pressureDrop = element.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDrop_ParameterName);
                Parameter totallPressureDrop = element.GetParameter(FamilyData.GlobalRadiatorParameters.TotalPressureDrop_ParameterName);

                if (suuplyReturn != null && pressureDrop != null && totallPressureDrop != null && totallPressureDrop != null && !totallPressureDrop.IsReadOnly && totallPressureDrop.StorageType == StorageType.Double)
                {
                    try
                    {
                        totallPressureDrop.Set(suuplyReturn.AsDouble()+ pressureDrop.AsDouble());
                    }
                    catch
                    { 
                    }
                }

            }
        }




        /// <summary>
        /// Stores kv = (flow × 3.6 / helpFlow) / sqrt((pressureDropB + drop) / helpPressure /
        /// 100000), where the drop is PressureDropV or PressureDropR.
        /// </summary>
        public void CalculateKValue(Element element)
        {
            if (element != null)
            {
                Parameter pressureDropB = element.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropB_ParameterName);
                Parameter flow= element.GetParameter(FamilyData.GlobalRadiatorParameters.Flow_ParameterName);
                Parameter helpFlow= element.GetParameter(FamilyData.GlobalRadiatorParameters.helpFlow_ParameterName);
                Parameter userMode= element.GetParameter(FamilyData.GlobalRadiatorParameters.IntegratedData_ParameterName);
                Parameter PressureDropV= element.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropV_ParameterName);
                Parameter PressureDropR= element.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropR_ParameterName);
                Parameter helpPressure= element.GetParameter(FamilyData.GlobalRadiatorParameters.helpPressure_ParameterName);
                Parameter kvValue = element.GetParameter(FamilyData.GlobalRadiatorParameters.kvValue_ParameterName);

                FamilyInstance instance = element as FamilyInstance;

                // For a family instance, any input parameter missing on the instance is looked up
                // on its type (Symbol) instead.
                if (instance != null)
                {
                    if (pressureDropB == null) pressureDropB = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropB_ParameterName);
                    if (flow == null) flow = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.Flow_ParameterName);
                    if (helpFlow == null) helpFlow = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.helpFlow_ParameterName);
                    if (userMode == null) userMode = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.IntegratedData_ParameterName);
                    if (PressureDropV == null) PressureDropV = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropV_ParameterName);
                    if (PressureDropR == null) PressureDropR = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropR_ParameterName);
                    if (helpPressure == null) helpPressure = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.helpPressure_ParameterName);
                    if (kvValue == null) kvValue = instance.GetParameter(FamilyData.GlobalRadiatorParameters.kvValue_ParameterName);

                }


                // These six parameters are required. userMode and PressureDropR are optional and
                // only decide which drop is added to pressureDropB.
                if (kvValue != null && flow != null && helpFlow != null  && pressureDropB != null &&  PressureDropV!=null && helpPressure != null)
                {

                    try
                    {
                        // value stays 0 when pressureDropB is not positive, and that 0 is still
                        // written below, so any earlier kv value is cleared.
                        double value = 0;
                        if (userMode != null && PressureDropR!=null)
                        {
                            if (pressureDropB.AsDouble() > 0)
                            {
                                double PressureDrop = PressureDropV.AsDouble();
                                // A userMode of 1 selects PressureDropR as the added drop; any
                                // other value keeps PressureDropV.
                                if (userMode.AsInteger() == 1)
                                {
                                    PressureDrop = PressureDropR.AsDouble();
                                }
                                // Example: flow 10, helpFlow 1, pressureDropB 20000, drop 5000 and
                                // helpPressure 1 give 36 / sqrt(25000 / 100000) = 36 / 0.5 = 72.
                                value = ((flow.AsDouble() * 3.6) / helpFlow.AsDouble()) / System.Math.Sqrt((pressureDropB.AsDouble()+ PressureDrop) / helpPressure.AsDouble() / 100000);
                            }
                        }
                        else
                        {
                            // Without userMode or PressureDropR, PressureDropV is always the added
                            // drop.
                            if (pressureDropB.AsDouble() > 0)
                            {

                                value = ((flow.AsDouble() * 3.6) / helpFlow.AsDouble()) / System.Math.Sqrt((pressureDropB.AsDouble() + PressureDropV.AsDouble()) / helpPressure.AsDouble() / 100000);
                            }
                        }
                        // The write is skipped for a read-only parameter. Exceptions from reading
                        // or setting are caught, which leaves the old value in place.
                        if (!kvValue.IsReadOnly)
                        {
                            kvValue.Set(value);
                        }
                    }
                    catch
                    {
                        
                    }
                }
            }

        }


        /// <summary>
        /// Walks the tree depth-first and resets each node's element before visiting its Childs. A
        /// node with no Element is skipped, but its children are still visited.
        /// </summary>
        public void DeleteBalanceData(Balance.TreeElement e)
        {

            Element element = e.Element;
            if (element != null)
            {
                DeleteBalanceData(element);
            }


            foreach (Balance.TreeElement te in e.Childs)
            {
                DeleteBalanceData(te);
            }
        }

        /// <summary>
        /// Resets the balanced flag, pressureDropB, the kv value, and the supply-and-return, total,
        /// supply-line and return-line pressure drops to zero on one element. Null input does
        /// nothing.
        /// </summary>
        public void DeleteBalanceData(Element element)
        {

            if (element != null)
            {
                Parameter balancedParameter = element.GetParameter(FamilyData.GlobalRadiatorParameters.Balanced_ParameterName);
                Parameter pressureDropB = element.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropB_ParameterName);

                Parameter kvValue = element.GetParameter(FamilyData.GlobalRadiatorParameters.kvValue_ParameterName);
                Parameter supplyAndReturn = element.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyAndReturnLinePressureDrop_ParameterName);
                Parameter totalPressureDrop = element.GetParameter(FamilyData.GlobalRadiatorParameters.TotalPressureDrop_ParameterName);
                Parameter supplyLinePressureDrop = element.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyLinePressureDrop_ParameterName);
                Parameter returnLinePressureDrop = element.GetParameter(FamilyData.GlobalRadiatorParameters.ReturnLinePressureDrop_ParameterName);


                FamilyInstance instance = element as FamilyInstance;


                // Each parameter is looked up on the element first, then on the instance, then on
                // its family Symbol when one exists; the first non-null result is used.
                if (instance != null)
                {
                    if (balancedParameter == null)
                        balancedParameter = instance.GetParameter(FamilyData.GlobalRadiatorParameters.Balanced_ParameterName);

                    if (pressureDropB == null)
                        pressureDropB = instance.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropB_ParameterName);

                    if (kvValue == null)
                        kvValue = instance.GetParameter(FamilyData.GlobalRadiatorParameters.kvValue_ParameterName);

                    if (supplyAndReturn == null)
                        supplyAndReturn = instance.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyAndReturnLinePressureDrop_ParameterName);

                    if (totalPressureDrop == null)
                        totalPressureDrop = instance.GetParameter(FamilyData.GlobalRadiatorParameters.TotalPressureDrop_ParameterName);

                    if (supplyLinePressureDrop == null)
                        supplyLinePressureDrop = instance.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyLinePressureDrop_ParameterName);

                    if (returnLinePressureDrop == null)
                        returnLinePressureDrop = instance.GetParameter(FamilyData.GlobalRadiatorParameters.ReturnLinePressureDrop_ParameterName);

                    if (instance.Symbol != null)
                    {
                        if (balancedParameter == null)
                            balancedParameter = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.Balanced_ParameterName);

                        if (pressureDropB == null)
                            pressureDropB = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.PressureDropB_ParameterName);

                        if (kvValue == null)
                            kvValue = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.kvValue_ParameterName);

                        if (supplyAndReturn == null)
                            supplyAndReturn = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyAndReturnLinePressureDrop_ParameterName);

                        if (totalPressureDrop == null)
                            totalPressureDrop = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.TotalPressureDrop_ParameterName);

                        if (supplyLinePressureDrop == null)
                            supplyLinePressureDrop = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.SupplyLinePressureDrop_ParameterName);

                        if (returnLinePressureDrop == null)
                            returnLinePressureDrop = instance.Symbol.GetParameter(FamilyData.GlobalRadiatorParameters.ReturnLinePressureDrop_ParameterName);
                    }
                }


                // Balanced is set through the integer overload (0) and the others through the
                // double overload (0.0). Each write is guarded separately, so one failure does not
                // stop the rest.
                if (balancedParameter != null && !balancedParameter.IsReadOnly)
                {
                    try
                    {
                        balancedParameter.Set(0);
                    }
                    catch
                    {

                    }
                }


                if (pressureDropB != null && !pressureDropB.IsReadOnly)
                {
                    try
                    {
                        pressureDropB.Set(0.0);
                    }
                    catch
                    {

                    }
                }


                if (kvValue != null && !kvValue.IsReadOnly)
                {
                    try
                    {
                        kvValue.Set(0.0);
                    }
                    catch
                    {

                    }
                }


                if (supplyAndReturn != null && !supplyAndReturn.IsReadOnly)
                {
                    try
                    {
                        supplyAndReturn.Set(0.0);
                    }
                    catch
                    {

                    }
                }

                if (totalPressureDrop != null && !totalPressureDrop.IsReadOnly)
                {
                    try
                    {
                        totalPressureDrop.Set(0.0);
                    }
                    catch
                    {

                    }
                }

                if (supplyLinePressureDrop != null && !supplyLinePressureDrop.IsReadOnly)
                {
                    try
                    {
                        supplyLinePressureDrop.Set(0.0);
                    }
                    catch
                    {

                    }
                }

                if (returnLinePressureDrop != null && !returnLinePressureDrop.IsReadOnly)
                {
                    try
                    {
                        returnLinePressureDrop.Set(0.0);
                    }
                    catch
                    {

                    }
                }



            }
        }
    }
}
