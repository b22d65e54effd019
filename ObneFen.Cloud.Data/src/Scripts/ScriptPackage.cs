using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Scripts
{
    /// <summary>
    /// Contributor-submitted script package. <see cref="ReviewedByUserId"/> is only
    /// populated when a reviewer acted on the package.
    /// </summary>
    [MemoryPackable]
    public partial class ScriptPackage : ModelBase
    {
        #region Properties
        /// <summary>
        /// Order numbers 0 to 16 are the wire layout, so reordering or reusing one misreads data
        /// written earlier.
        /// </summary>
        [MemoryPackOrder(0)]
        public Guid Id { get; set; }

        /// <summary>
        /// Owning contributor.
        /// </summary>
        [MemoryPackOrder(1)]
        public string ContributorId { get; set; }

        [MemoryPackOrder(2)]
        public string Name { get; set; }

        [MemoryPackOrder(3)]
        public string Description { get; set; }

        /// <summary>
        /// The C# script source.
        /// </summary>
        [MemoryPackOrder(4)]
        public string ScriptText { get; set; }

        [MemoryPackOrder(5)]
        public ScriptValidationStatus Status { get; set; }

        /// <summary>
        /// Compile diagnostics from the last failed validation (null on success).
        /// </summary>
        [MemoryPackOrder(6)]
        public string CompilationError { get; set; }

        /// <summary>
        /// Optional reviewer notes attached to the last status change.
        /// </summary>
        [MemoryPackOrder(7)]
        public string ReviewNotes { get; set; }

        /// <summary>
        /// Reviewer subject when a review was performed.
        /// Null for contributor self-service transitions.
        /// </summary>
        [MemoryPackOrder(8)]
        public string ReviewedByUserId { get; set; }

        [MemoryPackOrder(9)]
        public DateTime CreatedAtUtc { get; set; }

        [MemoryPackOrder(10)]
        public DateTime? CompiledAtUtc { get; set; }

        [MemoryPackOrder(11)]
        public DateTime? SubmittedAtUtc { get; set; }

        [MemoryPackOrder(12)]
        public DateTime? ReviewedAtUtc { get; set; }

        [MemoryPackOrder(13)]
        public DateTime? WithdrawnAtUtc { get; set; }

        [MemoryPackOrder(14)]
        public List<string> Tags { get; set; } = new();

        /// <summary>
        /// Controller Kind names the package dispatches at runtime.
        /// </summary>
        [MemoryPackOrder(15)]
        public List<string> RequiredControllers { get; set; } = new();

        /// <summary>
        /// Controller Kind names the package needs on a node — a subset of
        /// <see cref="RequiredControllers"/>; empty = no node requirement.
        /// </summary>
        [MemoryPackOrder(16)]
        public List<string> NodeRequiredControllers { get; set; } = new();
        #endregion

        #region Methods
        /// <summary>
        /// Compares every serialized field, so a new property must be added here and in Clone or
        /// equality will ignore it.
        /// </summary>
        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            // A null or any other ModelBase type is never equal, even when the shared fields
            // match.
            if (modelBase is not ScriptPackage other) return false;

            // The tolerance is not passed to any comparison, and the list comparisons rely on the
            // Is extension to decide whether order counts.
            return Id.Is(other.Id) &&
                   ContributorId.Is(other.ContributorId) &&
                   Name.Is(other.Name) &&
                   Description.Is(other.Description) &&
                   ScriptText.Is(other.ScriptText) &&
                   Status.Is(other.Status) &&
                   CompilationError.Is(other.CompilationError) &&
                   ReviewNotes.Is(other.ReviewNotes) &&
                   ReviewedByUserId.Is(other.ReviewedByUserId) &&
                   CreatedAtUtc.Is(other.CreatedAtUtc) &&
                   CompiledAtUtc.Is(other.CompiledAtUtc) &&
                   SubmittedAtUtc.Is(other.SubmittedAtUtc) &&
                   ReviewedAtUtc.Is(other.ReviewedAtUtc) &&
                   WithdrawnAtUtc.Is(other.WithdrawnAtUtc) &&
                   Tags.Is(other.Tags) &&
                   RequiredControllers.Is(other.RequiredControllers) &&
                   NodeRequiredControllers.Is(other.NodeRequiredControllers);
        }

        /// <summary>
        /// Strings and nullable timestamps are immutable so they can be shared, but each list is
        /// copied so the clone's lists are its own.
        /// </summary>
        public override ModelBase Clone()
        {
            return new ScriptPackage
            {
                Id = Id,
                ContributorId = ContributorId,
                Name = Name,
                Description = Description,
                ScriptText = ScriptText,
                Status = Status,
                CompilationError = CompilationError,
                ReviewNotes = ReviewNotes,
                ReviewedByUserId = ReviewedByUserId,
                CreatedAtUtc = CreatedAtUtc,
                CompiledAtUtc = CompiledAtUtc,
                SubmittedAtUtc = SubmittedAtUtc,
                ReviewedAtUtc = ReviewedAtUtc,
                WithdrawnAtUtc = WithdrawnAtUtc,
                Tags = Tags?.ToList() ?? new List<string>(),
                RequiredControllers = RequiredControllers?.ToList() ?? new List<string>(),
                NodeRequiredControllers = NodeRequiredControllers?.ToList() ?? new List<string>()
            };
        }
        #endregion
    }
}
