/*
 * Pairs a reminder alert number with a time string and builds a display label from the number. The
 * label is computed again on every read of Alert, so changing AlertNumber changes the label with
 * no stored copy to refresh.
 */
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace NorveNex.Models.Reminders
{
    class ReminderTimeListViewSource : INotifyPropertyChanged
    {
        public int AlertNumber { get; set; }
        public string Alert
        {
            get
            {
                StringBuilder a = new StringBuilder();
                a.Append(AlertNumber);
                // The suffix comes from the last digit, except that 11 to 13 take "th": 22 gives
                // "22nd Alert: ", 3 gives "3rd Alert: " and 5 gives "5th Alert: ".
                if ((AlertNumber % 100) >= 11 && (AlertNumber % 100) <= 13)
                    a.Append("th");
                else if ((AlertNumber % 10) == 1)
                    a.Append("st");
                else if ((AlertNumber % 10) == 2)
                    a.Append("nd");
                else if ((AlertNumber % 10) == 3)
                    a.Append("rd");
                else
                    a.Append("th");
                a.Append(" Alert: ");
                return a.ToString();
            }
        }
        string _time;
        public string AlertTime
        {
            get { return _time; }
            set { _time = value; }
        }
        public ReminderTimeListViewSource(int alert)
        {
            AlertNumber = alert;
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }


}
