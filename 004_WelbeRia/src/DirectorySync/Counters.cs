/*
 * Two static integer counters shared process-wide, both starting at zero.
 */
namespace DirectorySync;

public class Counters
{
    public static int CounterOne;

    public static int CounterTwo;
}
