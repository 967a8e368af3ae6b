namespace FirmwareApi.Log
{
    /// <summary>
    /// Level holds a LogLevel value as a byte; 255 matches LogLevel.Undefined, meaning the parent's
    /// level applies.
    /// </summary>
    public class Channel
    {
        public string Name;
        public byte Level; // 255 for 'from parent'
    }
}
