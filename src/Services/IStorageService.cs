using System.Threading.Tasks;
using PrireTix.Models;

namespace PrireTix
{
    /// <summary>
    /// Storage handles AppData as one unit: a load returns all of it and a save takes all of it.
    /// </summary>
    public interface IStorageService
    {
        /// <summary>
        /// Loads the operational database.
        /// </summary>
        Task<AppData> LoadDataAsync();

        /// <summary>
        /// Saves the database to disk.
        /// </summary>
        Task SaveDataAsync(AppData data);

        /// <summary>
        /// Returns the actual file path where the operational database is stored.
        /// </summary>
        string GetDatabaseFilePath();
    }
}
