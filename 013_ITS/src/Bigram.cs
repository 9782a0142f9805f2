using Dratalix.Unitext;
using Dratalix.Util;
using ITS.Internal;

namespace ITS
{
    /// <summary>
    /// Определитель биграммы
    /// </summary>
    public class Bigram : DataItem
    {
        /// <summary>
        /// Термин 1
        /// </summary>
        public int Id1;
        /// <summary>
        /// Термин 2
        /// </summary>
        public int Id2;

    }
}
