/*
 * Declares an empty TorroZoManager class with only a parameterless constructor.
 */
namespace TorroZo.Core
{
    public class TorroZoManager
    {
        public TorroZoManager()
        {
        }
    }
}
