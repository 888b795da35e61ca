using LorreVex.Share.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ElementTypeAggregate
{
    public interface IElementTypeRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ElementType Add(ElementType elementType);

        Task<IEnumerable<ElementType>> GetAll();

        /// <summary>
        /// Null when no type has the key.
        /// </summary>
        Task<ElementType?> GetByKeyAsync(string key);

        /// <summary>
        /// Removes every registered element type.
        /// </summary>
        void Clear();
    }
}
