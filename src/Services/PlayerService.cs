using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using PrireTix.Models;
using PrireTix.Services;

namespace PrireTix;

/// <summary>
/// Roster and profiles live in observable collections loaded once from storage; changes reach disk
/// only through SaveChangesAsync, which also sends AppDataChangedMessage.
/// </summary>
public class PlayerService : IPlayerService
{
    // State held in memory for fast UI performance
    public ObservableCollection<Player> MasterRoster { get; } = new();
    public ObservableCollection<SessionProfile> SavedSessions { get; } = new();

    private readonly IStorageService _storageService;
    private AppData? _cachedData;
    /// <summary>
    /// Once true, EnsureDataLoadedAsync never rereads storage; only ImportNewDatabaseAsync reloads.
    /// </summary>
    private bool _isLoaded;

    public PlayerService(IStorageService storageService)
    {
        _storageService = storageService;
    }

    public string GetDatabaseFilePath()
    {
        // Delegate straight to the storage service
        return _storageService.GetDatabaseFilePath();
    }

    // Import database and notify listeners that the data was reset
    public async Task<bool> ImportNewDatabaseAsync(string incomingRawJson)
    {
        // Blank input returns false before anything is written.
        if (string.IsNullOrWhiteSpace(incomingRawJson)) return false;

        try
        {
            // 0. Validate incoming data deserialises before touching disk, so a file that cannot load changes nothing
            _ = JsonSerializer.Deserialize<AppData>(incomingRawJson) ?? throw new InvalidDataException();
            // 1. Direct heavy disk write of database via our internal storage manager
            await File.WriteAllTextAsync(_storageService.GetDatabaseFilePath(), incomingRawJson);

            // 2. Clear cache and force complete refresh into memory pool directly from disk
            _cachedData = await _storageService.LoadDataAsync();

            // Cleared and refilled rather than replaced, so views bound to these collections keep
            // working.
            MasterRoster.Clear();
            foreach (var p in _cachedData.MasterRoster) MasterRoster.Add(p);

            SavedSessions.Clear();
            foreach (var s in _cachedData.SavedSessions) SavedSessions.Add(s);

            // Marks memory as current so EnsureDataLoadedAsync does not reload over it.
            _isLoaded = true;

            // 3. Send the reset message
            WeakReferenceMessenger.Default.Send(new DatabaseResetMessage());

            return true;
        }
        catch (Exception)
        {
            // Any exception from parsing, the write or the reload is reported as false.
            return false;
        }
    }
    
    // Merge database implementation
    public async Task<bool> MergeDatabaseAsync(AppData incomingData)
    {
        if (incomingData == null) return false;

        try
        {
            // Loads first so the merge works against stored data rather than empty collections.
            await EnsureDataLoadedAsync();

            // 1. Merge Roster Players
            foreach (var importedPlayer in incomingData.MasterRoster)
            {
                // Players match by Id; a match keeps its object and takes the imported name,
                // gender and skill.
                var existingMatch = MasterRoster.FirstOrDefault(p => p.Id == importedPlayer.Id);

                if (existingMatch == null)
                {
                    MasterRoster.Add(importedPlayer);
                }
                else
                {
                    existingMatch.Name = importedPlayer.Name;
                    existingMatch.Gender = importedPlayer.Gender;
                    existingMatch.SkillLevel = importedPlayer.SkillLevel;
                }
            }

            // 2. Merge Session Presets
            foreach (var importedProfile in incomingData.SavedSessions)
            {
                // Match by Name (assuming Template Names are unique identifiers)
                var existingProfile = SavedSessions.FirstOrDefault(s =>
                    s.TemplateName.Equals(importedProfile.TemplateName, StringComparison.OrdinalIgnoreCase));

                if (existingProfile == null)
                {
                    // If it doesn't exist locally, add the new session
                    SavedSessions.Add(importedProfile);
                }
                else
                {
                    // If it DOES exist, we update the roster indexes!
                    // Unions the arrays so you keep your existing lineup AND add the new friends
                    existingProfile.SelectedPlayerIds = existingProfile.SelectedPlayerIds
                        .Union(importedProfile.SelectedPlayerIds)
                        .ToList();

                    // Settings come wholly from the import, replacing the local ones.
                    existingProfile.Settings = importedProfile.Settings;
                }
            }

            // 3. Save everything back to disk
            await SaveChangesAsync();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    
    // Import Selected Courts and Players
    public async Task<bool> ImportSelectedProfilesAsync(IEnumerable<SessionProfile> selectedProfiles, AppData incomingData)
{
    // Null arguments return false; an empty selection still saves and notifies, changing no data.
    if (selectedProfiles == null || incomingData == null) return false;

    try
    {
        await EnsureDataLoadedAsync();

        var profilesList = selectedProfiles.ToList();

        // 1. Precisely extract only the Player IDs belonging to these exact chosen profiles
        var requiredPlayerIds = profilesList.SelectMany(p => p.SelectedPlayerIds).Distinct().ToHashSet();

        // 2. Merge ONLY the required players into your main roster
        foreach (var importedPlayer in incomingData.MasterRoster.Where(p => requiredPlayerIds.Contains(p.Id)).ToList())
        {
            var existingMatch = MasterRoster.FirstOrDefault(p => p.Id == importedPlayer.Id);
            if (existingMatch == null)
            {
                MasterRoster.Add(importedPlayer);
            }
            else
            {
                existingMatch.Name = importedPlayer.Name;
                existingMatch.Gender = importedPlayer.Gender;
                existingMatch.SkillLevel = importedPlayer.SkillLevel;
            }
        }

        // 3. Merge ONLY the specific selected session presets
        foreach (var importedProfile in profilesList)
        {
            // Profiles match by name, case-insensitively, as in MergeDatabaseAsync.
            var existingProfile = SavedSessions.FirstOrDefault(s =>
                string.Equals(s.TemplateName, importedProfile.TemplateName, StringComparison.OrdinalIgnoreCase));

            if (existingProfile == null)
            {
                SavedSessions.Add(importedProfile);
            }
            else
            {
                // Combine roster indices without destroying your existing preset data
                existingProfile.SelectedPlayerIds = existingProfile.SelectedPlayerIds
                    .Union(importedProfile.SelectedPlayerIds)
                    .ToList();

                existingProfile.Settings = importedProfile.Settings;
            }
        }

        await SaveChangesAsync();
        return true;
    }
    catch (Exception)
    {
        return false;
    }
}

public async Task DeleteAllPlayersAsync()
{
    // Loaded first: SaveChangesAsync writes nothing before a load, so the clear would never reach
    // disk.
    await EnsureDataLoadedAsync();
    
    // 1. Wipe the master lineup array layer completely
    MasterRoster.Clear();
    
    // 2. Clean up any leftover references from stored presets to prevent crashes
    foreach (var session in SavedSessions)
    {
        session.SelectedPlayerIds.Clear();
    }
    
    await SaveChangesAsync();
}

public async Task DeleteAllSessionsAsync()
{
    await EnsureDataLoadedAsync();
    
    // 1. Wipe all stored presets layer instances completely
    SavedSessions.Clear();
    
    // Listeners get AppDataChangedMessage from the save, then DatabaseResetMessage.
    await SaveChangesAsync();

    // 2. Send the reset message
    WeakReferenceMessenger.Default.Send(new DatabaseResetMessage());
}
    
    public async Task EnsureDataLoadedAsync()
    {
        // If already loaded in memory, return instantly without touching disk
        if (_isLoaded) return;

        // Read from physical storage service backend
        _cachedData = await _storageService.LoadDataAsync();

        MasterRoster.Clear();
        foreach (var p in _cachedData.MasterRoster)
        {
            MasterRoster.Add(p);
        }

        SavedSessions.Clear();
        foreach (var s in _cachedData.SavedSessions)
        {
            SavedSessions.Add(s);
        }

        _isLoaded = true;
    }

    public async Task SaveChangesAsync()
    {
        // Nothing is written before the first load, so empty collections never overwrite the
        // stored data.
        if (_cachedData == null) return;

        // Push memory changes back into cache
        _cachedData.MasterRoster = MasterRoster.ToList();
        // Lists are snapshots of the collections at save time.
        _cachedData.SavedSessions = SavedSessions.ToList();

        // Execute write back via storage dependency
        await _storageService.SaveDataAsync(_cachedData);

        // Notify all pages that data changed globally
        WeakReferenceMessenger.Default.Send(new AppDataChangedMessage());
    }

    public async Task DeletePlayerAsync(Player player)
    {
        await EnsureDataLoadedAsync();
        // Removes by reference, so the roster's own instance must be passed; the id cleanup below
        // runs either way.
        MasterRoster.Remove(player);
        // Prevent crashes by washing player ID out from matching session configurations
        foreach (var session in SavedSessions)
        {
            session.SelectedPlayerIds.Remove(player.Id);
        }
        await SaveChangesAsync();
    }

    public async Task SaveCurrentSessionAsync(SessionProfile sessionToSave)
    {
        await EnsureDataLoadedAsync();

        // Check if profile template name matches an existing one
        var existing = SavedSessions.FirstOrDefault(s =>
            s.TemplateName.Equals(sessionToSave.TemplateName, StringComparison.OrdinalIgnoreCase));

        // Names compare case-insensitively; the old profile is removed and the new one appended,
        // so a replaced profile moves to the end.
        if (existing != null)
        {
            // If it exists, update roster/settings instead of adding duplicate
            SavedSessions.Remove(existing);
            SavedSessions.Add(sessionToSave);
        }
        else
        {
            // Completely new preset -> Add to persistent configurations array
            SavedSessions.Add(sessionToSave);
        }

        await SaveChangesAsync();
    }
}
