namespace PlaceBlockGroup.ITF
{
    /// <summary>
    /// The type of Program.log; logging goes through Program.Log and Program.LogEx.
    /// </summary>
    public class AppLogger
    {
    }

    /// <summary>
    /// The type of Program.settings; form state lives in Properties.Settings.Default.
    /// </summary>
    public class AppSettings
    {
    }
}
