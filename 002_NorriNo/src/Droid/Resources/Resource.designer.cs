namespace NorriNo.Droid
{
    /// <summary>
    /// Resource ids of Resources/layout (what the Android build generates from that folder).
    /// </summary>
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f0b0001;
            public const int Toolbar = 0x7f0b0002;
        }
    }
}
