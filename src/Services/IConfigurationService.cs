/*
 * Declares a contract for importing configuration and for exporting or sharing a chosen list of
 * session profiles under a given share mode.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using PrireTix.Models;
using PrireTix.Popups;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace PrireTix.Services;

public interface IConfigurationService
{
    /// <summary>
    /// Takes no arguments, so the implementation decides where the imported data comes from.
    /// </summary>
    Task ImportConfigurationAsync();
    Task ExportOrShareConfigurationAsync(
        ShareConfigurationPopup.ConfigurationShareMode mode,
        List<SessionProfile> selectedProfiles);
}
