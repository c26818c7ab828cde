/*
 * Returns the ID of a newly created parent location group.
 */
using System;

namespace NorveNex.Framework.Model.ParentLocationGroup
{
    public class CreateParentLocationGroupResponse
    {
        public Guid LocationGroupID { get; set; }
    }
}
