/*
 * Contract for a deep-link action: a deferred async delegate plus a flag saying whether to run it
 * immediately.
 */
using System;
using System.Threading.Tasks;

namespace NorveNex.Models.DeepLinking
{
    public interface ILinkAction
    {
        Func<Task> GetLinkAction();

        bool PerformActionImmediately { get; set; }
    }
}
