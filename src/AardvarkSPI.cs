/*
 * Declares an empty internal class whose constructor does nothing.
 */
namespace Flash
{
    internal class AardvarkSPI
    {
        public AardvarkSPI()
        {

        }
    }
}
