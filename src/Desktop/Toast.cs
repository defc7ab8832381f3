namespace Evtetro.Common
{
    /// <summary>A short message shown over the screen for Duration milliseconds.</summary>
    public class Toast
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public int Duration { get; set; }
    }
}
