namespace NorveNex.Droid
{
    public partial class Resource
    {
        public partial class Styleable
        {
            private Styleable()
            {
            }
        }

        public class Xml
        {
            public const int chart_palettes_dark_selected = 2132017152;
            public const int chart_palettes_default_dark = 2132017153;
            public const int chart_palettes_default_light = 2132017154;
            public const int chart_palettes_light_selected = 2132017155;
            public const int file_paths = 2132017156;
            public const int image_share_filepaths = 2132017157;
            public const int network_security_config = 2132017158;
            public const int xamarin_essentials_fileprovider_file_paths = 2132017159;

            static Xml()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Xml()
            {
            }
        }
    }
}
