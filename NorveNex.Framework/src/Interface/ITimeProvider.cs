/*
 * Exposes the current local and UTC date-time and date through one interface.
 */
using System;

namespace NorveNex.Framework.Interface
{
    public interface ITimeProvider
    {
        DateTime Now { get; }
        DateTime Today { get; }
        DateTime UtcNow { get; }
        DateTime UtcToday { get; }
    }
}
