namespace Dratalix.Util
{
    /// <summary>
    /// Стандартные кодировки, распознаваемые EncodingWrapper
    /// </summary>
    public enum EncodingStandard
    {
        Undefined,
        ACSII,
        UTF_8,
        UTF_16LE,
        UTF_16BE,
        CP1251,
    }
}
