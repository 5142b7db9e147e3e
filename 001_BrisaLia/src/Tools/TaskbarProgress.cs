/*
 * Shows progress and state on the Windows taskbar button of the running process, console processes
 * included. Value and state are always recorded in the object, but the taskbar is touched only
 * when DisableGlobal is false and the platform supports it, and InvalidOperationException from the
 * taskbar is swallowed. Construction switches the bar to Normal and Dispose switches it to
 * NoProgress, so a using block clears the bar at the end.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.WindowsAPICodePack.Taskbar;

// ReSharper disable once CheckNamespace
namespace BrisaLia.Tools
{
    public class TaskbarProgress : IDisposable
    {
        /// <summary>
        /// Mapped case by case to TaskbarProgressBarState in SetProgressState, not by numeric cast.
        /// </summary>
        public enum ProgressState
        {
            NoProgress = 0,
            Indeterminate = 0x1,
            Normal = 0x2,
            Error = 0x4,
            Paused = 0x8
        }

        // Setting this to true will disable the entire class (feature).
        public static bool DisableGlobal = false;

        // Solution until it gets into the wrapper framework.
        // http://sourceforge.net/projects/winapicodepack/forums/forum/1189685/topic/5682257
        private class NativeMethods
        {
            [DllImport("kernel32.dll")]
            internal static extern IntPtr GetConsoleWindow();
        }

        private readonly bool _supported;


        private ProgressState _state;


        public TaskbarProgress( int maxValue )
        {
            // MaxValue is sent as the total with every SetProgressValue call.
            MaxValue     = maxValue;
            CurrentValue = 0;

            // Must be set before the SetProgressState call below, which checks it.
            _supported = TaskbarManager.IsPlatformSupported;

            // Default to start with the green color.
            SetProgressState( ProgressState.Normal );
        }


        public int CurrentValue { get; private set; }


        public int MaxValue { get; }


        public ProgressState State
        {
            get => _state;
            set => SetProgressState( value );
        }


        public void Dispose()
        {
            // Turn off taskbar progress bar.
            SetProgressState( ProgressState.NoProgress );
        }


        public void SetProgressValue( int currentValue )
        {
            // Stored first, so Step keeps counting while the taskbar is disabled or unsupported.
            CurrentValue = currentValue;

            if( DisableGlobal || !_supported ) return;
            try
            {
                GetTaskbarManagerInstance()?.SetProgressValue( currentValue, MaxValue );
            }
            catch( InvalidOperationException )
            {
                //"No ProgressDialog INotification" <- SOMETIMES
            }
        }


        public void Step()
        {
            SetProgressValue( CurrentValue + 1 );
        }


        /// <summary>
        /// Adds to the last stored value, e.g. after SetProgressValue(5), Step(3) sends 8.
        /// </summary>
        public void Step( int step )
        {
            SetProgressValue( CurrentValue + step );
        }


        private TaskbarManager GetTaskbarManagerInstance()
        {
            TaskbarManager manager = TaskbarManager.Instance;

            // On first use ApplicationId is still null. A process without a main window gets its
            // console window written into the manager's private _ownerHandle by reflection, then
            // ApplicationId is set to the entry assembly's full name and echoed, so later calls
            // skip this block.
            if( manager.ApplicationId == null )
            {
                Process currentProcess = Process.GetCurrentProcess();

                if( currentProcess.MainWindowHandle == IntPtr.Zero )
                {
                    IntPtr window = NativeMethods.GetConsoleWindow();

                    FieldInfo fieldInfo = typeof( TaskbarManager ).GetField( "_ownerHandle", BindingFlags.NonPublic | BindingFlags.Instance );

                    Debug.Assert( fieldInfo != null, "fieldInfo != null" );

                    fieldInfo.SetValue( manager, window );
                }

                manager.ApplicationId = Assembly.GetEntryAssembly().GetName().FullName;

                Console.WriteLine( manager.ApplicationId );
            }

            return manager;
        }


        private void SetProgressState( ProgressState state )
        {
            // Repeating the current state returns without touching the taskbar. _state starts at
            // NoProgress, the enum default, so the constructor's Normal call goes through.
            if( _state == state ) return;

            if( !DisableGlobal && _supported )
            {
                TaskbarProgressBarState barState;

                switch( state )
                {
                    case ProgressState.NoProgress:
                        barState = TaskbarProgressBarState.NoProgress;

                        break;

                    case ProgressState.Indeterminate:
                        barState = TaskbarProgressBarState.Indeterminate;

                        break;

                    case ProgressState.Normal:
                        barState = TaskbarProgressBarState.Normal;

                        break;

                    case ProgressState.Error:
                        barState = TaskbarProgressBarState.Error;

                        break;

                    case ProgressState.Paused:
                        barState = TaskbarProgressBarState.Paused;

                        break;

                    default:
                        throw new ArgumentOutOfRangeException( "state" );
                }

                try
                {
                    GetTaskbarManagerInstance()?.SetProgressState( barState );
                }
                catch( InvalidOperationException )
                {
                    //"No ProgressDialog INotification" <- SOMETIMES
                }
            }

            // Recorded even when the taskbar was skipped or the call threw, so State reports the
            // requested state.
            _state = state;
        }
    }
}
