using Autodesk.Revit.DB;
using JalmeNia.BimCore.Enums;

namespace JalmeNia.BimCore.Models.Parameters
{
    /// <summary>
    /// A parameter offered in a list: its identifier, display name, source, storage type and whether it can be written.
    /// </summary>
    public class ParamInfo
    {
        public ParamInfo()
        {
        }

        public ParamInfo(string uid, string name)
        {
            Uid = uid;
            Name = name;
        }

        public string Uid { get; set; }

        public string Name { get; set; }

        public ParameterSource Source { get; set; }

        public StorageType ParamStorageType { get; set; }

        public bool IsReadOnly { get; set; }
    }
}
