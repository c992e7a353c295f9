/*
 * Lists the TIFF field value type codes, starting at 1, so Double is 12.
 */
namespace JpgTool
{
    /// <summary>
    /// IFDVǺεȨ
    ///  IFDVĽǾǾvʼn
    /// </summary>
    public enum EntryType
    {
        UByte = 1,
        String,
        UShort,
        ULong,
        URational,
        Byte,
        Undefined,
        Short,
        Long,
        Rational,
        Float,
        Double
    }
}
