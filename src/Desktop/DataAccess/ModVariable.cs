namespace Evtetro.Common.Model
{
    /// <summary>
    /// A variable of a modification.
    /// </summary>
    public class ModVariable
    {
    }
}
