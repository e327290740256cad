// The ids of Resources/, as Android's build generates them into Resource.designer.cs: only the two
// layouts that MainActivity hands to Forms.
namespace SolnoNix.Droid
{
    public partial class Resource
    {
        public static class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }
    }
}
