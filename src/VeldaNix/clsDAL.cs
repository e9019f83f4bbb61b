/*
 * Declares an internal class in VeldaNix that has no members.
 */
namespace VeldaNix
{
    class clsDAL
    {
    }
}
