/*
 * Declares named values that C# numbers implicitly from zero in declaration order, so inserting or
 * reordering members shifts later integer values.
 */
namespace JalmeNia.ElementExtentions.StorageClasses.CNC.DataClasses;

public enum CncType
{
    Metroll,
    Howick,
    SimpleLog,
    HowickMetroll,
    HowickMetrollLog,
    /// <summary>
    /// None is not first, so default(CncType) is Metroll (value 0), not None.
    /// </summary>
    None,
    PinacleX5,
    HundeggerSC1,
    HundeggerBvx21,
    RandekCutSawSPL728, 
    BTLX,
    WUP,
    CDT4,
    BTL,
    BtlCltPanels,
    MetCon,
    ScotSim,
    HowickV2,
    RoyalAMS_XL206,
    BvxCltPanels, //Hundegger
    Pinnacle, //Pinnacle
    EasyFrameEstiFrame,
    SpidaCncMachine,
    KnudsonKfsT1420,
    MiTekEhxIN4HornetSaw, 
    Arkitech,
    EasyFrameEzx
}
