/*
 * Checks small helpers against the Revit API types: a line equality comparer inside a HashSet, the
 * add and delete rules of InsertedElementData, collecting elements of one class from a document,
 * and the uid checks of the additional calculated parameter infos. Each test builds its own
 * objects, so no state passes between tests.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using JalmeNia.ElementExtentions.StorageClasses;
using JalmeNia.BimCore.Services.ElementProviders;
using JalmeNia.Geometry;
using JalmeNia.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses;
using Xunit;

public class RevitStubPartsTests
{
    [Fact]
    public void LineComparerKeepsOneOfEqualLines()
    {
        XYZ a = new XYZ(0, 0, 0), b = new XYZ(1, 2, 0);
        // The second line is built from fresh XYZ values with the same end points as the first, so
        // the comparer has to compare coordinates rather than references. The third line differs
        // only in its end Z, so two lines remain.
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
        // Deleting an element that was never added leaves both items in place. Deleting the second
        // item's inserted element then leaves only the first item.
        data.Delete(Add());
        Assert.Equal(2, data.Items.Count);
        data.Delete(inserted);
        Assert.Same(kept, Assert.Single(data.Items));
    }

    [Fact]
    public void ElementsProviderOfTypeReturnsTheElementsOfThatClass()
    {
        var doc = new Document();
        var instance = doc.Add(new FamilyInstance());
        doc.Add(new Level());
        Assert.Same(instance, Assert.Single(new ElementsProviderOfType(typeof(FamilyInstance)).Provide(doc)));
    }

    [Fact]
    public void AdditionalParamInfosAreRecognisedByTheirOwnCheckOnly()
    {
        var byConfig = AdditionalCalculatedParamInfoUtils.ConstructByConfigurationParamInfo();
        var sortMark = AdditionalCalculatedParamInfoUtils.ConstructSortMarkNumberParameterData();
        Assert.True(byConfig.Uid.IsByConfigParam());
        Assert.False(byConfig.Uid.IsCalculatedSortMarkParamGuid());
        Assert.True(AdditionalCalculatedParamInfoUtils.ConstructCreateSharedParamParamInfo().Uid.IsCreateSharedParamGuid());
        Assert.True(sortMark.Uid.IsCalculatedSortMarkParamGuid() && sortMark.IsReadOnly);
        // The lower-cased uid fails IsByConfigParam, so the check is case-sensitive.
        Assert.False(byConfig.Uid.ToLowerInvariant().IsByConfigParam());
        Assert.False(string.IsNullOrEmpty(byConfig.Name));
    }
}
