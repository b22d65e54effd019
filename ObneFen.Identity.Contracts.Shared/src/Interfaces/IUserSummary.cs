/*
 * Read-only basic identity fields of a user, including contact details with their confirmation
 * flags and an avatar URL.
 */
namespace ObneFen.Identity.Contracts.Shared.Interfaces;

public interface IUserSummary
{
    string UserId { get; }
    string UserName { get; }
    string DisplayName { get; }
    string Email { get; }
    bool EmailConfirmed { get; }
    string PhoneNumber { get; }
    bool PhoneNumberConfirmed { get; }
    string AvatarUrl { get; }
}
