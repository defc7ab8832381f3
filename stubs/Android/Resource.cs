// Stands in for the app project's generated Resource.designer.cs (Android resource ids the code names).
namespace Evtetro.WMS.Desktop
{
    public static class Resource
    {
        public static class Mipmap
        {
            public const int appicon = 0x7f030000;
        }

        public static class Style
        {
            public const int Theme_Normal = 0x7f0c0000;
        }
    }
}
