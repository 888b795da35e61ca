using LorreVex.Share.Domain;
using System;

namespace LorreVex.Setting.Domain.ParameterFileAggregate
{
    /// <summary>
    /// The parameter file a draft of the parameter file master holds, kept byte for byte.
    /// </summary>
    public class ParameterFile : Entity, IAggregateRoot
    {
        public Guid DraftId { get; private set; }
        public byte[] Content { get; private set; }

        protected ParameterFile() { }
        public ParameterFile(Guid draftId, byte[] content)
        {
            Id = Guid.NewGuid();
            DraftId = draftId;
            Content = content;
        }
    }
}
