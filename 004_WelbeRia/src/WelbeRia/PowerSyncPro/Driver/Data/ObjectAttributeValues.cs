/*
 * Maps attribute names to value lists; the default comparer makes names case-sensitive.
 */
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class ObjectAttributeValues:Dictionary<string, List<object>>
    {
    }
}
