/*
 * Platform hook that turns a file name into a local file path.
 */
namespace norvinex
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
