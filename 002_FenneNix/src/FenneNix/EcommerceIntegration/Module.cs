/*
 * An empty class with only a parameterless constructor; it holds no state.
 */
namespace FenneNix.EcommerceIntegration
{
    public class Module
    {
        public Module()
        {
        }
    }
}
