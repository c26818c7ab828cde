/*
 * Turns a list of refill records into pharmacy-grouped collections for a bound list view.
 * Executing PopulateRefills with the records sorts them with the in-progress sorting strategy,
 * groups them by DataExchangeIdentifier and wraps each record in a RefillInfoViewModel. The result
 * is then assigned to GroupedList, whose setter raises PropertyChanged so the bound view reloads.
 * Each RefillInfoViewModel copies its values from the record once, in its constructor, and derives
 * its display text from them on each read.
 */
using NorveNex.ServiceRequests.Refill.GetRefills;
using NorveNex.UI.Refill.Sorting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace NorveNex.UI.Refill
{
    public class RefillInProgressListViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public RefillInProgressListViewModel()
        {
            PopulateRefills = 
                new Command<IList<RefillPrescriptionInfo>>(populateGroupedList);
        }

        public ICommand PopulateRefills { get; private set; }

        void populateGroupedList(IList<RefillPrescriptionInfo> refills)
        {
            // The parameter is replaced by the sorted result, so grouping below works on the
            // sorted order. LINQ to Objects grouping keeps groups in the order their keys first
            // appear, and keeps the items within a group in sequence order.
            refills = SortingFactory.GetSortingStrategy(SortingFactory.SortingStrategy.InProgressClient)
                         .SortRefills(refills.ToList());
            
            var groupedQuery =
                from refill in refills
                let groupingIdentifier = refill.DataExchangeIdentifier
                group refill by groupingIdentifier; 
                                                    
            var list = 
                from grouping in groupedQuery
                select new LocationList(from info in grouping
                                        select new RefillInfoViewModel(info))
                {
                    // A group always holds at least one record, so the first record's pharmacy
                    // name labels the whole group. If records sharing an identifier carry
                    // different pharmacy names, only the first one is shown.
                    LocationName = grouping.ElementAt(0).PharmacyName
                };

            // A new collection is built on every run, so the setter's reference check always
            // passes and listeners are notified.
            GroupedList = new ObservableCollection<LocationList>(list);
        }

        private ObservableCollection<LocationList> groupedList;
        public ObservableCollection<LocationList> GroupedList
        {
            get { return groupedList; }
            set
            {
                // This compares references, so assigning the same instance again raises no change
                // notification.
                if (value != groupedList)
                {
                    groupedList = value;

                    OnPropertyChanged(nameof(GroupedList));
                }
            }
        }

        public class LocationList : ObservableCollection<RefillInfoViewModel>
        {
            public string LocationName { get; set; }

            public LocationList(IEnumerable<RefillInfoViewModel> collection) : base(collection)
            {

            }
        }

        public class RefillInfoViewModel
        {
            public string PatientName { get; set; }
            public DateTime? LastUpdatedOnDateTime { get; set; }
            /// <summary>
            /// The culture is fixed to en-US, so the 12-hour time with its AM/PM marker reads the
            /// same on every device. The value is null when there is no timestamp.
            /// </summary>
            public string LastUpdatedOnString =>
                LastUpdatedOnDateTime?
                    .ToString(format: "MM/dd/yyyy hh:mm tt",
                              provider: new CultureInfo(name: "en-US"));
            public NorveNex.Models.Medication.MedicationInformation MedInformation { get; set; }
            /// <summary>
            /// Falls back to the prescribed name when the dispensed name is null, empty or
            /// whitespace.
            /// </summary>
            public string MedicationItemName
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(MedInformation.DispensedItemName))
                        return MedInformation.PrescribedItemName;
                    else
                        return MedInformation.DispensedItemName;
                }
            }

            private string refillRequestStatus;
            public string RefillRequestStatus
            {
                get
                {
                    // Only whether the status parses as a date matters here. The raw text, not the
                    // parsed value, is put into the next-fill resource string, and any other
                    // status is returned unchanged.
                    if (DateTimeOffset.TryParse(refillRequestStatus, out DateTimeOffset expectedNextFillDate))
                        return string.Format(AppResources.RefillMedicationSelectionPage_NextFillOn, refillRequestStatus);
                    else
                        return refillRequestStatus;
                }
                set
                {
                    refillRequestStatus = value;
                }
            }

            /// <summary>
            /// Returns true only when both names are present and differ after lower-casing.
            /// </summary>
            public bool IsGeneric
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(MedInformation.PrescribedItemName)) return false;
                    if (string.IsNullOrWhiteSpace(MedInformation.DispensedItemName)) return false;
                    if (MedInformation.DispensedItemName.ToLower() == MedInformation.PrescribedItemName.ToLower())
                        return false;
                    else
                        return true;
                }
            }

            /// <summary>
            /// A null record leaves every property null.
            /// </summary>
            public RefillInfoViewModel(RefillPrescriptionInfo info)
            {
                PatientName = info?.GetPatient()?.FullName;
                LastUpdatedOnDateTime = info?.DataExchangeLastUpdatedOn?.DateTime;
                refillRequestStatus = info?.RefillRequestStatus;
                MedInformation = info?.GetMedicationInfo();
            }
        }
    }
}
