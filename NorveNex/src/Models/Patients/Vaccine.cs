/*
 * Stores in Realm a vaccine given to one person, with display strings for its dates and an overdue
 * check. Key is PioneerPersonID followed by Name, so SetKey must run after both are set and before
 * the object is added. The four-argument constructor sets neither PioneerPersonID nor Key.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Settings;
using NorveNex;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Realms;

namespace NorveNex.Models.Patients
{
    [Preserve(AllMembers = true)]
    public class Vaccine : RealmObject
    {
        #region Model Properties

        [Preserve]
        public string PioneerPersonID { get; set; }
        [Preserve]
        public string Name { get; set; }
        [Preserve]
        public string Source { get; set; }
        [Preserve]
        public DateTimeOffset? NextDueOn { get; set; }
        [Preserve]
        public DateTimeOffset? AdministeredOn { get; set; } //Time the shot was given.

        public string DisplayNextDue
        {
            get
            {
                return NextDueOn?.DateTime.ToShortDateString();
            }
        }
        public string DisplayDateReceived
        {
            get
            {
                return AdministeredOn?.DateTime.ToShortDateString();
            }
        }

        public bool IsOverdue
        {
            get
            {
                // A null NextDueOn makes the lifted comparison false, so a vaccine with no due
                // date is never overdue.
                return NextDueOn < DateTime.Now;
            }
        }

        public string DisplayOverdue
        {
            get
            {
                // The two strings are joined with no separator, and a null DisplayNextDue leaves
                // only the resource text.
                return DisplayNextDue + AppResources.Vaccines_Page_Overdue;
            }
        }

        [Preserve]
        [PrimaryKey]
        public string Key { get; set; }

        public void SetKey()
        {
            // For example, person P1 and name Flu give the key P1Flu. Two vaccines with the same
            // name for one person would share a key.
            Key = PioneerPersonID + Name;
        }

        #endregion

        #region Constructor

        [Preserve]
        public Vaccine()
        {
        }

        public Vaccine(string name, string source, DateTime? nextDue = null, DateTime? dateReceived = null)
        {
            Name = name;
            Source = source;
            NextDueOn = nextDue;
            AdministeredOn = dateReceived;
        }

        #endregion
    }
}
