// Stand-in for Autodesk Revit's API: loading a family from a family file and placing its types (what the maker's
// insert-elements and fitting-insertion code calls). A family symbol carries the connectors its family defines,
// in family coordinates; a placed instance gets them moved to its location.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural = 0, Beam = 1, Brace = 2, Column = 3, Footing = 4, UnknownFraming = 5 }
}

namespace Autodesk.Revit.DB
{
    public partial class FamilySymbol
    {
        ConnectorManager connectorManager;

        /// <summary>Stand-in: the connectors the family defines (family coordinates).</summary>
        public ConnectorManager ConnectorManager => connectorManager ?? (connectorManager = new ConnectorManager { Owner = this });

        internal override IEnumerable<Connector> OwnConnectors() => ConnectorManager.connectors;
    }

    public partial class Document
    {
        /// <summary>
        /// Loads the family of a family file (see ModelFile): a Family named after the file, with the FamilySymbols
        /// the file lists. False (and no family) when a family of that name is loaded already.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            string name = Path.GetFileNameWithoutExtension(filename);
            family = null;
            if (AllElements.OfType<Family>().Any(f => f.Name == name)) return false;
            var source = ModelFile.Read(Application, filename);
            source.Close(false);
            var symbols = source.AllElements.OfType<FamilySymbol>().ToList();
            family = Add(new Family { Name = name, Category = symbols.FirstOrDefault()?.Category });
            foreach (var s in symbols)
            {
                s.Id = ElementId.InvalidElementId;
                s.FamilyId = family.Id;
                Add(s);
            }
            return true;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        /// <summary>
        /// An instance of the symbol at the location (facing +Y, hand +X) with the symbol's connectors. Revit finds
        /// the room and space it stands in from their geometry; the stand-in knows them by their location point only.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            var fi = doc.Add(new FamilyInstance(symbol, location, level));
            foreach (var s in doc.AllElements.OfType<SpatialElement>().Where(s => (s.Location as LocationPoint)?.Point.IsAlmostEqualTo(location, 1e-6) == true))
            {
                if (s is DB.Mechanical.Space) fi.SpaceId = s.Id;
                if (s is DB.Architecture.Room) fi.RoomId = s.Id;
            }
            foreach (Connector c in symbol.ConnectorManager.Connectors)
                fi.MEPModel.ConnectorManager.AddConnector(location + c.Origin, c.BasisZ, c.Direction, c.Domain, c.Radius, null, c.Id);
            return fi;
        }
    }
}
