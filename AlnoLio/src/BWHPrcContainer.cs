/*
 * Answers BWHPrcResolver with the integer fixed when the object is built.
 */
namespace AlnoLio
{
    public class BWHPrcContainer : BWHPrcResolver
    {
        private int _hPrc;

        public BWHPrcContainer(int pc)
        {
            _hPrc = pc;
        }

        public int getHPrc()
        {
            return _hPrc;
        }
    }
}
