/*
 * Ignores the parsed element and faces and returns the settable Cuts list, which starts empty.
 */
using JalmeNia.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using JalmeNia.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace JalmeNia.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;

public class CutsPrecollectorEmpty : ICutsPrecollector
{
    public List<CutInfo> Cuts { get; set; } = [];

    public List<CutInfo> CollectPossibleCuts(
        IParsedElement parsedElement,
        List<FaceInfo> allFacesCur)
    {
        // The stored list itself is returned, so changes callers make to the result also change
        // Cuts.
        return Cuts;
    }
}
