/*
 * Declares an enum of CNC commands whose only member is None.
 */
namespace JalmeNia.ElementExtentions.StorageClasses.CNC.DataClasses;

public enum CncCommand
{
    None
}
