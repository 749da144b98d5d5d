/*
 * Declares a handler type with no state and only a parameterless constructor.
 */
namespace AlnoLio
{
    public class BWEventHandler
    {
        public BWEventHandler() { }
    }
}
