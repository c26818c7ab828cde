/*
 * IDEIKey exposes a read-only DataExchangeIdentifier; IPRxLocationItem has settable nullable
 * location and exchange Guids.
 */
using System;

namespace NorveNex.Framework.Model
{
    public interface IDEIKey
    {
        Guid DataExchangeIdentifier { get; }
    }

    public interface IPRxLocationItem
    {
        Guid? AuthenticationLocationID { get; set; }
        Guid? DataExchangeIdentifier { get; set; }
    }
}
