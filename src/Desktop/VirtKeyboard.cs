namespace Evtetro.WMS.Desktop
{
    /// <summary>The on-screen keyboard's state as the input code tracks it.</summary>
    public class VirtKeyboard
    {
        public bool Visible { get; set; }
    }
}
