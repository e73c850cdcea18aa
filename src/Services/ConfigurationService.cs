/*
 * Imports and exports the app's saved configuration as JSON files. Import picks a file and checks
 * that it parses as a JSON object with MasterRoster and SavedSessions properties. It then
 * deserializes the file and shows a popup whose chosen mode sends the data to the player service
 * for a full replace, a merge or a selected-profile import, with an alert reporting each outcome.
 * Export reads the player service's database file, builds either the whole data set or a subset
 * for the chosen profiles, and writes it to the cache directory. It then saves that file through a
 * save dialog on Windows and Mac Catalyst, or hands it to the share sheet on other platforms.
 */
using System.Text.Json;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Storage;
using PrireTix.Models;
using PrireTix.Popups;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace PrireTix.Services;

public class ConfigurationService(IPlayerService playerService) : IConfigurationService
{
    /// <summary>
    /// Shared by the export reader and writer, but WriteIndented only affects serialization, so the
    /// effect is indented export files; the import path deserializes with default options.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true
    };

    private readonly IPlayerService _playerService = playerService;

    /// <summary>
    /// Every failure or cancellation ends the method with a return, so nothing reaches the player
    /// service until the file has parsed and deserialized and the user has picked a mode.
    /// </summary>
    public async Task ImportConfigurationAsync()
    {
        var pickedFile = await FilePicker.Default.PickAsync(new PickOptions
        {
            PickerTitle = "Select a PrireTix Configuration File",
            FileTypes = s_customJsonFileType
        });

        // A null result means the picker closed without a file.
        if (pickedFile == null)
            return;

        // Alerts and the popup need a page, so without a current Shell page the import stops
        // before the file is even opened.
        var page = Shell.Current?.CurrentPage;
        if (page == null)
            return;

        await using var stream = await pickedFile.OpenReadAsync();
        using var reader = new StreamReader(stream);

        // The raw text is kept because it is parsed twice, and the replace mode passes this
        // untouched JSON string to the player service.
        var incomingJson = await reader.ReadToEndAsync();
        try
        {
            // This structural check only tests that the two top-level property names exist, not
            // their contents, so a file with both keys but wrong value types falls through to the
            // deserialization step below.
            using var document = JsonDocument.Parse(incomingJson);
            var root = document.RootElement;

            if (root.ValueKind != JsonValueKind.Object ||
                !root.TryGetProperty("MasterRoster", out _) ||
                !root.TryGetProperty("SavedSessions", out _))
            {
                await page.DisplayAlertAsync("Invalid Configuration", "The selected file is not a valid PrireTix configuration.", "OK");
                return;
            }
        }
        catch (JsonException)
        {
            await page.DisplayAlertAsync("Invalid Configuration", "The selected file contains invalid JSON.", "OK");
            return;
        }

        AppData? incomingData;
        try
        {
            // With no options, property names must match AppData's members exactly, including
            // case.
            incomingData = JsonSerializer.Deserialize<AppData>(incomingJson);
        }
        catch (JsonException)
        {
            await page.DisplayAlertAsync("Invalid Configuration", "The selected file is not a valid PrireTix configuration file.", "OK");
            return;
        }

        if (incomingData == null)
        {
            await page.DisplayAlertAsync("Invalid Configuration", "The selected file does not contain any configuration data.", "OK");
            return;
        }

        // The popup receives only the incoming session profiles, from which the user picks a mode
        // and, for the selected-profiles mode, which profiles to take.
        var importPopup = new ImportConfigurationPopup(incomingData.SavedSessions);

        var popupResult = await page.ShowPopupAsync<ImportConfigurationResult>(importPopup);
        var importResult = popupResult.Result;

        // A null Result means the popup closed without returning a choice.
        if (importResult == null)
            return;

        switch (importResult.Mode)
        {
            // Replace and merge each ask for a second confirmation, while the selected-profiles
            // case below has no confirmation step.
            case ImportConfigurationPopup.ConfigurationImportMode.ReplaceAll:
                {
                    var confirmed = await page.DisplayAlertAsync(
                        "Replace Configuration",
                        "This will replace all existing players and session profiles with the imported configuration. This cannot be undone.",
                        "Replace",
                        "Cancel");

                    if (!confirmed)
                        return;

                    // Replace hands over the raw JSON text, whereas merge and selected-profile
                    // import take the deserialized AppData object.
                    var replaced = await _playerService.ImportNewDatabaseAsync(incomingJson);

                    if (replaced)
                    {
                        await page.DisplayAlertAsync("Success", "Configuration successfully imported and loaded.", "OK");
                    }
                    else
                    {
                        await page.DisplayAlertAsync("Error", "The configuration could not be imported.", "OK");
                    }
                    break;
                }

            case ImportConfigurationPopup.ConfigurationImportMode.MergeAll:
                {
                    var confirmed = await page.DisplayAlertAsync(
                        "Merge Configuration",
                        "Existing players and profiles will be kept. Imported players will be added or updated, and imported profiles will be merged with matching profiles.",
                        "Merge",
                        "Cancel");

                    if (!confirmed)
                        return;

                    var merged = await _playerService.MergeDatabaseAsync(incomingData);

                    if (merged)
                    {
                        await page.DisplayAlertAsync("Success", "Configuration successfully merged.", "OK");
                    }
                    else
                    {
                        await page.DisplayAlertAsync("Error", "The configuration could not be merged.", "OK");
                    }
                    break;
                }

            case ImportConfigurationPopup.ConfigurationImportMode.SelectedProfiles:
                {
                    var imported = await _playerService.ImportSelectedProfilesAsync(
                        importResult.SelectedProfiles,
                        incomingData);

                    if (imported)
                    {
                        // The count comes from the popup selection because the service returns
                        // only a bool; for example, three ticked profiles give "3 profile(s)".
                        var count = importResult.SelectedProfiles.Count;

                        await page.DisplayAlertAsync(
                            "Success",
                            $"{count} profile(s) successfully imported.",
                            "OK");
                    }
                    else
                    {
                        await page.DisplayAlertAsync(
                            "Error",
                            "The selected profiles could not be imported.",
                            "OK");
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// selectedProfiles only matters when mode is not the full configuration, where it decides both
    /// the exported subset and the file name.
    /// </summary>
    public async Task ExportOrShareConfigurationAsync(
    ShareConfigurationPopup.ConfigurationShareMode mode,
    List<SessionProfile> selectedProfiles)
    {
        var filePath = await CreateShareFileAsync(mode, selectedProfiles);

        // A null path means there is no database file yet, or the file deserialized to null.
        if (filePath == null)
        {
            var errorPage = Shell.Current?.CurrentPage;

            if (errorPage != null)
            {
                await errorPage.DisplayAlertAsync("No Data", "There is no configuration data to share yet.", "OK");
            }

            return;
        }

        // Windows and Mac Catalyst save through a save dialog, while every other platform receives
        // the cache file through the system share sheet.
        if (OperatingSystem.IsWindows())
        {
            string downloadsPath = GetDownloadsPath();

            await using var fileStream = File.OpenRead(filePath);

            // The Downloads folder is passed as the starting location for the save dialog.
            var saveResult = await FileSaver.Default.SaveAsync(
                downloadsPath,
                Path.GetFileName(filePath),
                fileStream);

            // Only failures are reported, preferring the exception's message when one exists; a
            // successful save shows no message.
            if (!saveResult.IsSuccessful)
            {
                var errorPage = Shell.Current?.CurrentPage;

                if (errorPage != null)
                {
                    await errorPage.DisplayAlertAsync(
                        "Save Failed",
                        saveResult.Exception?.Message ?? "The configuration file could not be saved.",
                        "OK");
                }
            }
        }
        else if (OperatingSystem.IsMacCatalyst())
        {
            await using var fileStream = File.OpenRead(filePath);

            // Mac Catalyst uses the overload without a starting folder.
            var saveResult = await FileSaver.Default.SaveAsync(
                Path.GetFileName(filePath),
                fileStream);

            if (!saveResult.IsSuccessful)
            {
                var errorPage = Shell.Current?.CurrentPage;

                if (errorPage != null)
                {
                    await errorPage.DisplayAlertAsync(
                        "Save Failed",
                        saveResult.Exception?.Message ?? "The configuration file could not be saved.",
                        "OK");
                }
            }
        }
        else
        {
            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = "Share PrireTix Configuration",
                File = new ShareFile(filePath, "application/json")
            });
        }
    }

    /// <summary>
    /// Builds the export file from the stored database file rather than from in-memory state, and
    /// returns its cache path. It returns null when there is no file or the file holds no data.
    /// </summary>
    private async Task<string?> CreateShareFileAsync(
    ShareConfigurationPopup.ConfigurationShareMode mode,
    List<SessionProfile> selectedProfiles)
    {
        var path = _playerService.GetDatabaseFilePath();

        if (!File.Exists(path))
            return null;

        var json = await File.ReadAllTextAsync(path);
        var currentData = JsonSerializer.Deserialize<AppData>(json, _jsonOptions);

        if (currentData == null)
            return null;

        AppData exportData;

        if (mode == ShareConfigurationPopup.ConfigurationShareMode.FullConfiguration)
        {
            // A full export writes the deserialized object back out unchanged.
            exportData = currentData;
        }
        else
        {
            // This set holds player ids, the union of every selected profile's SelectedPlayerIds,
            // so a player shared by two profiles appears once.
            var selectedProfileIds = selectedProfiles
                .SelectMany(profile => profile.SelectedPlayerIds)
                .ToHashSet();

            // Only roster players referenced by a selected profile are kept, in roster order, and
            // ids with no roster match are dropped. For example, profiles with {1,2} and {2,5}
            // over a roster of 1, 2 and 3 export players 1 and 2.
            var selectedPlayers = currentData.MasterRoster
                .Where(player => selectedProfileIds.Contains(player.Id))
                .ToList();

            // The version is carried over so that the subset file has the same shape as a full
            // export.
            exportData = new AppData
            {
                Version = currentData.Version,
                MasterRoster = selectedPlayers,
                SavedSessions = [.. selectedProfiles]
            };
        }

        string fileName;

        // A single profile puts its sanitised template name into the file name. Two or more
        // profiles, or an empty selection in profile mode, fall back to the generic name.
        if (mode == ShareConfigurationPopup.ConfigurationShareMode.FullConfiguration)
        {
            fileName = $"PrireTix-Configuration-{DateTime.Now:dd-MM-yyyy}.json";
        }
        else if (selectedProfiles.Count == 1)
        {
            var safeName = MakeSafeFileName(selectedProfiles[0].TemplateName);
            fileName = $"PrireTix-{safeName}-{DateTime.Now:dd-MM-yyyy}.json";
        }
        else
        {
            fileName = $"PrireTix-Session-Profiles-{DateTime.Now:dd-MM-yyyy}.json";
        }

        // The cache directory is the staging location for both the save dialog and the share
        // sheet.
        var temporaryPath = Path.Combine(FileSystem.CacheDirectory, fileName);

        var exportJson = JsonSerializer.Serialize(exportData, _jsonOptions);
        // WriteAllTextAsync replaces any existing file of the same name, so a repeat export of the
        // same kind on the same day overwrites the earlier one.
        await File.WriteAllTextAsync(temporaryPath, exportJson);

        return temporaryPath;
    }

    /// <summary>
    /// Replaces each character that the platform forbids in file names with a hyphen, then trims
    /// surrounding whitespace; for example, "Mon/Wed " becomes "Mon-Wed". A blank name yields an
    /// empty string.
    /// </summary>
    private static string MakeSafeFileName(string name)
    {
        foreach (char character in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(character, '-');
        }

        return name.Trim();
    }

    /// <summary>
    /// Each platform's picker filter uses its own form: a uniform type identifier on Apple
    /// platforms, a MIME type on Android and a file extension on Windows.
    /// </summary>
    private static readonly FilePickerFileType s_customJsonFileType = new(
    new Dictionary<DevicePlatform, IEnumerable<string>>
    {
        { DevicePlatform.iOS, ["public.json"] },
        { DevicePlatform.MacCatalyst, ["public.json"] },
        { DevicePlatform.Android, ["application/json"] },
        { DevicePlatform.WinUI, [".json"] }
    });

    /// <summary>
    /// Uses USERPROFILE when it is set to a non-blank value, and otherwise goes up one level from
    /// the documents folder to a sibling Downloads folder.
    /// </summary>
    private static string GetDownloadsPath()
    {
        var userProfile = Environment.GetEnvironmentVariable("USERPROFILE");

        if (!string.IsNullOrWhiteSpace(userProfile))
        {
            return Path.Combine(userProfile, "Downloads");
        }

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "..",
            "Downloads");
    }

}
