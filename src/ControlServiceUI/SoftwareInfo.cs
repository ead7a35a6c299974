namespace ControlServiceUI
{
    /// <summary>
    /// One installed version: its file version and the full path of its .exe.
    /// </summary>
    public class SoftwareInfo
    {
        public Version Version { get; set; }
        public string Path { get; set; }
    }
}
