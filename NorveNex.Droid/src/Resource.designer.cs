#pragma warning disable 1591

[assembly:global::Android.Runtime.ResourceDesignerAttribute("NorveNex.Droid.Resource", IsApplication=true)]

namespace NorveNex.Droid
{
	
	
	/// <summary>
	///  gets the resource identifiers.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{

		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591

#pragma warning disable 1591

namespace NorveNex.Droid {
	
	
	public partial class Resource {
		
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Boolean {
			
			// aapt resource value: 0x7f050000
			public const int abc_action_bar_embed_tabs = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int abc_config_actionMenuItemAllCaps = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int config_materialPreferenceIconSpaceReserved = 2131034114;
			
			// aapt resource value: 0x7f050003
			public const int mtrl_btn_textappearance_all_caps = 2131034115;
			
			static Boolean() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean() {
			}
		}
	}
}
#pragma warning restore 1591

#pragma warning disable 1591

namespace NorveNex.Droid {
	
	
	public partial class Resource {
		
		public partial class Color {
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
	}
}
#pragma warning restore 1591

namespace NorveNex.Droid {
	
	
    public partial class Resource {
        
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}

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
