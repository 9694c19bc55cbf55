/*
 * Plain data holder for a name, value and description triple.
 */
namespace TimeClockServiceManager.Model
{
    public class Variable
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }
}
