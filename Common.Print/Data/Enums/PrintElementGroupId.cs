namespace Common.Print.Data.Enums
{
    /// <summary>The group a print element is listed under in the template editor.</summary>
    public enum PrintElementGroupId
    {
        Aud,
    }
}
