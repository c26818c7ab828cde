/*
 * Stacks rounded buttons vertically inside a scroll view, with Spacing passed through to the inner
 * stack.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public partial class EVVORIORoundedButtonList : ScrollView
    {
        public double Spacing
        {
            get => stackLayout.Spacing;
            set => stackLayout.Spacing = value;
        }
        public double ButtonHeight = 70;
        public EVVORIORoundedButtonList() : base()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Appends the buttons in list order and gives each one a minimum height of ButtonHeight,
        /// which that button's first layout pass uses to raise its HeightRequest; change
        /// ButtonHeight before adding.
        /// </summary>
        public void AddButtons(List<EVVORIORoundedButton> buttons)
        {
            foreach (EVVORIORoundedButton button in buttons)
            {
                stackLayout.Children.Add(button);
                button.MinimumHeightRequest = ButtonHeight;
            }
        }

        public void ClearButtons()
        {
            stackLayout.Children.Clear();
        }
    }
}
