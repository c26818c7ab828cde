/*
 * A tappable row built on a Grid, with a label bound to Name, an optional icon, and a coloured
 * switch bound to IsToggled that shows only when HasSwitch is true. On a row with a switch, a tap
 * flips IsToggled; the binding moves the switch, and the switch's Toggled event reaches
 * ToggleSwitch. On a row without a switch, a tap runs the tap action instead. ToggleSwitch awaits
 * the toggle callback, and if the callback reports another state it sets the switch back, using
 * ShouldIgnoreNextToggle to skip the Toggled event that this causes.
 */
using NorveNex.UI.UIStandards;
using NorveNex.UI.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls.ButtonList
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EVVORIOButtonCell : Grid
	{
		/// <summary>
		/// Set before IsToggled is changed in code so that ToggleSwitch skips the one Toggled event
		/// this raises; ToggleSwitch clears it again.
		/// </summary>
		private bool ShouldIgnoreNextToggle;
		Color _backgroundColor = Color.White;
		private bool _isToggled;
		public string Name { get; set; }
		public bool HasSwitch { get; set; }
		public Color BackgroundColor
		{
			get => _backgroundColor;
			set
			{
				_backgroundColor = value;
				backgroundView.BackgroundColor = value;
				// The Grid behind backgroundView gets a colour 0.1 lower in luminosity (0.6
				// becomes 0.5), and it shows through while Tap fades backgroundView in from
				// opacity 0.
				base.BackgroundColor = value.WithLuminosity(value.Luminosity - 0.1);
			}
		}
		public bool IsToggled {
			get { return _isToggled; }
			set {
				// PropertyChanged is raised only on a real change, so setting the same value does
				// not push a value to the bound switch.
				if (_isToggled != value) {
					_isToggled = value;
					OnPropertyChanged ();
				}
			}
		}
		public bool IsClicked { get; set; }
		Action OnTap;
		Func<bool, Task<bool>> OnToggle;

		public EVVORIOButtonCell ()
		{
			InitializeComponent ();
		}

		public EVVORIOButtonCell(string name, bool hasSwitch, Action onTap, Func<bool, Task<bool>> onToggle, string iconImageName = null)
		{
			InitializeComponent ();

			Name = name;
			HasSwitch = hasSwitch;
			if (iconImageName != null) {
				Icon.Source = iconImageName;
				Icon.HeightRequest = 50;
				Icon.WidthRequest = 50;
				Icon.Margin = new Thickness(5, 5, 5, 5);
			}
			// The bindings below resolve against the cell itself; the parameterless constructor
			// sets no bindings at all.
			BindingContext = this;

			label.SetBinding (Label.TextProperty, "Name");
			toggleSwitch.SetBinding (IsVisibleProperty, "HasSwitch");
			toggleSwitch.SetBinding (Switch.IsToggledProperty, "IsToggled");

			TapGestureRecognizer tap = new TapGestureRecognizer();
			tap.Tapped += Tap;
			GestureRecognizers.Add(tap);

			OnTap = onTap;
			OnToggle = onToggle;
		}

		/// <summary>
		/// Moves the switch without calling the toggle callback. If the value already matches,
		/// nothing happens, because setting the flag with no Toggled event to consume would swallow
		/// the next real one.
		/// </summary>
		public void SetToggleWithoutAction(bool IsToggled)
		{
			if (IsToggled != this.IsToggled)
			{
				ShouldIgnoreNextToggle = true;
				this.IsToggled = IsToggled;
			}
		}

		public void Tap(object sender, EventArgs e) {
			backgroundView.Opacity = 0;
			backgroundView.FadeTo (1, 500);

			if (HasSwitch) {
				if (IsToggled) {
					IsToggled = false;
				} else {
					IsToggled = true;
				}
			} else {
				if (OnTap != null) {
					if (Device.RuntimePlatform == Device.Android) {
						ButtonUtilities.ClickActionWithDelay ((EVVORIOButtonCell)sender, 425, () => OnTap.Invoke (), false);
					} else {
						OnTap.Invoke ();
					}
				}
			}
		}

		public async void ToggleSwitch(object sender, EventArgs e) {
			if (ShouldIgnoreNextToggle) {
				ShouldIgnoreNextToggle = false;
				return;
			}
			ToggledEventArgs toggledArgs = (ToggledEventArgs)e;
			if (OnToggle != null) {
				var didWork = await OnToggle (toggledArgs.Value);
				// For example, if the user turns the switch on and the callback returns false,
				// IsToggled goes back to false and the Toggled event that follows is skipped.
				if (didWork != toggledArgs.Value) {
					ShouldIgnoreNextToggle = true;
					IsToggled = didWork;
				}
			}
		}
	}
}
