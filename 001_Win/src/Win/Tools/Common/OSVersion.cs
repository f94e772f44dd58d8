/*
 * Names Windows releases from XP to 10, with None as value zero.
 */
namespace Tools
{
    public enum OSVersion
    {
        None,
        XP,
        Vista,
        Win7,
        Win8,
        Win81,
        Win10,
    }
}
