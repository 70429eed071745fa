/*
 * An empty model class; ICutsPrecollector.CollectPossibleCuts takes a list of it.
 */
namespace JalmeNia.GeometryAnalyzer.Models;

public class FaceInfo
{
}
