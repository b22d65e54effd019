/*
 * Operating-system families the bootstrap tells apart; Unknown is the default value.
 */
namespace ObneFen.Cloud.Client.Bootstrap;

internal enum ClientPlatformKind
{
    Unknown,
    Windows,
    Linux,
    MacOS
}
