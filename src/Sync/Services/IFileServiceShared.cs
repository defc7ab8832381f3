/*
 * Hashes and checks values, builds personal-folder paths, and tests, deletes or checks the size of
 * files.
 */
namespace Evtetro.WMS.Sync.Services
{
    public interface IFileServiceShared
    {
        string Hash(string value, int iterationCount);
        bool ValidateHash(string value, string goodHash);
        string PrependPersonalFolder(string entry);

        bool FileExists(string file);

        bool FileDelete(string file);

        bool FileHasSize(string file);

    }
}
