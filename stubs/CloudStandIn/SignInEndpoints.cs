using Microsoft.AspNetCore.Builder;

namespace CloudStandIn;

public static class SignInEndpoints
{
    public static void Map(WebApplication app, StandInOptions options)
    {
    }
}
