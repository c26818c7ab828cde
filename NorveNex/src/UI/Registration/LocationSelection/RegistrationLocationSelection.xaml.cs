/*
 * Drives a three-level location picker: a state list, then the cities of the chosen state, then
 * the pharmacy locations of the chosen city, where each level is a new instance of this same page
 * pushed onto the navigation stack. The constructor copies the passed sequence into an
 * ObservableCollection, sorts it by lower-cased display name, sets the search prompt and binds the
 * ListView through setList. Tapping a state or city fetches the next level from a service and
 * pushes a new page with CurrentPage + 1, while tapping a location hands it to the callback that
 * every level passes along unchanged. Typing in the search bar shows prefix matches first and then
 * substring matches, and clearing the text rebinds the full sorted list. Every helper branches on
 * CurrType, which the constructor sets before any helper runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NorveNex.Models.Locations;

using NorveNex.Models.Registration;

using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.Registration.LocationSelection;
using NorveNex.DependencyServices;
using NorveNex.UI.ReusableControls;

using PlatformConfiguration = Xamarin.Forms.PlatformConfiguration;

namespace NorveNex.UI.Registration.LocationSelection
{
    public partial class RegistrationLocationSelection : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Full sorted lists for the current level; only the one matching CurrType is filled, and
        /// the other two stay null for the life of the page.
        /// </summary>
        ObservableCollection<Location> LocationList;
        ObservableCollection<City> CityList;
        ObservableCollection<State> StateList;

        /// <summary>
        /// Hold the latest search results; ItemsSource points at one of these only while the search
        /// text is non-empty.
        /// </summary>
        ObservableCollection<Location> FilteredLocationList;
        ObservableCollection<City> FilteredCityList;
        ObservableCollection<State> FilteredStatelist;

        /// <summary>
        /// Set once in the constructor and read by every switch below, so the generic helpers
        /// choose which name property to compare from this value, not from T alone.
        /// </summary>
        LocationType CurrType;

        /// <summary>
        /// Given to the pager, and handed to child pages as CurrentPage + 1 so each level advances
        /// the pager by one.
        /// </summary>
        public int TotalPages;
        public int CurrentPage;
        /// <summary>
        /// State code used by the City level to request locations; the State level never sets it.
        /// </summary>
        public string SelectedState;

        /// <summary>
        /// Only invoked at the Location level; each pushed page receives this same delegate, so the
        /// final tap reaches whoever built the first page.
        /// </summary>
        Action<Location> Callback;

        public enum LocationType
        {
            State,
            City,
            Location
        }

        /// <summary>
        /// chosenElement must be an IEnumerable of the type matching locType (State, City or
        /// Location), otherwise the get*List cast throws InvalidCastException; selectedState is
        /// only stored for the City and Location levels.
        /// </summary>
        public RegistrationLocationSelection(LocationType locType, object chosenElement, int totalPages, int currentPage, Action<Location> callback, string selectedState = null)
        {
            InitializeComponent();

            CurrType = locType;
            TotalPages = totalPages;
            CurrentPage = currentPage;
            Callback = callback; 

            // Each case fills its list and sorts it before setList binds it, so rows first appear
            // in alphabetical order.
            switch (CurrType)
            {
                case LocationType.State:
                    StateList = getStateList(chosenElement);
                    // AlphabetizeList reads CurrType, so CurrType must be assigned above; with a
                    // mismatched CurrType it would return an empty list.
                    StateList = AlphabetizeList(StateList);
                    SearchBar.Placeholder = AppResources.ALW_SearchStatePlaceholder;
                    InstructionLabel.Text = AppResources.ALW_StateInstructions;
                    break;
                case LocationType.City:
                    CityList = getCityList(chosenElement);
                    CityList = AlphabetizeList(CityList);
                    SelectedState = selectedState;
                    SearchBar.Placeholder = AppResources.ALW_SearchCityPlaceholder;
                    InstructionLabel.Text = AppResources.ALW_CityInstructions;
                    break;
                case LocationType.Location:
                    LocationList = getPharmacyList(chosenElement);
                    LocationList = AlphabetizeList(LocationList);
                    SelectedState = selectedState;
                    SearchBar.Placeholder = AppResources.ALW_SearchPharmacyPlaceholder;
                    InstructionLabel.Text = AppResources.ALW_PharmacyInstructions;
                    break;
            }

            setList(CurrType);

            // The pager shows currentPage of totalPages and is placed in column 0, row 5 of
            // contentGrid.
            var pager = new EVVORIOPager(currentPage, totalPages);

            contentGrid.Children.Add(pager, 0, 5);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On Android the window resizes while this page is shown, so the soft keyboard opened
            // by the search bar shrinks the layout instead of panning it.
            if (Device.RuntimePlatform == "Android")
            {
                PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(App.Current.On<PlatformConfiguration.Android>(), PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Switches the app back to Pan mode when this page leaves, so the Resize setting does
            // not carry over to other pages.
            if (Device.RuntimePlatform == "Android")
            {
                PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Application.Current.On<PlatformConfiguration.Android>(), PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
            }
        }


        /// <summary>
        /// Each template builds a fresh cell per row and binds Title to a property chosen by its
        /// string name; renaming StateName, CityName, LocationName or Address on the models leaves
        /// rows blank rather than failing at build time.
        /// </summary>
        public void setList(LocationType locType)
        {
            switch (locType)
            {
                case LocationType.State:
                    ListView.ItemTemplate = new DataTemplate(() =>
                    {
                        RegistrationLocationSelectionViewCell locationCell = new RegistrationLocationSelectionViewCell();
                        locationCell.SetBinding(RegistrationLocationSelectionViewCell.TitleProperty, "StateName");
                        return locationCell;
                    });
                    ListView.ItemsSource = (IEnumerable)StateList;
                    break;
                case LocationType.City:
                    ListView.ItemTemplate = new DataTemplate(() =>
                    {
                        RegistrationLocationSelectionViewCell locationCell = new RegistrationLocationSelectionViewCell();
                        locationCell.SetBinding(RegistrationLocationSelectionViewCell.TitleProperty, "CityName");
                        return locationCell;
                    });

                    ListView.ItemsSource = (IEnumerable)CityList;
                    break;
                case LocationType.Location:
                    ListView.ItemTemplate = new DataTemplate(() =>
                    {
                        RegistrationLocationSelectionViewCell locationCell = new RegistrationLocationSelectionViewCell();
                        locationCell.SetBinding(RegistrationLocationSelectionViewCell.TitleProperty, "LocationName");
                        // Only location rows get a subtitle, bound to Address.
                        locationCell.SetBinding(RegistrationLocationSelectionViewCell.SubtitleProperty, "Address");
                        return locationCell;
                    });

                    ListView.ItemsSource = (IEnumerable)LocationList;
                    break;
            }
        }

        /// <summary>
        /// async void because it is an event handler; the page awaits the service call, so a tap on
        /// another row during loading starts a second request.
        /// </summary>
        async void OnListViewTap(object sender, ItemTappedEventArgs args)
        {
            switch (CurrType)
            {
                case LocationType.State:
                    // The loading screen is hidden before any alert or navigation, whether the
                    // response reports an error or not.
                    await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Loading Cities...");
                    var cityResponse = await GetCityInformationByStateCode.SendGetCityInformationByStateCode(((State)args.Item).StateCode);
                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                    // Three outcomes: a service error shows its message, a null or empty array
                    // shows a fixed message, and in both cases the user stays on this page;
                    // otherwise the city page is pushed.
                    if (cityResponse.IsError)
                    {
                        await DisplayAlert("Error", cityResponse.ErrorMessage, "Dismiss");
                    }
                    else if (cityResponse.JSONArray == null || cityResponse.JSONArray.Count == 0)
                    {
                        await DisplayAlert("Error", "No cities were found.", "Dismiss");
                    }
                    else
                    {
                        var cityObjResponse = new BaseResponseJSONArray<City>()
                        {
                            JSONArray = new List<City>()

                        };

                        // The city service returns bare strings, so each one is wrapped in a City
                        // with only CityName set, e.g. ["Austin", "Dallas"] becomes two City
                        // objects.
                        foreach (string cityName in cityResponse.JSONArray)
                        {
                            cityObjResponse.JSONArray.Add(new City() { CityName = cityName });
                        }

                        // The tapped state's StateCode travels as selectedState, because the City
                        // level needs it for the location request.
                        await Navigation.PushAsync(
                            new RegistrationLocationSelection(
                                LocationType.City, 
                                cityObjResponse.JSONArray, 
                                TotalPages,
                                CurrentPage + 1,
                                Callback,
                                ((State)args.Item).StateCode));
                    }
                    break;
                case LocationType.City:
                    await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Loading Pharmacies...");
                    // Combines the state code stored when this page was built with the tapped
                    // city's name.
                    var pharmResponse = await GetLocationInformationByCityAndStateCode.SendGetLocationInformationByCityAndStateCode(SelectedState, ((City)args.Item).CityName);
                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                    if (pharmResponse.IsError)
                    {
                        await DisplayAlert("Error", pharmResponse.ErrorMessage, "Dismiss");
                    }
                    else if (pharmResponse.JSONArray == null || pharmResponse.JSONArray.Count == 0)
                    {
                        await DisplayAlert("Error", "No pharmacies were found.", "Dismiss");
                    }
                    else
                    {
                        // The response array goes straight into the Location page, so its elements
                        // must already be Location objects for getPharmacyList's cast.
                        await Navigation.PushAsync(
                            new RegistrationLocationSelection(
                                LocationType.Location,
                                pharmResponse.JSONArray,
                                TotalPages,
                                CurrentPage + 1,
                                Callback,
                                null));
                    }
                    break;
                case LocationType.Location:
                    // Ends the drill-down; this page does not pop itself, so the callback decides
                    // where navigation goes next.
                    Callback((Location)args.Item);
                    break;
            }
        }

        /// <summary>
        /// Non-empty text rebinds ItemsSource to a newly filtered collection built from the full
        /// list, which stays untouched; empty text rebinds the full sorted list, so clearing the
        /// search undoes all filtering.
        /// </summary>
        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchBar.Text.Length > 0)
            {
                string searchText = SearchBar.Text;

                switch (CurrType)
                {
                    case LocationType.State:
                        FilteredStatelist = getFilteredList(searchText, StateList);
                        ListView.ItemsSource = (IEnumerable)FilteredStatelist;
                        break;
                    case LocationType.City:
                        FilteredCityList = getFilteredList(searchText, CityList);
                        ListView.ItemsSource = (IEnumerable)FilteredCityList;
                        break;
                    case LocationType.Location:
                        FilteredLocationList = getFilteredList(searchText, LocationList);
                        ListView.ItemsSource = (IEnumerable)FilteredLocationList;
                        break;
                }
                }
            else
            {
                switch (CurrType)
                {
                    case LocationType.State:
                        ListView.ItemsSource = (IEnumerable)StateList;
                        break;
                    case LocationType.City:
                        ListView.ItemsSource = (IEnumerable)CityList;
                        break;
                    case LocationType.Location:
                        ListView.ItemsSource = (IEnumerable)LocationList;
                        break;
                }
            }
        }

        /// <summary>
        /// Two passes: getStartsWithList splits the list into prefix matches and the rest, then
        /// getContainsList takes only that rest and keeps substring matches; the remainder it
        /// returns is discarded. Both comparisons are lower-cased. Example: [Maine, Nevada, New
        /// York, Tennessee] with "ne" gives Nevada, New York from the first pass and Maine,
        /// Tennessee from the second, so the result is Nevada, New York, Maine, Tennessee, each
        /// group keeping the input's alphabetical order.
        /// </summary>
        public ObservableCollection<T> getFilteredList<T>(string searchWord, ObservableCollection<T> searchList)
        {
            ObservableCollection<T> startsWithList;
            ObservableCollection<T> restOfSearch = getStartsWithList(searchWord, searchList, out startsWithList);

            ObservableCollection<T> containsList;
            restOfSearch = getContainsList(searchWord, restOfSearch, out containsList);
           
            return new ObservableCollection<T>(startsWithList.Concat(containsList));
        }

        /// <summary>
        /// Builds a new collection ordered by the lower-cased name for CurrType; the LINQ orderby
        /// is stable, so equal names keep their input order. If T does not match CurrType the
        /// result is an empty collection, not the input.
        /// </summary>
        public ObservableCollection<T> AlphabetizeList<T>(ObservableCollection<T> searchList)
        {
            switch (CurrType)
            {
                case LocationType.State:
                    if (typeof(T) == typeof(State))
                    {
                        return new ObservableCollection<T>(from element in searchList
                                                           orderby ((State)(object)element).StateName.ToLower()
                                                           select element);
                    }
                    break;
                case LocationType.City:
                    if (typeof(T) == typeof(City))
                    {
                        return new ObservableCollection<T>(from element in searchList
                                                           orderby ((City)(object)element).CityName.ToLower()
                                                           select element);
                    }
                    break;
                case LocationType.Location:
                    if (typeof(T) == typeof(Location))
                    {
                        return new ObservableCollection<T>(from element in searchList
                                                           orderby ((Location)(object)element).LocationName.ToLower()
                                                           select element);
                    }
                    break;
            }
            // Reached only when T and CurrType disagree.
            return new ObservableCollection<T>();
        }

        /// <summary>
        /// Returns the elements whose name does not start with searchWord, and gives the prefix
        /// matches through the out parameter; with a matching T each element lands in exactly one
        /// of the two, and with a mismatched T both come back empty.
        /// </summary>
        public ObservableCollection<T> getStartsWithList<T>(string searchWord, ObservableCollection<T> searchList, out ObservableCollection<T> startsWithList)
        {
            ObservableCollection<T> restOfSearch = new ObservableCollection<T>();
            startsWithList = new ObservableCollection<T>();
            for (int i = 0; i < searchList.Count; i++)
            {
                switch (CurrType)
                {
                    case LocationType.State:
                        if(typeof(T) == typeof(State)) {
                            if (((State)(object)searchList[i]).StateName.ToLower().StartsWith(searchWord.ToLower()))
                            {
                                startsWithList.Add(searchList[i]);
                            }
                            else
                            {
                                restOfSearch.Add(searchList[i]);
                            }
                        }
                        break;
                    case LocationType.City:
                        if (typeof(T) == typeof(City))
                        {
                            if (((City)(object)searchList[i]).CityName.ToLower().StartsWith(searchWord.ToLower()))
                            {
                                startsWithList.Add(searchList[i]);
                            }
                            else
                            {
                                restOfSearch.Add(searchList[i]);
                            }
                        }
                        break;
                    case LocationType.Location:
                        if (typeof(T) == typeof(Location))
                        {
                            if (((Location)(object)searchList[i]).LocationName.ToLower().StartsWith(searchWord.ToLower()))
                            {
                                startsWithList.Add(searchList[i]);
                            }
                            else
                            {
                                restOfSearch.Add(searchList[i]);
                            }
                        }
                        break;

                }
            }
            return restOfSearch;
        }

        /// <summary>
        /// Same split as getStartsWithList but with Contains; because it only runs on names that
        /// failed the prefix test, no element appears in both result groups of getFilteredList.
        /// </summary>
        public ObservableCollection<T> getContainsList<T>(string searchWord, ObservableCollection<T> searchList, out ObservableCollection<T> containsList)
        {
            ObservableCollection<T> restOfSearch = new ObservableCollection<T>();
            containsList = new ObservableCollection<T>();
            for (int i = 0; i < searchList.Count; i++)
            {
                switch (CurrType)
                {
                    case LocationType.State:
                        if (typeof(T) == typeof(State))
                        {
                            if (((State)(object)searchList[i]).StateName.ToLower().Contains(searchWord.ToLower()))
                            {
                                containsList.Add(searchList[i]);
                            }
                            else
                            {
                                restOfSearch.Add(searchList[i]);
                            }
                        }
                        break;
                    case LocationType.City:
                        if (typeof(T) == typeof(City))
                        {
                            if (((City)(object)searchList[i]).CityName.ToLower().Contains(searchWord.ToLower()))
                            {
                                containsList.Add(searchList[i]);
                            }
                            else
                            {
                                restOfSearch.Add(searchList[i]);
                            }
                        }
                        break;
                    case LocationType.Location:
                        if (typeof(T) == typeof(Location))
                        {
                            if (((Location)(object)searchList[i]).LocationName.ToLower().Contains(searchWord.ToLower()))
                            {
                                containsList.Add(searchList[i]);
                            }
                            else
                            {
                                restOfSearch.Add(searchList[i]);
                            }
                        }
                        break;
                }
            }
            return restOfSearch;
        }


        /// <summary>
        /// Copies the sequence into a new collection; a non-Location sequence throws
        /// InvalidCastException and a null element makes the ObservableCollection constructor throw
        /// ArgumentNullException.
        /// </summary>
        public ObservableCollection<Location> getPharmacyList(object element)
        {
            ObservableCollection<Location> pharmList = new ObservableCollection<Location>((IEnumerable<Location>)element);

            return pharmList;
        }

        /// <summary>
        /// Same copy as getPharmacyList for the City level; the State level case calls getStateList
        /// below.
        /// </summary>
        public ObservableCollection<City> getCityList(object element)
        {
            ObservableCollection<City> cityList = new ObservableCollection<City>((IEnumerable<City>)element);

            return cityList;
        }

        public ObservableCollection<State> getStateList(object element)
        {
            ObservableCollection<State> stateList = new ObservableCollection<State>((IEnumerable<State>)element);

            return stateList;

        }

    }
}
