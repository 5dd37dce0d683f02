/*
 * Stand-in for the game's artifacts: the lobby's rule book, the artifact mask it generates, and the
 * run's artifact manager. The host builds a rule book from the artifacts it turns on.
 */
namespace RoR2
{
    public enum ArtifactIndex
    {
        None = -1
    }

    public class ArtifactDef
    {
        public ArtifactIndex artifactIndex;
    }

    public static class RoR2Content
    {
        public static class Artifacts
        {
            public static readonly ArtifactDef commandArtifactDef = new ArtifactDef { artifactIndex = 0 };
        }
    }

    public struct ArtifactMask
    {
        ulong bits;

        public void AddArtifact(ArtifactIndex artifactIndex) => bits |= 1UL << (int)artifactIndex;
        public bool HasArtifact(ArtifactIndex artifactIndex) => (bits & (1UL << (int)artifactIndex)) != 0;
    }

    public class RuleBook
    {
        readonly ArtifactDef[] enabledArtifacts;

        public RuleBook(params ArtifactDef[] enabledArtifacts) => this.enabledArtifacts = enabledArtifacts;

        public ArtifactMask GenerateArtifactMask()
        {
            var mask = new ArtifactMask();
            foreach (var artifact in enabledArtifacts)
            {
                mask.AddArtifact(artifact.artifactIndex);
            }
            return mask;
        }
    }

    /// <summary>The run's artifacts, as its rule book chose them.</summary>
    public class RunArtifactManager
    {
        /// <summary>Set by the host while a run is in progress.</summary>
        public static RunArtifactManager instance;

        readonly ArtifactMask enabled;

        public RunArtifactManager(RuleBook rules) => enabled = rules.GenerateArtifactMask();

        /// <summary>A manager the host has set up is always active here.</summary>
        public bool isActiveAndEnabled => true;

        public bool IsArtifactEnabled(ArtifactDef artifactDef) => enabled.HasArtifact(artifactDef.artifactIndex);
    }
}
