/*
 * Computes whole years since a birth date, measured against the local current date and never
 * returning below zero.
 */
using System;

namespace NorveNex.Models.Extensions
{
    public static class DateTimeExtensions
    {

        public static int Age(this DateTime birthday)
        {
            var today = DateTime.Now.Date;
            var age = today.Date.Year - birthday.Date.Year;


            // Subtract one if this year's birthday is still ahead.
            if (birthday.Date > today.AddYears(-age)) age--;

            if (age <= 0) return 0;


            return age;


        }

    }
}
