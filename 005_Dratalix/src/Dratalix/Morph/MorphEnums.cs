// Заменитель морфологии: словаря нет, слово само является своей нормальной формой.
using System;

namespace Dratalix.Morph
{
    /// <summary>
    /// Род
    /// </summary>
    [Flags]
    public enum MorphGender : short
    {
        Undefined = 0,
        Masculine = 1,
        Feminie = 2,
        Neuter = 4
    }

    /// <summary>
    /// Число
    /// </summary>
    [Flags]
    public enum MorphNumber : short
    {
        Undefined = 0,
        Singular = 1,
        Plural = 2
    }
}
