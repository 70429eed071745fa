/*
 * An empty interface; ICutsPrecollector.CollectPossibleCuts takes it as its input.
 */
namespace JalmeNia.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;

public interface IParsedElement
{
}
