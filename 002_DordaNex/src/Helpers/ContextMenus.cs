namespace DordaNex.Helpers
{
    /// <summary>
    /// The entries of the device list's context menu (the key of
    /// DeviceListViewManager.ContextMenuIndexes).
    /// </summary>
    public enum ContextMenus
    {
        ChangeNetworkSettings,
        ChangeName,
        ChangeTimeSettings,
        SetCredentials,
        CredentialsUsedForDevice,
        UpgradeFirmware,
        BackupSettings,
        RestoreSettings,
        Identify,
        Capabilities,
    }
}
