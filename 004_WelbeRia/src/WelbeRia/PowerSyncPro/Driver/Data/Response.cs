/*
 * Pairs a value with a warnings list that exists from construction, so callers only add to it.
 */
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class Response<T>
    {
        public T? Value { get; set; }

        public List<WarningMessage> Warnings { get; } = new List<WarningMessage>();
    }
}
