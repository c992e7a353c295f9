/*
 * Declares an empty class with no members or behavior.
 */
namespace SollaDex.CloudPPK
{
    class APIPPK
    {
    }
}
