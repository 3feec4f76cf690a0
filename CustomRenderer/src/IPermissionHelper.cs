/*
 * Checks a set of platform permission names and returns one bool.
 */
namespace CustomRenderer
{
    public interface IPermissionHelper
    {
        bool CheckPermission(string[] permissions);
    }
}
