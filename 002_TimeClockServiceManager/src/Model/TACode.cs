/*
 * Numbered 1 to 4, so default(TACode) is 0 and matches no member.
 */
namespace TimeClockServiceManager.Model
{
    public enum TACode
    {
        IN = 1,
        OUT = 2,
        BreakIN = 3,
        BreakOUT = 4
    }
}
