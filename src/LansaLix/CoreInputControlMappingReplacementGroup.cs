using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Folds several mapping IDs into one: when any mapping of the group is signaled in a frame,
    /// the group takes those mappings out (clears their isSignaled, so CoreInput does not dispatch
    /// them) and hands back the first of them, which CoreInput dispatches again under
    /// outputMappingID. For example Settings and Cancel both become Escape.
    /// </summary>
    public class CoreInputControlMappingReplacementGroup
    {
        public MappingID outputMappingID { get; private set; }

        private readonly HashSet<MappingID> _inputMappingIDs;

        public CoreInputControlMappingReplacementGroup(MappingID outputMappingID, HashSet<MappingID> inputMappingIDs)
        {
            this.outputMappingID = outputMappingID;
            _inputMappingIDs = inputMappingIDs != null ? new HashSet<MappingID>(inputMappingIDs) : new HashSet<MappingID>();
        }

        /// <summary>
        /// Looks through this frame's signaled mappings in order. Mappings already taken by an
        /// earlier group (no longer signaled) are skipped. Returns true with the first matching
        /// mapping when at least one matched.
        /// </summary>
        public bool TryReplaceSignaledMappings(List<CoreInputControlMapping> signaledMappings, out CoreInputControlMapping replacementMapping)
        {
            replacementMapping = null;
            if (signaledMappings == null) {
                return false;
            }

            for (int i = 0; i < signaledMappings.Count; ++i) {
                CoreInputControlMapping mapping = signaledMappings[i];
                if (mapping == null || !mapping.isSignaled || !_inputMappingIDs.Contains(mapping.id)) {
                    continue;
                }

                if (replacementMapping == null) {
                    // Copied before it is unsignaled, so the copy made from it still reads as
                    // signaled.
                    replacementMapping = new CoreInputControlMapping(mapping.id, mapping);
                }
                mapping.isSignaled = false;
            }

            return replacementMapping != null;
        }
    }
}
