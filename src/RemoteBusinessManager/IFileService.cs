namespace RemoteBusinessManager
{
    public interface IFileService
    {
        bool IsFileExist(string keyword);
        string GetUserFile(string keyword);
        string WriteUserFile(string info, string keyword);
        void DeleteUserFile(string keyword);
    }
}
