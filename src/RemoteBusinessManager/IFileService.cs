/*
 * File access by file name: an existence check, read, write and delete.
 */
namespace RemoteBusinessManager
{
    public interface IFileService
    {
        bool IsFileExist(string fileName);
        string GetUserFile(string fileName);
        string WriteUserFile(string info, string fileName);
        void DeleteUserFile(string fileName);
    }
}
