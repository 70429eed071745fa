namespace JalmeNia.BimCore.Enums
{
    /// <summary>
    /// Where a listed parameter comes from.
    /// </summary>
    public enum ParameterSource
    {
        Family
    }
}
