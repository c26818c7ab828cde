// The ids of the resources under res/ that the head's code names, as aapt gives them (0x7f, type, entry).
namespace NorveNex.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			// res/drawable/EntryLayout.xml
			public const int EntryLayout = 0x7f080000;

			// res/drawable/spinner_bg.xml
			public const int spinner_bg = 0x7f080001;
		}

		public partial class Id
		{
			// res/layout/Toolbar.xml
			public const int toolbar = 0x7f0a0000;
		}

		public partial class Layout
		{
			// res/layout/Tabbar.xml
			public const int Tabbar = 0x7f0d0000;

			// res/layout/Toolbar.xml
			public const int Toolbar = 0x7f0d0001;
		}

		public partial class Style
		{
			// res/values/styles.xml
			public const int MainTheme = 0x7f120000;
		}
	}
}
