/*
 * Contract for collecting the possible cuts of a parsed element from its faces, with a settable
 * Cuts list.
 */
using JalmeNia.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace JalmeNia.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;

public interface ICutsPrecollector
{
    List<CutInfo> Cuts { get; set; }

    List<CutInfo> CollectPossibleCuts(IParsedElement parsedElement, List<FaceInfo> allFacesCur);
}
