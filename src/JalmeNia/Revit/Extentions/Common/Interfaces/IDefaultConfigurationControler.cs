namespace JalmeNia.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// The default configuration behind a multiconfiguration controller.
    /// </summary>
    public interface IDefaultConfigurationControler
    {
    }
}
