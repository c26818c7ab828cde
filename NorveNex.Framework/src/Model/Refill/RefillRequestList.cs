/*
 * Groups refill requests of a cloneable class type with the ID of the device that created them;
 * Clone makes a new wrapper, copies the ID and runs Requests through the DeepClone extension.
 */
using NorveNex.Framework.Extensions;
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Refill
{
    public class RefillRequestList<T>:ICloneable where T:class, ICloneable
    {
        public string CreatedByDeviceID { get; set; }
        public List<T> Requests { get; set; }        
        
        public object Clone()
        {            
            return new RefillRequestList<T>
            {
                CreatedByDeviceID = CreatedByDeviceID,
                Requests = Requests.DeepClone()
            };
        }
    }
}
