using Microsoft.AspNetCore.Builder;

namespace CloudStandIn;

public static class UpdateFeedEndpoints
{
    public static void Map(WebApplication app, StandInOptions options)
    {
    }
}
