/*
 * A toolbar that moves focus through a set of labeled entry controls and shows Previous, Next or
 * completion buttons depending on the current position. The constructor maps each entry to its
 * position, subscribes to "UpdatePos" messages from date-picker and plain entry controls, and
 * wires the button taps for the platform. Incoming positions choose which buttons are visible.
 * Previous and Next step Position within range and focus the entry stored at that position, so the
 * message handler and the button handlers share Position.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using System;
using Xamarin.Essentials;
using NorveNex.UI.UIStandards;


namespace NorveNex.UI.ReusableControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EVVORIOToolbar : ContentView
	{
		public delegate void HandleCompletionButton();
		/// <summary>
		/// Invoked by the completion button; when null, tapping it does nothing.
		/// </summary>
		public HandleCompletionButton Callback;

		/// <summary>
		/// Keyed by Entry, so the navigation handlers find an entry by searching the stored
		/// positions rather than by key.
		/// </summary>
		Dictionary<Entry, int> EntryDictionary;	
		public List<Entry> ListOfEntries;

		public string Location;
		public int EntryPosition;

		/// <summary>
		/// Current index, overwritten by each "UpdatePos" message and stepped by Previous and Next.
		/// </summary>
		public int Position;
		public int TotalEntries;

		public EVVORIOToolbar (List<EVVORIOLabeledEntryBase> Entries)
		{
			InitializeComponent ();
			SubscribeToDoAction<EVVORIOLabeledDatepickerEntryControl>();
			SubscribeToDoAction<EVVORIOLabeledEntryControl>();
			
			Device.BeginInvokeOnMainThread(() =>
			{
				MessagingCenter.Send(this, "IsToolbar");
			});
			// Starts in the first-entry layout until a position message arrives.
			JustNext();
			EntryDictionary = new Dictionary<Xamarin.Forms.Entry, int>();
			TotalEntries = Entries.Count;
			foreach (var element in Entries)
			{
				// Dictionary.Add throws if the same Entry object appears twice in the list.
				EntryDictionary.Add((Entry)(element.Entry), element.Position);
			}

			//Device specific code applying to custom button to eliminate visible UI Effect

			switch (Device.RuntimePlatform)
			{
				// On iOS, transparent frames are added to row 1, columns 0, 1 and 2, and their tap
				// recognizers carry the three actions instead of the buttons' Clicked events.
				case Device.iOS:
					//Adding frames on top of previuos, next and completion button to get the actual effects of a button being pressed. 
					Frame previousButtonFrame = new Frame
					{
						HasShadow = false,
						BackgroundColor = Color.Transparent
					};
					TapGestureRecognizer tapGestureRecoganiserPrevious = new TapGestureRecognizer();
					tapGestureRecoganiserPrevious.Tapped += PreviousButtonClicked;
					tapGestureRecoganiserPrevious.NumberOfTapsRequired = 1;
					previousButtonFrame.GestureRecognizers.Add(tapGestureRecoganiserPrevious);
					Toolbar.Children.Add(previousButtonFrame, 0, 1);

					Frame completionButtonFrame = new Frame
					{
						HasShadow = false,
						BackgroundColor = Color.Transparent
					};
					TapGestureRecognizer tapGestureRecoganiserCompletion = new TapGestureRecognizer();
					tapGestureRecoganiserCompletion.Tapped += CompletionButtonClicked;
					tapGestureRecoganiserCompletion.NumberOfTapsRequired = 1;
					completionButtonFrame.GestureRecognizers.Add(tapGestureRecoganiserCompletion);
					Toolbar.Children.Add(completionButtonFrame, 1, 1);

					Frame nextButtonFrame = new Frame
					{
						HasShadow = false,
						BackgroundColor = Color.Transparent
					};
					TapGestureRecognizer tapGestureRecoganiserNext = new TapGestureRecognizer();
					tapGestureRecoganiserNext.Tapped += NextButtonClicked;
					tapGestureRecoganiserNext.NumberOfTapsRequired = 1;
					nextButtonFrame.GestureRecognizers.Add(tapGestureRecoganiserNext);
					Toolbar.Children.Add(nextButtonFrame, 2, 1);
					break;

				// On Android the buttons are wired directly; on any other platform no button
				// handlers are attached.
				case Device.Android:
					PreviousButton.Clicked += PreviousButtonClicked;
					NextButton.Clicked += NextButtonClicked;
					CompletionButton.Clicked += CompletionButtonClicked;
					break;
			}
		}

		public static readonly BindableProperty CompletionString = BindableProperty.Create(
														propertyName: "CompletionButtonText", 
														returnType: typeof(string), 
														declaringType: typeof(EVVORIOToolbar), 
														defaultValue: "", 
														defaultBindingMode: BindingMode.TwoWay, 
														propertyChanged: CompletionTextPropertyChanged);

		public string CompletionButtonText
		{
			get { return (string)GetValue(CompletionString); }
			set { SetValue(CompletionString, value);
			}
		}

		public static void CompletionTextPropertyChanged(BindableObject bindable,
														 object oldValue, object newValue)
		{
			((EVVORIOToolbar)bindable).CompletionButton.Text = newValue?.ToString();
		}

		private void SubscribeToDoAction<T>() where T : class
		{
			// Subscribes once per sender type T, so both entry control types can report their
			// position.
			MessagingCenter.Subscribe<T, int>(this, "UpdatePos", (sender, pos) =>
			{

				this.Position = pos;

				// With TotalEntries 5, position 0 shows only Next, position 4 shows Previous and
				// completion, and 1 to 3 show Previous and Next. With a single entry, position 0
				// matches the first branch, so completion stays hidden.
				if (Position == 0)
				{
					this.JustNext();
				}
				else if (Position == TotalEntries - 1)
				{
					this.PrevandContinue();
				}
				else
				{
					this.NextandPrev();
				}

			});
		}


		void PreviousButtonClicked(object sender, EventArgs e)
		{
			// Stays at 0 on the first entry, so tapping Previous there refocuses the same entry.
			if (Position != 0) {
					Position--;
					}
			if (Position >= 0)
			{
				EntryDictionary.Where(x =>  x.Value == Position).FirstOrDefault().Key.Focus();
			}
		}
		void CompletionButtonClicked(object sender, EventArgs e)
		{
			Callback?.Invoke();
		}


		void NextButtonClicked(object sender, EventArgs e)
		{
			// With TotalEntries 5 and Position 4, Position stays 4 and the last entry is focused
			// again.
			if (Position < TotalEntries - 1)
			{
				Position++;
			}

			if (Position <= TotalEntries - 1)
			{
				EntryDictionary.Where(x => x.Value == Position).FirstOrDefault().Key.Focus();
			}
		}

		public void JustNext()
		{
			PreviousButton.IsVisible = false;
			CompletionButton.IsVisible = false;
			NextButton.IsVisible = true;
		}

		public void NextandPrev()
		{
			PreviousButton.IsVisible = true;
			CompletionButton.IsVisible = false;
			NextButton.IsVisible = true;
		}

		public void PrevandContinue()
		{
			PreviousButton.IsVisible = true;
			CompletionButton.IsVisible = true;
			NextButton.IsVisible = false;
		}
	}
}
