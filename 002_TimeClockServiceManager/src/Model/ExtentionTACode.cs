/*
 * Extension method giving a TACode item as an int, taken directly from its GetHashCode result.
 */
namespace TimeClockServiceManager.Model
{
    public static class ExtentionTACode
    {
        public static int Value(this TACode item)
        {
            return item.GetHashCode();
        }
    }
}
