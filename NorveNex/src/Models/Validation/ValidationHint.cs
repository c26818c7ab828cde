/*
 * Evaluates a tree of on-screen hints against a value. A Required hint is a leaf that passes when
 * its regular expression matches. A RequireXofList hint passes when at least ChildrenThatMustPass
 * of its children both match and count as valid. Validate stores each outcome in IsValid on every
 * hint it visits, including the children, so the screen can read each hint's state after one call
 * on the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace NorveNex.Models.Validation
{
	public class ValidationHint
	{
		/// <summary>
		/// The members are numbered 1 and 2, so the default value 0 matches neither. A hint whose
		/// HintType is never set makes Validate throw InvalidOperationException.
		/// </summary>
		public enum ValidationHintType
		{
			Required = 1,
			RequireXofList = 2,
		}

        /// <summary>
        /// Whether or not to display this hint on the validation screen
        /// </summary>
		public bool DisplayOnScreen { get; set; } = true;

        /// <summary>
        /// Whether the validity of this hint counts towards the validity of the control
        /// </summary>
        public bool CountAsValid { get; set; } = true;

		/// <summary>
		/// Type of validation for this control
		/// </summary>
		public ValidationHintType HintType { get; set; }

		/// <summary>
		/// Regular expression to validate by
		/// </summary>
		public string Regex { get; set; }

		/// <summary>
		/// Message to display to the user when the controls validity changes
		/// </summary>
		public string HintMessage { get; set; }

		/// <summary>
		/// If this is a list of hints (See ValidationHintType.RequireXofList) it determines how many of the children must pass before the parent is considered valid
		/// </summary>
		public int? ChildrenThatMustPass { get; set; }

		/// <summary>
		/// If this is a list of hints (See ValidationHintType.RequireXofList) it is the list of child hints
		/// </summary>
		public List<ValidationHint> ChildrenHints { get; set; }

		/// <summary>
		/// Whether or not the current value for this hint is valid
		/// </summary>
		public bool IsValid { get; set; }

        /// <summary>
        /// HintType must be set before Validate is called, together with Regex for a Required hint
        /// or ChildrenHints for a RequireXofList hint.
        /// </summary>
        public ValidationHint()
		{

		}

        /// <summary>
        /// Create a ValidationHint that requires the given regular expression to match.
        /// </summary>
        /// <param name="hintMessage">Message to display to user when validity changes to valid</param>
        /// <param name="regex">Regular expression to evaluate validity by</param>
        public ValidationHint(string hintMessage, string regex)
			: this(ValidationHintType.Required, hintMessage, regex, null)
		{
		}

        /// <summary>
        /// When countAsValid is false the hint still updates its own IsValid, but it never adds to
        /// a parent's pass count.
        /// </summary>
        public ValidationHint(string hintMessage, string regex, bool displayOnScreen, bool countAsValid)
            : this(ValidationHintType.Required, hintMessage, regex, null )
        {
            this.DisplayOnScreen = displayOnScreen;
            this.CountAsValid = countAsValid;
        }

		/// <summary>
		/// Create a ValidationHint that requires X of the given list of children hints to pass
		/// </summary>
		/// <param name="hintMessage">Message to show to the user when this ValidationHint validity changes to true</param>
		/// <param name="childrenThatMustPass">How many of the children expressions must evaluate to true before this parent is valid</param>
		/// <param name="children">Children validation hints</param>
		public ValidationHint(string hintMessage, int childrenThatMustPass, params ValidationHint[] children)
			: this( ValidationHintType.RequireXofList, hintMessage, null, childrenThatMustPass, children ) { }

        /// <summary>
        /// Create a ValidationHint of the given type
        /// </summary>
        /// <param name="type">Type of hint</param>
        /// <param name="hintMessage">Message to show when this ValidationHint validity changes to true</param>
        /// <param name="regex">Regular expression to validate by if it is not a list of hints</param>
        /// <param name="childrenThatMustPass">If it is a list of validation hints, how many must pass before this hint is evaluated as true</param>
        /// <param name="children">Validation hints</param>
		public ValidationHint(ValidationHintType type, string hintMessage, string regex, int? childrenThatMustPass, params ValidationHint[] children )
		{
			this.HintType = type;
			this.HintMessage = hintMessage;
			this.Regex = regex;
			this.ChildrenThatMustPass = childrenThatMustPass;
			// ChildrenHints is left null when no children are given. A RequireXofList hint
			// therefore needs at least one child, because Validate loops over the list without a
			// null check. The list is built from the array, so later changes to the array are not
			// seen.
			if (children != null && children.Any())
			{
				this.ChildrenHints = new List<ValidationHint>( children );
			}
		}

        /// <summary>
        /// Determine whether the given value is valid for this ValidationHint
        /// </summary>
        /// <param name="value">Value to validate</param>
        /// <returns>True if the value is valid</returns>
		public bool Validate( string value )
		{
			if (this.HintType == ValidationHintType.Required)
			{
				// The value must not be null, because Regex.IsMatch throws ArgumentNullException
				// for null input.
				this.IsValid = System.Text.RegularExpressions.Regex.IsMatch( value, this.Regex );
			}
			else if (this.HintType == ValidationHintType.RequireXofList)
			{
			    var validCount = 0;
                // Every child is validated, even after enough children have passed, so each
                // child's IsValid is always refreshed for display.
                foreach (ValidationHint childrenHint in this.ChildrenHints) 
				{
                    // The child's Validate runs first, so it runs for every child. If the operands
                    // were swapped, the && short-circuit would skip children with CountAsValid
                    // false, and their IsValid would go stale.
                    if (childrenHint.Validate(value) && childrenHint.CountAsValid)
					{
						validCount++;
					}
				}
                // The comparison uses lifted int? logic, so a null ChildrenThatMustPass always
                // gives false. Example: three children, two must pass, and the first and third
                // match, so validCount is 2 and the hint is valid. A value of 0 makes the hint
                // always valid.
                this.IsValid = validCount >= this.ChildrenThatMustPass;
            }
            else
			{
				throw new InvalidOperationException();
			}
			return this.IsValid;
		}
	}
}
