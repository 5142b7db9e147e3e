namespace Belmeto.Diagnostics
{
    /// <summary>
    /// Marks a class named "&lt;namespace&gt;.NDebugSettings" whose static DebugMode fields
    /// DebugSettingReader reads for that namespace.
    /// </summary>
    public interface INDebugSettings
    {
    }
}
