/*
 * Renders validation hints as rows in a grid, one line per visible hint. The constructor stores
 * the hints and calls GenerateHintLines, which clears the grid and walks the hints in order,
 * passing a running row index through CreateHintLine. That method places a line for a Required
 * hint, or a header plus indented child lines for a RequireXofList hint, and returns the next free
 * row.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Telerik.XamarinForms.ConversationalUI;

using NorveNex.Models.Validation;
using NorveNex.UI.ReusableControls;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
	public partial class PasswordHintView : NorveNex.UI.Wizards.WizardContentView
	{
		/// <summary>
		/// Gets a value whether the keyboard is shown
		/// </summary>
		public override bool ShowsKeyboard
		{
			get
			{
				return false;
			}
		}

        public IEnumerable<ValidationHint> Hints { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordHintView"/> class.
		/// </summary>
        public PasswordHintView(IEnumerable<ValidationHint> hints)
		{
            Hints = hints;
			// InitializeComponent must run first, since it creates the hintGrid that
			// GenerateHintLines fills.
			InitializeComponent ();

            GenerateHintLines();
		}

        public void GenerateHintLines()
        {
            // Clearing lets this run again without duplicating lines; Hints must not be null or
            // the loop throws.
            hintGrid.Children.Clear();
            int row = 0;
            foreach(ValidationHint hint in Hints)
            {
                row = CreateHintLine(hint, 0, row, true);
            }
        }

        /// <summary>
        /// Returns the row after the last one used, or the same row when the hint is hidden or of
        /// another type.
        /// </summary>
        public int CreateHintLine(ValidationHint hint, int column, int row, bool showImage)
        {
            if(hint.DisplayOnScreen)
            {
                if(hint.HintType == ValidationHint.ValidationHintType.Required)
                {
                    var validationHintLineItem = new ValidationHintLineView()
                    {
                        LabelText = hint.HintMessage,
                        IsValid = hint.IsValid,
                        ImageVisible = showImage
                    };

                    Grid.SetColumn(validationHintLineItem, column);
                    // The span shrinks with indent, so a line at column 1 spans 2 and ends where a
                    // top-level line does.
                    Grid.SetColumnSpan(validationHintLineItem, 3 - column);
                    Grid.SetRow(validationHintLineItem, row);
                    hintGrid.Children.Add(validationHintLineItem);

                    return row += 1;
                }
                else if(hint.HintType == ValidationHint.ValidationHintType.RequireXofList)
                {
                    // The header always renders as valid and shows its image only once the group
                    // is satisfied, while its children show theirs only until then.
                    var validationHintLineItem = new ValidationHintLineView()
                    {
                        LabelText = hint.HintMessage,
                        IsValid = true,
                        ImageVisible = hint.IsValid
                    };

                    Grid.SetColumn(validationHintLineItem, column);
                    Grid.SetColumnSpan(validationHintLineItem, 3 - column);
                    Grid.SetRow(validationHintLineItem, row);
                    hintGrid.Children.Add(validationHintLineItem);

                    foreach(ValidationHint childHint in hint.ChildrenHints)
                    {
                        // Children take consecutive rows below the header: a header at row 0 with
                        // two children fills rows 0 to 2 and returns 3.
                        row++;
                        CreateHintLine(childHint, column + 1, row, !hint.IsValid);
                    }

                    return row += 1;
                }
            }

            return row;
        }
	}
}
