/*
 * An empty marker attribute that carries no data or settings.
 */
using System;

namespace ServiceDiscovery
{
    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }
    }
}
