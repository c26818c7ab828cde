/*
 * Holds a state name and code for JSON; with opt-in serialization only these two properties are
 * read or written, under the keys State and StateCode.
 */
using System;
using Newtonsoft.Json;

namespace NorveNex.Models.Registration
{
    [JsonObject(MemberSerialization.OptIn)]
    public class State
    {
        public State(string name, string code)
        {
            StateName = name;
            StateCode = code;
        }

        public State()
        {
        }

        [JsonProperty(PropertyName = "State")]
        public String StateName { get; set; }
        [JsonProperty(PropertyName = "StateCode")]
        public String StateCode { get; set; }
    }

    
}
