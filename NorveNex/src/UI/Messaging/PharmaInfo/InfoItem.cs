/*
 * Bindable row of pharmacy information, with text, days, an image name and flags for time rows and
 * for expanding. Only IsExpanded raises change notifications, so toggling it updates the view,
 * while the other properties are meant to be set once.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NorveNex.UI.Messaging.PharmaInfo
{
    public class InfoItem : INotifyPropertyChanged
    {
        private bool isExpanded;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public string ImageSource { get; set; }
        public string Text { get; set; }
        public string Days { get; set; }
        public bool IsTime { get; set; }
        public bool CanExpand { get; set; }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        public Action TappedAction { get; set; } = null;
    }
}
