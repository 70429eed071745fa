/*
 * Checks the heating rules on the Host sample from JobTests: balancing two radiator circuits, the
 * loss coefficient a fitting gets from its part type and connectors, the radiator formulas of
 * RadiatorParameters, and the selections CommandRunner jobs refuse. A balancing case changes one
 * sample value before the trees are built, then reads PressureDropB and Balanced back from both
 * radiators. A fitting case puts a lone fitting on a piping system with chosen connectors and
 * turns its pressure drop back into ζ.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using JalmeNia.Revit.RHeating;
using JalmeNia.Revit.RHeating.Balance;
using JalmeNia.Revit.RHeating.FamilyData;
using Xunit;
using static JobTests;

/// <summary>
/// The rules the jobs rest on that a single job test does not reach: balancing, fitting losses, the radiator
/// formulas and the selection errors.
/// </summary>
public class RuleTests
{
    // The circuits of the sample in Pa (radiator + supply line + return line), fitting losses ζ·v²/2·ρ included:
    // R1 803.31 + 421.495 + 466.48 = 1691.285, R2 289.19 + 351.05625 + 404.71875 = 1044.965.
    [Theory]
    [InlineData(null, "", 0, 646.32)]
    [InlineData(2000.0, "", 1064.49, 0)]   // R2's radiator made the larger resistance: 2000 + 351.05625 + 404.71875
    [InlineData(null, "R1 still marked balanced", 0, 646.32)]
    [InlineData(null, "R1's branch pipe with no flow direction", 0, 646.32)]
    [InlineData(null, "R1 without PressureDropB", 0, 0)]   // R1 then counts its own 803.31 Pa only
    public void BalancingThrottlesEveryCircuitToTheLargestResistance(double? r2RadiatorDrop, string before, double r1Throttle, double r2Throttle)
    {
        // On the unchanged sample R1's circuit is the largest at 1691.285 Pa, so R1 gets no
        // throttle and R2 gets 1691.285 − 1044.965 = 646.32 Pa.
        var h = new Host();
        // A 2000 Pa drop on R2's type makes R2's circuit 2755.775 Pa, so R1 is throttled by
        // 2755.775 − 1691.285 = 1064.49 Pa. The value is multiplied by Host.Ft because results are
        // read back divided by it.
        if (r2RadiatorDrop != null) h[Type600].LookupParameter("Pressure Drop").Set(r2RadiatorDrop.Value * Host.Ft);
        if (before == "R1 still marked balanced") h[R1].LookupParameter("Balanced").Set(1);
        if (before == "R1's branch pipe with no flow direction") h[201].LookupParameter("Flow Direction").Set("");
        // Element has no removal call, so its private parameters list is reached by reflection.
        // Without PressureDropB, R2's 1044.965 Pa becomes the largest circuit, and R1 has nowhere
        // to hold a throttle, which the null-conditional read below turns into 0.
        if (before == "R1 without PressureDropB")
        {
            // The stand-in has no call that takes a parameter off an element.
            var parameters = (List<Parameter>)typeof(Element).GetField("parameters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h[R1]);
            parameters.Remove(h[R1].LookupParameter("PressureDropB"));
        }
        var balancer = new Balancer();
        balancer.BuildBalancingTrees(h[SupplyMain], h[ReturnMain]);
        balancer.BalanceSystem();
        Assert.Equal(r1Throttle, (h[R1].LookupParameter("PressureDropB")?.AsDouble() ?? 0) / Host.Ft, 6);
        Assert.Equal(r2Throttle, h.Value(R2, "PressureDropB"), 6);
        Assert.Equal(1, h.Value(R1, "Balanced"));
        Assert.Equal(1, h.Value(R2, "Balanced"));
    }

    // ζ of a fitting by its part type, its connectors (In count, straight 0 or branch 157 at the in and out connector)
    // and whether it has the Nominal Diameter / Center Radius parameters (elbows: R/DN·10 banded).
    [Theory]
    [InlineData("Tee", 22.5, 1, false, true, 1.9)]
    [InlineData("Tee", 22.5, 2, true, false, 0.4)]
    [InlineData("Tee", 22.5, 1, false, false, 0.3)]
    [InlineData("Tee", 22.5, 2, false, false, 0.2)]
    [InlineData("Tee", null, 1, false, true, 1.3)]
    [InlineData("Tee", null, 2, true, false, 0.9)]
    [InlineData("Tee", null, 2, false, false, 0.6)]
    [InlineData("Tee", null, 2, false, true, 3)]
    [InlineData("Tee", null, 1, true, false, 1.5)]
    [InlineData("Elbow", 7.5, 1, false, false, 1)]      // 7.5/15 → 5: a tight bend loses most
    [InlineData("Elbow", 11.25, 1, false, false, 0.35)] // 7: both first bands, the later wins
    [InlineData("Elbow", 24.0, 1, false, false, 0.2)]   // 16
    [InlineData("Elbow", 45.0, 1, false, false, 0.15)]  // 30
    [InlineData("Elbow", null, 1, false, false, 0.7)]
    [InlineData("Union", 22.5, 1, false, false, 0)]
    public void FittingLossesFollowThePartType(string part, double? centerRadiusMm, int ins, bool branchIn, bool branchOut, double zeta)
    {
        // Equal 7.5 mm in and out radii keep size change out of ζ, so only the part type, the
        // connectors and the bend radius decide it.
        Assert.Equal(zeta, Zeta(part, centerRadiusMm, ins, branchIn, branchOut, 7.5, 7.5), 9);
    }

    [Fact]
    public void TransitionsLoseMoreWideningThanNarrowing()
    {
        // An in radius larger than the out radius narrows and gives ζ 0.5. The reverse widens and
        // gives 1.
        Assert.Equal(0.5, Zeta("Transition", null, 1, false, false, 10, 7.5), 9);
        Assert.Equal(1, Zeta("Transition", null, 1, false, false, 7.5, 10), 9);
    }

    /// <summary>The loss coefficient the balancer gives a fitting at 0.5 m/s in water (loss = ζ · 125 Pa).</summary>
    static double Zeta(string part, double? centerRadiusMm, int ins, bool branchIn, bool branchOut, double rInMm, double rOutMm)
    {
        // The fluid density is 1000 kg/m³ scaled by Host.Ft cubed. At 0.5 m/s, ρ·v²/2 = 1000 ·
        // 0.25 / 2 = 125 Pa, which is the divisor at the end.
        var doc = new Document(new Application());
        var system = doc.Add(new PipingSystem());
        system.AddParameter("Fluid Density", StorageType.Double, 1000 * Math.Pow(Host.Ft, 3), false, null, BuiltInParameter.RBS_PIPE_FLUID_DENSITY_PARAM);
        var fitting = doc.Add(new FamilyInstance { MEPModel = new MechanicalFitting { PartType = (PartType)Enum.Parse(typeof(PartType), part) } });
        // Only fittings given a radius get Nominal Diameter and Center Radius, converted from
        // millimetres by 304.8. A 15 mm diameter with a 22.5 mm radius gives R/DN·10 = 15.
        if (centerRadiusMm != null)
        {
            fitting.AddParameter("Nominal Diameter", StorageType.Double, 15 / 304.8);
            fitting.AddParameter("Center Radius", StorageType.Double, centerRadiusMm.Value / 304.8);
        }
        ConnectorManager cm = fitting.MEPModel.ConnectorManager;
        Connector Add(FlowDirectionType d, bool branch, double rMm)
        {
            Connector c = cm.AddConnector(XYZ.Zero, XYZ.BasisX, d, Domain.DomainPiping, rMm / 304.8, system);
            c.Angle = branch ? Math.PI / 2 : 0;
            return c;
        }
        var te = new TreeElement(fitting) { ConnectorIn = Add(FlowDirectionType.In, branchIn, rInMm), ConnectorOut = Add(FlowDirectionType.Out, branchOut, rOutMm), Velocity = 0.5 / Host.Ft };
        // A tee gets its third connector, a branch, only after ConnectorIn and ConnectorOut are
        // set. It points In when two inflows are asked for and Out otherwise.
        if (part == "Tee") Add(ins == 2 ? FlowDirectionType.In : FlowDirectionType.Out, true, 7.5);
        new Balancer().UpdatePressureDrop(te);
        // Dividing by Host.Ft undoes the internal scaling, and dividing by the 125 Pa dynamic
        // pressure leaves ζ.
        return te.PressureDrop / Host.Ft / 125;
    }

    [Fact]
    public void RadiatorFormulasGiveFactorPowerFlowAndPressureDrops()
    {
        var rp = new RadiatorParameters();
        foreach (var (name, value) in new (string, object)[]
        {
            ("TemperatureValues", "75;65;20"), ("FSL", 1500.0), ("Length", 600.0), ("FactorFSL", 49.83), ("n", 1.3),
            ("FactorA", 2.0), ("FactorB", -2.0), ("kv", 0.9), ("KCoefficient", 0.0), ("Nominal Diameter", 15.0), ("PressureDropB", 100.0),
            ("Factor", 0.0), ("PowerCalculated", 0.0), ("Flow", 0.0), ("PressureDropR", 0.0), ("PressureDropV", 0.0), ("Pressure Drop", 0.0)
        })
        {
            rp.SetValue(name, value);
        }
        rp.Recalculate(true);
        // With 75/65/20 °C the log-mean excess is 10 / ln(55/45). Divided by FactorFSL 49.83 and
        // raised to n 1.3, it scales FSL over a 0.6 m length into the power. The flow divides that
        // power by 1.163 · 10 K.
        double factor = Math.Pow(10 / Math.Log(55 / 45.0) / 49.83, 1.3), power = 1500 * 0.6 * factor, flow = power / (1.163 * 10) / 3600;
        double dropR = Math.Pow(10, 2 * Math.Log10(flow * 3600) - 2), dropV = Math.Pow(flow * 3600 / 0.9 / 1000, 2) * 1e5;
        // Each expected value is rounded as Recalculate rounds it: six places for Factor, three
        // for Flow and two for power and the drops.
        Assert.Equal(Math.Round(factor, 6), (double)rp.GetValue("Factor"));
        Assert.Equal(Math.Round(power, 2), (double)rp.GetValue("PowerCalculated"));
        Assert.Equal(Math.Round(flow, 3), (double)rp.GetValue("Flow"));
        Assert.Equal(Math.Round(dropR, 2), (double)rp.GetValue("PressureDropR"));
        Assert.Equal(Math.Round(dropV, 2), (double)rp.GetValue("PressureDropV"));
        Assert.Equal(Math.Round(100 + dropR + dropV, 2), (double)rp.GetValue("Pressure Drop"));

        // Without a kv the valve adds nothing and the radiator's drop comes from its resistance coefficient.
        rp.SetValue("kv", 0.0);
        rp.SetValue("KCoefficient", 5.0);
        rp.Recalculate(false);
        Assert.Equal(0.0, (double)rp.GetValue("PressureDropV"));
        // With kv 0 the valve term is 0, and KCoefficient 5 turns the flow through the 15 mm
        // bore's cross-section into the resistance drop.
        Assert.Equal(Math.Pow(flow / 1000, 2) * 5 / 2 * 0.98 / Math.Pow(3.14 * 0.015 * 0.015 / 4, 2) * 1000 / 9.8, (double)rp.GetValue("PressureDropR"), 9);
    }

    [Theory]
    [InlineData("BalanceSystem", "message1")]
    [InlineData("BalanceSystem", "message1", SupplyMain, ReturnMain, 201L)]
    [InlineData("BalanceSystem", "message2", SupplyMain, 201L)]
    [InlineData("DeleteBalanceData", "message1", ReturnMain)]
    [InlineData("DeleteBalanceData", "message2", ReturnMain, 251L)]
    [InlineData("ShowSystemElements", "message3", R1)]
    [InlineData("ModifyConnectors", "messageSelectRadiator")]
    [InlineData("ModifyConnectors", "messageSelectRadiator", R1, SupplyMain)]
    public void AJobRefusesASelectionItCannotWorkOn(string job, string message, params long[] selected)
    {
        // Each case gives a job a selection it cannot use. Dialogs expects the named message while
        // the job runs. Afterwards no transaction is left open and R2 carries no throttle, so
        // nothing was written.
        var h = new Host().Select(selected);
        using (new Dialogs().Message(message))
        {
            typeof(CommandRunner).GetMethod(job).Invoke(h.Runner, null);
        }
        Assert.Null(h.Doc.OpenTransaction);
        Assert.Equal(0, h.Value(R2, "PressureDropB"));
    }

    [Fact]
    public void ModifyConnectorsTellsARadiatorByTheExactDescription()
    {
        var h = new Host().Select(R1);
        // IsRadiator still accepts R1 with the title changed to lower-case "radiator".
        // ModifyConnectors answers with messageSelectRadiator all the same, so the job requires
        // the exact description.
        h[Type1000].LookupParameter("OmniClass Title").Set("radiator");
        Assert.True(CommandRunner.IsRadiator(h[R1]));
        using (new Dialogs().Message("messageSelectRadiator"))
        {
            h.Runner.ModifyConnectors();
        }
    }
}
