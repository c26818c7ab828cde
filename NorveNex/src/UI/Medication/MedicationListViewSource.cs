/*
 * Wraps one MedicationInformation record as a bindable row for refill medication lists, computing
 * display text and grid layout from it. The name, generic flag, generic title and row heights are
 * derived on every read from MedInformation and the flag properties, so MedInformation must be set
 * before any of them is read or bound. Setters such as IsEditing, IsActive and IsSelectedForRefill
 * raise PropertyChanged so bound views update. RefillRequestStatus, CanRequestRefill, DisplayRxFor
 * and the derived layout properties do not. MedicationListViewSourceGrouping collects these rows
 * under a heading so they form one group in a grouped list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using NorveNex.Models.Medication;
using System.Runtime.CompilerServices;
using NorveNex.UI.ReusableControls;

namespace NorveNex.UI.Medication
{
	/// <summary>
	/// A MedicationListViewSource class.
	/// </summary>
    public class MedicationListViewSource : INotifyPropertyChanged
    {
        private bool isEditing, isActive, isSystemActive;
        private String medicationItemName;
        private string refillRequestStatus;
        private bool isGeneric, isSelectedForRefill, hasLeftMargin;

        /// <summary>
        /// an property changed event handler for all properties whose attributes inherit 
        /// from the MedicationListViewSource class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
	    
        /// <summary>
        /// A public MedInformation property.
        /// </summary>
        public MedicationInformation MedInformation { get; set; }
        
        /// <summary>
        /// A public IsDoctorDiscontinued property.
        /// </summary>
        public bool IsDoctorDiscontinued { get; set; }

        /// <summary>
        /// Gets the generic title.
        /// </summary>
        /// <value>The generic title.</value>
        public string GenericTitle
        {
            get
            {
				// Throws NullReferenceException if MedInformation is null; a null
				// PrescribedItemName is formatted as an empty placeholder.
				return string.Format(AppResources.RefillMedicationSelectionPage_GenericPretext, MedInformation.PrescribedItemName);
            }
        }

        /// <summary>
        /// A public IsEditing property.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return isEditing;
            }
            set
            {
                // Raises the change event on every assignment, even when the value is unchanged,
                // so bound views refresh each time.
                isEditing = value;
                if(PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEditing"));
                }
            }
        }
        /// <summary>
        /// A public IsActive property.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsActive"));
                }
            }
        }

        /// <summary>
        /// A public IsSystemActive property.
        /// </summary>
        public bool IsSystemActive
        {
            get
            {
                return isSystemActive;
            }
            set
            {
                isSystemActive = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSystemActive"));
                }
            }
        }

        /// <summary>
        /// A public MedicationItemName property.
        /// </summary>
        public String MedicationItemName
        {
            get
            {
                // Prefers the dispensed name and falls back to the prescribed name when the
                // dispensed one is null, empty or whitespace; for example dispensed "  " with
                // prescribed "Alpha" yields "Alpha".
                if (String.IsNullOrWhiteSpace(MedInformation.DispensedItemName))
                {
                    return MedInformation.PrescribedItemName;
                }
                else
                {
                    return MedInformation.DispensedItemName;
                }
            }
            set
            {
                medicationItemName = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("MedicationItemName"));
                }
            }
        }

        /// <summary>
        /// A public HasCheckbox property.
        /// </summary>
        public bool HasCheckbox { get; set; }

        /// <summary>
        /// A public CanRequestRefill property.
        /// </summary>
        public bool CanRequestRefill { get; set; }

        /// <summary>
        /// A public UnAvailableMessage property.
        /// </summary>
        public string UnAvailableMessage { get; set; }

        /// <summary>
        /// A public refill request status property.
        /// </summary>
        public string RefillRequestStatus
        {
            get 
            {
                // Stored text that parses as a date is wrapped in the next-fill resource format;
                // anything else, such as a status word like "Pending", is returned unchanged, and
                // null stays null because CheckDate returns false for it.
                if (CheckDate(refillRequestStatus))
                {
                    return String.Format(AppResources.RefillMedicationSelectionPage_NextFillOn, refillRequestStatus);
                }
                else
                {
                    return refillRequestStatus;
                }
            }
            set 
            { 
                // Setting this raises no change notification, so a bound view shows a new value
                // only when it reads the property again.
                refillRequestStatus = value;
            }
        }

        /// <summary>
        /// A public IsGeneric property.
        /// </summary>
        public bool IsGeneric 
        { 
            get
            {
                // True only when both names are non-blank and differ ignoring case, marking a
                // dispensed item that differs from the prescribed one; prescribed "Alpha" with
                // dispensed "alpha" gives false, with dispensed "Beta" gives true. ToLower uses
                // the current culture.
                if(String.IsNullOrWhiteSpace(MedInformation.PrescribedItemName))
                {
                    return false;
                }
                else if(String.IsNullOrWhiteSpace(MedInformation.DispensedItemName))
                {
                    return false;
                }
                else if(MedInformation.DispensedItemName.ToLower() != MedInformation.PrescribedItemName.ToLower())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                isGeneric = value;
            }
        }

        /// <summary>
        /// A public IsSelectedForRefill property.
        /// </summary>
        public bool IsSelectedForRefill 
        { 
            get
            {
                return isSelectedForRefill;
            }
            set
            {
                isSelectedForRefill = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelectedForRefill"));
                }
            }
        }

        /// <summary>
        /// A public HasLeftMargin property.
        /// </summary>
        public bool HasLeftMargin
        {
            get
            {
                return hasLeftMargin;
            }
            set
            {
                hasLeftMargin = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HasLeftMargin"));
                }
            }
        }

        /// <summary>
        /// A public DisplayRxFor property.
        /// </summary>
        public bool DisplayRxFor { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorveNex.UI.Medication.MedicationListViewSource"/> class.
        /// </summary>
        /// <param name="medInfo"></param>
        /// <param name="hasLeftMargin"></param>
        /// <param name="hasCheckBox"></param>
        /// <param name="isActive"></param>
        /// <param name="isDiscontinuedByDoctor"></param>
        /// <param name="displayRxFor"></param>
        public MedicationListViewSource(MedicationInformation medInfo, bool hasLeftMargin,
        bool    hasCheckBox, bool isActive = false, bool isDiscontinuedByDoctor = false, bool displayRxFor = false)
        {
            // Each property is assigned through its setter, so the notifying ones raise
            // PropertyChanged, though no handler can be attached yet during construction.
            this.MedInformation = medInfo;
            this.HasCheckbox = hasCheckBox;
            this.HasLeftMargin = hasLeftMargin;
            this.DisplayRxFor = displayRxFor;
            this.IsDoctorDiscontinued = isDiscontinuedByDoctor;
            this.IsActive = isActive;
            this.IsSystemActive = isSystemActive;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorveNex.UI.Medication.MedicationListViewSource"/> class.
        /// </summary>
        /// <param name="medInfo"></param>
        /// <param name="hasLeftMargin"></param>
        /// <param name="hasCheckBox"></param>
        /// <param name="canRequestRefill"></param>
        /// <param name="unAvailableMessage"></param>
        /// <param name="refillRequestStatus"></param>
        /// <param name="isSystemActive"></param>
        /// <param name="isActive"></param>
        /// <param name="isDiscontinuedByDoctor"></param>
        /// <param name="displayRxFor"></param>
        public MedicationListViewSource(MedicationInformation medInfo, bool hasLeftMargin,
        bool hasCheckBox, bool canRequestRefill, string unAvailableMessage, 
        string refillRequestStatus, bool isSystemActive, bool isActive = false, bool isDiscontinuedByDoctor = false, bool displayRxFor = false) : this(medInfo, hasLeftMargin, hasCheckBox, isActive, isDiscontinuedByDoctor, displayRxFor)
        {
            
            // Runs after the chained constructor has applied the shared arguments;
            // RefillRequestStatus stores the raw text here, and the date check happens later on
            // each read.
            IsSystemActive = isSystemActive;
            CanRequestRefill = canRequestRefill;
            UnAvailableMessage = unAvailableMessage;
            RefillRequestStatus = refillRequestStatus;
        }

        /// <summary>
        /// A public RefillMedicationLabelRows property.
        /// </summary>
        public RowDefinitionCollection RefillMedicationLabelRows
        {
            get
            {
                // A new collection is built on every read and no change notification is raised for
                // it, so a bound grid picks up changes to the flags or MedInformation only when
                // the binding reads this again.
                RowDefinitionCollection returnObj = new RowDefinitionCollection();

                // Row 0 is shown only when DisplayRxFor is true; a height of 0 hides a row, and a
                // shown row sizes to its content on Android and takes a star share on other
                // platforms.
                returnObj.Add(new RowDefinition { Height = this.DisplayRxFor ? 
                     (Device.RuntimePlatform == Device.Android ? GridLength.Auto : GridLength.Star) : 0 });
                // Row 1 gets a fixed 50 units when there is neither a generic line nor days-supply
                // text, otherwise a flexible height; for example IsGeneric false, empty
                // DaysSupplyEndsText, CanRequestRefill true and DisplayRxFor false give heights 0,
                // 50, 0, 0, 0.
                returnObj.Add(new RowDefinition { Height = (!this.IsGeneric || String.IsNullOrEmpty(MedInformation.PrescribedItemName)) 
                     && String.IsNullOrEmpty(MedInformation.DaysSupplyEndsText) ? 50 : (Device.RuntimePlatform == Device.Android ? GridLength.Auto : GridLength.Star) });
                // Row 2 is shown only when IsGeneric is true and a prescribed name exists.
                returnObj.Add(new RowDefinition { Height = !this.IsGeneric || String.IsNullOrEmpty(MedInformation.PrescribedItemName) ? 0 : 
                    (Device.RuntimePlatform == Device.Android ? GridLength.Auto : GridLength.Star) });
                // Row 3 appears only when there is days-supply text.
                returnObj.Add(new RowDefinition { Height = String.IsNullOrEmpty(MedInformation.DaysSupplyEndsText) ? 0 :(Device.RuntimePlatform == Device.Android ? GridLength.Auto : GridLength.Star) });
                // Row 4 is shown only when a refill cannot be requested, so it is visible just for
                // items that cannot be refilled.
                returnObj.Add(new RowDefinition { Height = this.CanRequestRefill ? 0 : (Device.RuntimePlatform == Device.Android ? GridLength.Auto : GridLength.Star) });

                return returnObj;
            }
        }

        /// <summary>
        /// A public RefillMedicationLabelColumns property.
        /// </summary>
        public ColumnDefinitionCollection RefillMedicationLabelColumns
        {
            get
            {
                ColumnDefinitionCollection returnObj = new ColumnDefinitionCollection();

                // As the only star column, the 2* column takes all width left after the Auto
                // column is measured; the factor 2 matters only if another star column is added.
                returnObj.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                returnObj.Add(new ColumnDefinition { Width = GridLength.Auto });

                return returnObj;
            }
        }

        /// <summary>
        /// Checks date.
        /// </summary>
        /// <returns><c>true</c>, if date was checked,
        /// <c>false</c> otherwise.</returns>
        /// <param name="date">Date.</param>
        private static bool CheckDate(string date)
		{
			try
			{
				// DateTime.Parse uses the current culture, so whether a string counts as a date
				// can vary with device locale; null throws ArgumentNullException and unparseable
				// text throws FormatException, and both are caught below as false.
				DateTime.Parse(date);
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}
    }

	/// <summary>
	/// A MedicationListViewSourceGrouping class that 
	/// inherits from the system <see cref="ObservableCollection">collection</see> class and 
    /// the PropertyChanged event.
	/// </summary>
    public class MedicationListViewSourceGrouping : System.Collections.ObjectModel.ObservableCollection<MedicationListViewSource>, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChangedEvent;


        /// <summary>
        /// A public Heading property for viewing med lists.
        /// </summary>
        public string Heading { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorveNex.UI.Medication.MedicationListViewSourceGrouping"/> class.
        /// </summary>
        /// <param name="HeadingValue">Heading value.</param>
        /// <param name="items">Items.</param>
        public MedicationListViewSourceGrouping(string HeadingValue, IEnumerable<MedicationListViewSource> items)
        {
            this.Heading = HeadingValue;
            // Adds through the protected Items list, which raises no CollectionChanged
            // notifications, while no observer can exist yet during construction; a null items
            // argument throws NullReferenceException.
            foreach (MedicationListViewSource item in items)
            {
                this.Items.Add(item);
            }
        }

    }
}
