namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// A driver as the host loads it: created with ArcsSettings, then Initialize, the parts, Teardown.
    /// </summary>
    public interface IArcsDriver
    {
        bool IsInitialised { get; }
        IArcsAutoDetect AutoDetect { get; }
        IArcsEvent Event { get; }
        IArcsInformation Information { get; }
        IArcsStatus Status { get; }
        void Initialize();
        void Teardown();
    }
}
