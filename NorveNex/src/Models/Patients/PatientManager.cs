/*
 * Returns every Patient in the local Realm store as a list.
 */
using NorveNex.Models;
using NorveNex;
using System.Collections.Generic;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Settings;
using NorveNex.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using Realms;
using System.Linq;
using NorveNex.Models.Headers;

namespace NorveNex.Models.Patients
{
    public class PatientManager
    {
        public static List<Patient> GetAllPatients()
        {
            // ToList copies the query results, so the list's membership is fixed at call time.
            return RealmManager.Realm.All<Patient>().ToList< Patient> ();
        }
    }

}
