/*
 * Declares a public class, FileTypeHandle, that has no members.
 */
namespace Tools
{
    public class FileTypeHandle
    {
    }
}
