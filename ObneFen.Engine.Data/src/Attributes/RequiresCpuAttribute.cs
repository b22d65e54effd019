using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Attributes;

/// <summary>
/// Requirement on the executing machine's CPU. Architecture is matched as
/// case-insensitive; an empty/null architecture means “no architecture constraint”.
/// </summary>
public class RequiresCpuAttribute : RequirementAttribute
{
    public int    MinLogicalCores { get; set; }

    public string Architecture { get; set; } = string.Empty;

    public override bool IsSatisfiedBy(IWitCapabilities caps)
    {
        // The default MinLogicalCores of 0 accepts any core count.
        if (caps.Cpu.LogicalCoreCount < MinLogicalCores)
            return false;

        // The architecture's ToString text is compared without case; a blank or whitespace value
        // accepts any architecture.
        if (!string.IsNullOrWhiteSpace(Architecture))
            return caps.Cpu.Architecture.ToString().Equals(Architecture, StringComparison.OrdinalIgnoreCase);

        return true;
    }
}
