/*
 * Holds the current Settings in memory and persists them as DPAPI-encrypted, Base64-encoded JSON,
 * by default in the machine-wide data folder. LoadSettings replaces Settings with the file
 * contents or with defaults. Callers edit or swap Settings and then call SaveSettings, which
 * encrypts, writes, grants write access to BUILTIN\Users on the file and raises SettingsChanged.
 * Validity checks delegate to SettingsValidator and look at the in-memory Settings, not the file.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SelveVan.Fe2.Desktop.Models;
using Serilog;

namespace SelveVan.Fe2.Desktop.Utilities;

public class SettingsHandler
{
    /// <summary>
    /// Extra entropy mixed into Protect and Unprotect; a file decrypts only with the same bytes
    /// that encrypted it.
    /// </summary>
    private static readonly byte[] entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

    private readonly SettingsValidator _settingsValidator;

    public SettingsHandler(string settingsFilePath)
    {
        _settingsValidator = new SettingsValidator();
        SettingsFilePath = settingsFilePath;
        // Until LoadSettings runs, Settings holds defaults, not the file contents.
        Settings = new Settings();
    }

    public SettingsHandler()
        : this(Path.Combine(PathProvider.GetAppDataPath(), "settings.secure"))
    {
    }

    public string SettingsFilePath { get; }
    public Settings Settings { get; set; }
    public event EventHandler? SettingsChanged;

    public void LoadSettings()
    {
        if (File.Exists(SettingsFilePath))
        {
            // Decrypt, then deserialize; a JSON "null" yields defaults, while a damaged file or
            // one protected on another machine throws from Base64 decoding or Unprotect and leaves
            // Settings unchanged.
            var encryptedContent = File.ReadAllText(SettingsFilePath);
            Settings = JsonSerializer.Deserialize<Settings>(
                     UnprotectString(encryptedContent)
                 )
                 ?? new Settings();
            Log.Information("Settings loaded from {SettingsFilePath}", SettingsFilePath);
        }
        else
        {
            Log.Warning("Settings file not found. Using default settings.");
            Settings = new Settings();
        }
    }

    public void SaveSettings()
    {
        // Creates the folder on the first save; an existing folder is left as it is.
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath) ?? string.Empty);
        var encryptedContent = ProtectString(JsonSerializer.Serialize(Settings));
        // The file is overwritten whole; the ACL steps below then add a write-allow rule for
        // BUILTIN\Users, so accounts other than the creator can save over it later.
        File.WriteAllText(SettingsFilePath, encryptedContent);
        
        // Create a FileInfo object for the new file
        FileInfo fileInfo = new FileInfo(SettingsFilePath);
        // Get the current security settings
        FileSecurity fileSecurity = fileInfo.GetAccessControl();

        // Define the rule to grant write access to the "BUILTIN\Users" group
        FileSystemAccessRule accessRule = new FileSystemAccessRule(
            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
            FileSystemRights.Write,
            InheritanceFlags.None,
            PropagationFlags.NoPropagateInherit,
            AccessControlType.Allow
        );

        // Add the rule to the file's access control
        fileSecurity.AddAccessRule(accessRule);

        // Apply the updated security settings to the file
        fileInfo.SetAccessControl(fileSecurity);
        
        Log.Information("Settings saved to {SettingsFilePath}", SettingsFilePath);
        // Raised only after both the write and the ACL update succeed; an exception earlier skips
        // the log entry and the event.
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool CheckIfSettingsAreVaild()
    {
        return _settingsValidator.Validate(Settings).IsValid;
    }

    private static string ProtectString(string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        // LocalMachine scope lets any account on this computer decrypt the file, but it will not
        // decrypt on another machine.
        var protectedBytes = ProtectedData.Protect(bytes, entropy, DataProtectionScope.LocalMachine);

        return Convert.ToBase64String(protectedBytes);
    }

    private static string UnprotectString(string value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        var bytes = Convert.FromBase64String(value);
        var unprotectedBytes = ProtectedData.Unprotect(bytes, entropy, DataProtectionScope.LocalMachine);

        return Encoding.UTF8.GetString(unprotectedBytes);
    }
}
