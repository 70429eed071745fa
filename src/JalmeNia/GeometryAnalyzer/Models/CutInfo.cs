/*
 * An empty model class; ICutsPrecollector returns and stores lists of it.
 */
namespace JalmeNia.GeometryAnalyzer.Models;

public class CutInfo
{
}
