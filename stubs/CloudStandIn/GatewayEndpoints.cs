using Microsoft.AspNetCore.Builder;

namespace CloudStandIn;

public static class GatewayEndpoints
{
    public static void Map(WebApplication app, StandInOptions options)
    {
    }
}
