/*
 * Declares the store for players and sessions. It exposes the master roster and saved sessions as
 * observable collections, and adds saving, deleting, a database path lookup and three kinds of
 * import.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PrireTix.Models;

namespace PrireTix
{
    public interface IPlayerService
    {
        Task EnsureDataLoadedAsync();

        ObservableCollection<Player> MasterRoster { get; }
        ObservableCollection<SessionProfile> SavedSessions { get; }

        Task SaveChangesAsync();
        Task DeletePlayerAsync(Player player);
        Task SaveCurrentSessionAsync(SessionProfile sessionToSave);
        Task DeleteAllPlayersAsync();
        Task DeleteAllSessionsAsync();

        /// <summary>
        /// Takes raw JSON text, while the next two imports take already parsed AppData. All three
        /// report the outcome as a bool.
        /// </summary>
        Task<bool> ImportNewDatabaseAsync(string incomingRawJson);
        Task<bool> MergeDatabaseAsync(AppData incomingData);
        Task<bool> ImportSelectedProfilesAsync(IEnumerable<SessionProfile> selectedProfiles, AppData incomingData);

        string GetDatabaseFilePath();
    }
}
