/*
 * Builds a 4 by 3 PIN keypad as a Grid. Each key cell stacks a normal image, a hidden pressed
 * image and a transparent button. Pressing shows the pressed image; releasing hides it and passes
 * the key's value, 0 to 9 or 127 for backspace, to the caller's callback. Bottom-left cell (row 3,
 * column 0) gets no key and stays empty.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using NorveNex.UI.UIStandards;

namespace NorveNex.UI.Utilities
{
    public class PinKeypadUtilities
    {
        public static Grid SetupKeypad(Action<int> btnReleasedAction)
        {
            //Create a Grid for our Input buttons
            Grid gridInput = new Grid()
            {
                RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                        },
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                Margin = new Thickness(40d, 0d, 40d, 40d)
            };

            //Create a dictionary of our button values and their respective images
            Dictionary<(string, string, int), (int Row, int Col)> dic = new Dictionary<(string, string, int), (int Row, int Col)>()
                    {
                        {("keypad_1", "keypad_1_pressed", 1), (0, 0)},
                        {("keypad_2", "keypad_2_pressed", 2), (0, 1)},
                        {("keypad_3", "keypad_3_pressed", 3), (0, 2)},
                        {("keypad_4", "keypad_4_pressed", 4), (1, 0)},
                        {("keypad_5", "keypad_5_pressed", 5), (1, 1)},
                        {("keypad_6", "keypad_6_pressed", 6), (1, 2)},
                        {("keypad_7", "keypad_7_pressed", 7), (2, 0)},
                        {("keypad_8", "keypad_8_pressed", 8), (2, 1)},
                        {("keypad_9", "keypad_9_pressed", 9), (2, 2)},
                        {("keypad_0", "keypad_0_pressed", 0), (3, 1)},
                        {("backspace_button", "backspace_button_pressed", 127), (3, 2)}
                    };

            //Loop through our dictionary of input values and situate them correctly in the grid
            foreach (var item in dic)
            {
                //Create the Image
                var img = new Image()
                {
                    Source = item.Key.Item1
                };

                //Create the Image for its pressed state
                var pressed = new Image
                {
                    Source = item.Key.Item2,
                    IsVisible = false
                };

                //Create the Button
                var btn = new Button
                {
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.Transparent
                };

                //Attach our event for when the button is pressed, show it's pressed state image
                btn.Released += (s, e) =>
                {
                    pressed.IsVisible = false;
                    // Each iteration captures its own item, so every button reports its own value,
                    // for example 7 for the cell at row 2, column 0.
                    btnReleasedAction(item.Key.Item3);
                };

                // The pressed image was added after the normal one, so once visible it covers it.
                btn.Pressed += (s, e) =>
                {
                    pressed.IsVisible = true;
                };

                //Add the images and button to the grid
                gridInput.Children.Add(img, item.Value.Col, item.Value.Row);
                gridInput.Children.Add(pressed, item.Value.Col, item.Value.Row);
                // Children added later sit on top, so adding the button last keeps it above both
                // images and lets it receive the touches.
                gridInput.Children.Add(btn, item.Value.Col, item.Value.Row);
            }

            return gridInput;
        }
    }
}
