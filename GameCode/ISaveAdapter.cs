/*
 * Storage backend for save data, where files hold keyed values or raw strings, folders hold files,
 * and encryption can be toggled. Mind the argument order: Save and LoadInto take the file and then
 * the key, while Load takes the key and then the file.
 */
namespace GameCode
{
    public interface ISaveAdapter
    {
        bool ExistFile(string file);

        bool ExistFolder(string folder);

        void SaveRawString(string file, string data);

        void Save<T>(string file, string key, T value);

        T Load<T>(string key, string file);
        
        T LoadInto<T>(string file,string key, T target) where T : class;
        
        string LoadRawString(string file);

        string[] GetKeys(string file);

        string[] GetFiles(string folder);

        string[] GetFolders(string path);

        void DeleteFile(string file);
        
        void DeleteKey(string file,string key);

        void DeleteDirectory(string dir);

        void SetEncryption(bool encryption);
    }
}
