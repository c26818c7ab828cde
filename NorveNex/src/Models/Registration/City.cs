/*
 * Wraps one city name for JSON; with opt-in serialization only CityName is written, under the key
 * City.
 */
using System;
using Newtonsoft.Json;


namespace NorveNex.Models.Registration
{
    [JsonObject(MemberSerialization.OptIn)]
    public class City
    {
        public City(string name)
        {
            CityName = name;
        }

        public City()
        {
        }

        [JsonProperty( PropertyName = "City")]
        public String CityName { get; set; }
    }
}
