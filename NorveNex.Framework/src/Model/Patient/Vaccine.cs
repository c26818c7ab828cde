/*
 * One vaccination entry with its name, optional given and next-due dates, and a source.
 */
using System;

namespace NorveNex.Framework.Model.Patient
{
    public class Vaccine
    {
        public string Name { get; set; }
        public DateTime? AdministeredOn { get; set; }
        public DateTime? NextDueOn { get; set; }
        public string Source { get; set; }
    }
}
