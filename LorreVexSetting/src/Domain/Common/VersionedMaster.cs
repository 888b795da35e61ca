using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Share.Domain;
using System;
using System.Collections.Generic;

namespace LorreVex.Setting.Domain.Common
{
    /// <summary>
    /// A master whose versions are fixed drafts: version n is the draft fixed on top of version
    /// n - 1, and Version is the newest (0 before the first).
    /// </summary>
    public abstract class VersionedMaster : Entity, IAggregateRoot
    {
        public int Version { get; private set; }

        private readonly List<MasterVersion> _versions = new List<MasterVersion>();
        public IReadOnlyCollection<MasterVersion> Versions => _versions;

        protected VersionedMaster()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// A draft opened on the newest version.
        /// </summary>
        public Draft CreateNewDraft()
        {
            return new Draft(Id, Version);
        }

        /// <summary>
        /// Makes the draft the next version; false when the draft was not based on the newest
        /// version, so a concurrent fix wins and this one conflicts.
        /// </summary>
        public bool TryAddNewVersion(Draft draft)
        {
            if (draft.MasterId != Id || draft.BaseVersion != Version) { return false; }

            Version++;
            _versions.Add(new MasterVersion(Version, draft.Id));
            return true;
        }
    }

    public class MasterVersion
    {
        public int Version { get; private set; }
        public Guid DraftId { get; private set; }

        protected MasterVersion() { }
        public MasterVersion(int version, Guid draftId)
        {
            Version = version;
            DraftId = draftId;
        }
    }
}
