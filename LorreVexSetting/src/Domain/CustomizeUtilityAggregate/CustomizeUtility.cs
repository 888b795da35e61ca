using LorreVex.Share.Domain;
using System;

namespace LorreVex.Setting.Domain.CustomizeUtilityAggregate
{
    /// <summary>
    /// The customize utility file a draft of the customize utility master holds, kept byte for
    /// byte.
    /// </summary>
    public class CustomizeUtility : Entity, IAggregateRoot
    {
        public Guid DraftId { get; private set; }
        public byte[] Content { get; private set; }

        protected CustomizeUtility() { }
        public CustomizeUtility(Guid draftId, byte[] content)
        {
            Id = Guid.NewGuid();
            DraftId = draftId;
            Content = content;
        }
    }
}
