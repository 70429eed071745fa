/*
 * Covers small shared types: equality of EntryGuidAndName, the empty cut pre-collector, Argument
 * read through its interface, and the converter that turns a saved RecursiveFilterSetModel into an
 * IFilter. For the converter, Bound supplies two named rule kinds in Available, Rule builds a
 * saved rule from a name and a value, and Construct hands both to ConstructRecursiveFilter.
 */
using System.Collections.Generic;
using Ac.Excel;
using JalmeNia.BimCore.Filtering.ParameterFilters;
using JalmeNia.Common.DTO;
using JalmeNia.Common.Filtering.Interfaces;
using JalmeNia.Common.Filtering.Model;
using JalmeNia.CommonControls.Filtering.Implementations.Persistance;
using JalmeNia.CommonControls.Filtering.Implementations.RecursiveFilter.Model;
using JalmeNia.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using JalmeNia.GeometryAnalyzer.Models;
using JalmeNia.Revit.ExcelReader.Utils;
using Xunit;

public class CommonTests
{
    [Fact]
    public void EntryGuidAndNameIsEqualByGuidOnly()
    {
        var a = new EntryGuidAndName { Guid = "g1", Name = "A" };
        // Two entries with the same GUID and different names compare equal, while different GUIDs
        // do not.
        Assert.Equal(a, new EntryGuidAndName { Guid = "g1", Name = "B" });
        Assert.NotEqual(a, new EntryGuidAndName { Guid = "g2", Name = "A" });
        // The set keeps one element, so the hash code must follow the GUID alone as well.
        Assert.Single(new HashSet<EntryGuidAndName> { a, new EntryGuidAndName { Guid = "g1" } });
    }

    [Fact]
    public void CutsPrecollectorEmptyHandsBackItsOwnList()
    {
        var collector = new CutsPrecollectorEmpty();
        // The inputs are ignored: a null first argument and a one-face list still give back the
        // collector's own Cuts instance.
        Assert.Same(collector.Cuts, collector.CollectPossibleCuts(null, new List<FaceInfo> { new FaceInfo() }));
    }

    [Fact]
    public void ArgumentGivesItsValueThroughIArgument()
    {
        IArgument<int> argument = new Argument<int>(7);
        Assert.Equal(7, argument.Value);
    }

    // Rule kinds a caller hands in: "min" passes numbers at least the value, "max" at most the value.
    private class Bound : IFilterBy<int, string, object>
    {
        private class Rule : IFilter<int>
        {
            public System.Func<int, bool> Test;
            public bool IsPassing(int element) => Test(element);
        }

        public string Name { get; set; }
        public string Parameter => "number";
        /// <summary>
        /// The value is unboxed as int, so a saved value of another type makes the built rule throw
        /// when tested; Name is read inside the lambda, each time the rule is tested.
        /// </summary>
        public IFilter<int> WithValue(object value) =>
            new Rule { Test = n => Name == "min" ? n >= (int)value : n <= (int)value };
    }

    /// <summary>
    /// Saved rules are matched against this list by FilterName; the "no such rule" test shows that
    /// names outside it are skipped.
    /// </summary>
    private static readonly List<IFilterBy<int, string, object>> Available =
        new List<IFilterBy<int, string, object>> { new Bound { Name = "min" }, new Bound { Name = "max" } };

    private static PersitedFilterWithBooleanOperation Rule(string name, int value) =>
        new PersitedFilterWithBooleanOperation { FilterName = name, Value = value };

    private static IFilter<int> Construct(RecursiveFilterSetModel model) =>
        RecursiveFilteringRulesConverterToFilter<int, string>.ConstructRecursiveFilter(model, Available);

    [Fact]
    public void RecursiveFilterCombinesAndOrAndNestedSets()
    {
        var and = Construct(new RecursiveFilterSetModel
        {
            BooleanOperation = FilterBooleanOperation.And,
            Filters = { Rule("min", 2), Rule("max", 5) }
        });
        // 3 passes both min 2 and max 5; 6 fails max 5.
        Assert.True(and.IsPassing(3));
        Assert.False(and.IsPassing(6));

        var or = Construct(new RecursiveFilterSetModel
        {
            BooleanOperation = FilterBooleanOperation.Or,
            Filters = { Rule("max", 1), Rule("min", 9) }
        });
        // 0 passes max 1 and 10 passes min 9, but 5 passes neither rule.
        Assert.True(or.IsPassing(0));
        Assert.True(or.IsPassing(10));
        Assert.False(or.IsPassing(5));

        // n >= 2 AND (n <= 3 OR n >= 8)
        var nested = Construct(new RecursiveFilterSetModel
        {
            BooleanOperation = FilterBooleanOperation.And,
            Filters = { Rule("min", 2) },
            RecursiveSets = new List<RecursiveFilterSetModel>
            {
                new RecursiveFilterSetModel { BooleanOperation = FilterBooleanOperation.Or, Filters = { Rule("max", 3), Rule("min", 8) } }
            }
        });
        // Traced: 3 passes min 2 and max 3; 9 passes min 2 and min 8; 5 passes min 2 but neither
        // inner rule; 1 already fails min 2.
        Assert.True(nested.IsPassing(3));
        Assert.True(nested.IsPassing(9));
        Assert.False(nested.IsPassing(5));
        Assert.False(nested.IsPassing(1));
    }

    [Fact]
    public void RecursiveFilterSkipsUnknownRulesAndFailingSetsPassEverything()
    {
        var skipped = Construct(new RecursiveFilterSetModel
        {
            BooleanOperation = FilterBooleanOperation.And,
            Filters = { Rule("no such rule", 0), Rule("max", 4) }
        });
        // Only max 4 applies, so 4 passes and 5 fails: the unknown rule neither blocks values nor
        // lets everything through.
        Assert.True(skipped.IsPassing(4));
        Assert.False(skipped.IsPassing(5));

        // A set whose Filters list is null, with no operation given, yields a filter that passes
        // any value, int.MaxValue included.
        var failing = Construct(new RecursiveFilterSetModel { Filters = null });
        Assert.True(failing.IsPassing(int.MaxValue));
    }
}
