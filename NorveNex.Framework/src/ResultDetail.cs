/*
 * Pairs a message with an optional reference field name, with copy-based cloning and two text
 * forms.
 */
using System;

namespace NorveNex.Framework
{
    public class ResultDetail : ICloneable
    {
        public string Message { get; set; }
        public string RefField { get; set; }

        public ResultDetail()
        {            
        }

        public ResultDetail(ResultDetail source)
        {
            Message = source.Message;
            RefField = source.RefField;
        }
        
        public ResultDetail(string message=null, string refField=null)
        {
            Message = message;
            RefField = refField;
        }

        public override string ToString()
        {
            // Example: Message "Required" with RefField "Email" gives "Required (Email: ) "; an
            // empty or null RefField gives "Required () ".
            return $"{Message} ({(string.IsNullOrEmpty(RefField) ? "" : $"{RefField}: ")}) ";
        }

        /// <summary>
        /// Passing true returns only Message, which may be null; false returns the formatted
        /// ToString text.
        /// </summary>
        public string ToString(bool messageOnly)
        {
            if (! messageOnly)
            {
                return ToString();
            }
            else
            {
                return Message;
            }
        }

        public object Clone()
        {
            return new ResultDetail(this);
        }
    }
}
