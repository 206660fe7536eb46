/*
 * Result wrapper holding only the item sequence; the services fill Content with every row found.
 */
using System.Collections.Generic;

namespace GALREVAN.Framework.Entities
{
    public class Pagination<T>
    {
        public IEnumerable<T> Content { get; set; }
    }
}
