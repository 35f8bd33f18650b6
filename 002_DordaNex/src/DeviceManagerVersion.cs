namespace DordaNex
{
    /// <summary>
    /// Edition of the program, chosen at start (Program.DeviceManagerVersion).
    /// </summary>
    public enum DeviceManagerVersion
    {
        Obnenex,
        Lorrifen,
    }
}
