namespace JalmeNia.Revit.RHeating.FamilyData
{
    /// <summary>
    /// How the element-editing FamilyDataForm shows a grid column.
    /// </summary>
    public class ColumnInfo
    {
        public bool ReadOnly { get; set; }
        public bool Hidden { get; set; }
    }
}
