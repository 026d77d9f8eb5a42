/*
 * Turns a TimeUnit and an amount into a culture-specific label, and pairs that label with a
 * TimeSpan from a caller-supplied conversion.
 */
using System;

namespace Migration
{
    public static class TimeUnitExtensions
    {
        public static string FormatWithUnit(this TimeUnit migrationPerf, double totalPages)
        {
            string remainingTimeStr = migrationPerf.Get(CultureHolder.Culture);
            // The number uses the current thread culture's default double formatting, while the
            // unit text uses CultureHolder.Culture.
            return $"{totalPages} {remainingTimeStr}";
        }

        public static TimeSpanOption ToTimedEntry(this TimeUnit migrationPerf, double totalPages, Func<double, TimeSpan> memTimeCallback)
        {
            TimeSpanOption entry = new TimeSpanOption();
            entry.DisplayName = FormatWithUnit(migrationPerf, totalPages);
            // The callback gets the same amount as the label, so the label and the value describe
            // one quantity.
            entry.Value = memTimeCallback(totalPages);
            return entry;
        }
    }
}
