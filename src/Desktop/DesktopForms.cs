namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// A screen's set of toolbar actions (Actions) and context actions (ContextActions), carried
    /// like a field so the toolbar can be built from it.
    /// </summary>
    public class DesktopForms : Field
    {
        public DesktopForms(string name) : base(name)
        {
        }
    }
}
