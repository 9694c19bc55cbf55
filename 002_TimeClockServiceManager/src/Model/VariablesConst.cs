/*
 * Static, non-readonly string fields for two server location labels and the two-letter weekday
 * codes from Monday to Sunday.
 */
namespace TimeClockServiceManager.Model
{
    public class VariablesConst
    {
        public VariablesConst() { }
        public static string LocalServer = "Local Server";
        public static string DatabaseServer = "Database Server";
        public static string MO = "MO";//Monday
        public static string TU = "TU";//Tuesday
        public static string WE = "WE";//Wednesday
        public static string TH = "TH";//Thursday
        public static string FR = "FR";//Friday
        public static string SA = "SA";//Saturday
        public static string SU = "SU";//Sunday
    }
}
