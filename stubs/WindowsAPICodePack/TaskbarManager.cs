// Stand-in for the Windows API Code Pack's taskbar library (Microsoft.WindowsAPICodePack.Taskbar),
// which is Windows-only and not served here. It holds only what TaskbarProgress calls: it reports the
// taskbar as unsupported off Windows and keeps the last progress it was given.
using System;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState
    {
        NoProgress = 0,
        Indeterminate = 0x1,
        Normal = 0x2,
        Error = 0x4,
        Paused = 0x8
    }

    public class TaskbarManager
    {
        private static readonly TaskbarManager _instance = new TaskbarManager();

        private IntPtr _ownerHandle;

        public static TaskbarManager Instance => _instance;

        /// <summary>
        /// The taskbar progress API exists from Windows 7 (NT 6.1) on.
        /// </summary>
        public static bool IsPlatformSupported =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version( 6, 1 );

        public string ApplicationId { get; set; }

        private int _progressValue, _progressMaximum;

        private TaskbarProgressBarState _progressState;

        public void SetProgressValue( int currentValue, int maximumValue )
        {
            _progressValue   = currentValue;
            _progressMaximum = maximumValue;
        }

        public void SetProgressState( TaskbarProgressBarState state )
        {
            _progressState = state;
        }
    }
}
