using System;
using System.Collections.Generic;

namespace Dratalix.Ner.Core.Internal
{
    /// <summary>
    /// Вариант написания термина: последовательность слов
    /// </summary>
    class TerminVariant
    {
        public List<string> Words = new List<string>();
        /// <summary>
        /// Сокращение: точки необязательны
        /// </summary>
        public bool IsAbridge;

        public override string ToString()
        {
            return string.Join(" ", this.Words);
        }
    }
}
