/*
 * An internal class whose public constructor does nothing.
 */
namespace OrmBuildProvider
{
    class ProviderMarker
    {
        public ProviderMarker()
        {
        }      
    }
}
