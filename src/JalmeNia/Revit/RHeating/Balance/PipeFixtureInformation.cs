/*
 * Holds an integer SK, set to zero, and a list of long ids, which the constructor starts empty.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using JalmeNia.ElementUtils;
using JalmeNia.Revit.RHeating.FamilyData;

namespace JalmeNia.Revit.RHeating.Balance
{
    public class PipeFixtureInformation
    {
        public int SK = 0;
        public List<long> FixturIdList;

        public PipeFixtureInformation()
        {
            SK = 0;
            this.FixturIdList = new List<long>();
        }
    }
}
