using System.Collections.Generic;
using Autodesk.Revit.DB;
using JalmeNia.ElementExtentions.StorageClasses;
using JalmeNia.Geometry;
using Xunit;

public class RevitStubPartsTests
{
    [Fact]
    public void LineComparerKeepsOneOfEqualLines()
    {
        XYZ a = new XYZ(0, 0, 0), b = new XYZ(1, 2, 0);
        var lines = new HashSet<Line>(new LineComparer())
        {
            Line.CreateBound(a, b), Line.CreateBound(new XYZ(0, 0, 0), new XYZ(1, 2, 0)), Line.CreateBound(a, new XYZ(1, 2, 3))
        };
        Assert.Equal(2, lines.Count);
        Assert.Contains(Line.CreateBound(a, b), lines);
    }

    [Fact]
    public void InsertedElementDataDeleteRemovesOnlyTheMatchingItem()
    {
        var doc = new Document();
        Element Add() => doc.Add(new FamilyInstance());
        var data = new InsertedElementData();
        var kept = data.AddItem(Add(), Add());
        Element inserted = Add();
        data.AddItem(Add(), inserted);
        data.Delete(Add());
        Assert.Equal(2, data.Items.Count);
        data.Delete(inserted);
        Assert.Same(kept, Assert.Single(data.Items));
    }
}
