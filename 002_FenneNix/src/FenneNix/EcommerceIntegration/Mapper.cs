/*
 * Holds the repository and integrator configuration, set in the constructor; only subclasses can
 * change them.
 */
namespace FenneNix.EcommerceIntegration
{
    public class Mapper
    {
        public IAORepository Repository { get; protected set; }
        public IntegratorConfiguration Configuration { get; protected set; }

        public Mapper(IAORepository repository, IntegratorConfiguration configuration)
        {
            Repository = repository;
            Configuration = configuration;
        }
    }
}
