// Stand-in for the profiler service: it offers only what every service offers.
using Microsoft.AspNetCore.Builder;

namespace Stubs.Services
{
    public class ProfilerStandIn : StandInService
    {
        protected override void MapRoutes(WebApplication app)
        {
        }
    }
}
