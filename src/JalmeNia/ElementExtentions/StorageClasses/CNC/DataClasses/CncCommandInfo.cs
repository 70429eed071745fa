/*
 * Holds one CNC command with its code string, distance from the start or end, length and tolerance
 * in a mutable object whose properties read and write private fields directly.
 */
using System.ComponentModel;

namespace JalmeNia.ElementExtentions.StorageClasses.CNC.DataClasses;

public class CncCommandInfo : INotifyPropertyChanged
{

    /// <summary>
    /// Leaves the command at its default value, the numbers at zero and the code as an empty
    /// string.
    /// </summary>
    public CncCommandInfo()
    {
    }

    /// <summary>
    /// Stores each argument as given with no checks; length comes before tolerance here, unlike the
    /// property order.
    /// </summary>
    public CncCommandInfo(CncCommand command, string commandCode, double dimensionFromStartEnd, double commandLength, double commandTolerance)
    {
        this.command = command;
        this.commandCode = commandCode;
        this.dimensionFromStartEnd = dimensionFromStartEnd;
        this.commandLength = commandLength;
        this.commandTolerance = commandTolerance;
    }

    public CncCommand Command { get => command; set => command = value; }
    public string CommandCode { get => commandCode; set => commandCode = value; }
    public double DimensionFromStartEnd { get => dimensionFromStartEnd; set => dimensionFromStartEnd = value; }
    public double CommandTolerance { get => commandTolerance; set => commandTolerance = value; }
    public double CommandLength { get => commandLength; set => commandLength = value; }

    CncCommand command;
    double commandLength;
    double dimensionFromStartEnd;
    double commandTolerance;
    /// <summary>
    /// Starts empty rather than null, so CommandCode stays non-null unless null is assigned.
    /// </summary>
    string commandCode = "";

    public event PropertyChangedEventHandler? PropertyChanged;
}
