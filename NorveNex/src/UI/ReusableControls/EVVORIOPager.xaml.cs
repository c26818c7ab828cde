/*
 * Draws a row of page-indicator dots into the inner grid when the pager is built. The constructor
 * stores the current page and page count, builds the XAML, then calls addDot. addDot adds one
 * equal-width column and one 8×8 image per page: the current page gets the blue image and the
 * others the default dot. A final 5-star column is added after the dots. The public fields are not
 * read again after construction, so changing them later does not redraw the dots.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVVORIOPager : StackLayout
    {
        public int CurrentPage;
        public int TotalPages;
        /// <summary>
        /// This reads and writes the inner grid's color rather than this layout's own.
        /// </summary>
        public Color BackgroundColor
        {
            get => grid.BackgroundColor;
            set => grid.BackgroundColor = value;
        }

        public EVVORIOPager(int currentPage, int totalPages)
        {
            this.CurrentPage = currentPage;
            this.TotalPages = totalPages;
            InitializeComponent();
            addDot();
        }

        public void addDot()
        {
            // CurrentPage is compared with a zero-based index. For TotalPages 3 and CurrentPage 1,
            // three star columns are added and the middle dot is blue. A CurrentPage outside
            // 0..TotalPages-1 leaves every dot gray, and TotalPages 0 adds only the trailing
            // column.
            for (int cellNum = 0; cellNum < this.TotalPages; cellNum++)
            {
                if (cellNum == this.CurrentPage)
                {
                    ColumnDefinition currentDot = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), };
                    grid.ColumnDefinitions.Add(currentDot);
                    Image blue_circle = new Image { Source = "blue_circle.png", HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 8), HeightRequest = 8, WidthRequest = 8 };
                    Grid.SetRow(blue_circle, 0);
                    // Dots go in column cellNum + 1, one past the loop index.
                    Grid.SetColumn(blue_circle, cellNum + 1);
                    grid.Children.Add(blue_circle);
                }
                else
                {
                    ColumnDefinition normalDot = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), };
                    grid.ColumnDefinitions.Add(normalDot);
                    Image gray_circle = new Image { Source = "default_Dot.png", HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 8), HeightRequest = 8, WidthRequest = 8 };
                    Grid.SetRow(gray_circle, 0);
                    Grid.SetColumn(gray_circle, cellNum + 1);
                    grid.Children.Add(gray_circle);
                }
            }
            // The 5-star column is added after the loop on every call, so calling addDot again
            // appends another full set of columns and images.
            ColumnDefinition empty_Dot = new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) };
            grid.ColumnDefinitions.Add(empty_Dot);
        }
    }
}
