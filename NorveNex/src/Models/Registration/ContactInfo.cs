/*
 * Holds one selectable contact entry for binding; only IsSelected raises PropertyChanged, so
 * changes to Contact, Index or PatientPhoneId do not notify.
 */
using System;
using System.ComponentModel;

namespace NorveNex.Models.Registration
{
    public class ContactInfo : INotifyPropertyChanged
    {
        public string Contact { get; set; }
        public short Index;
        private bool _isSelected;
        public Guid? PatientPhoneId;

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                // Fires on every assignment, even when the new value equals the old one.
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        #endregion
    }
}
