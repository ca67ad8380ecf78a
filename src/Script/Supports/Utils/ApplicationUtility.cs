/*
 * Brings the running application's window to the front. On the macOS editor or player it starts
 * osascript with an AppleScript that makes a named process frontmost. On other platforms it calls
 * the Win32 SwitchToThisWindow function on the active window.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using System.Diagnostics;

namespace Script.Supports.Utils
{
    public class ApplicationUtility
    {
        [DllImport("user32.dll")]
        private static extern System.IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        private static extern void SwitchToThisWindow(System.IntPtr hWnd, bool fAltTab);

        public static void SwitchToThisWindow()
        {       
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {            
                string scriptCommand = @"tell application ""System Events""
									tell process ""Studio""
										set frontmost to true
									end tell
								end tell";

                new Process 
                {
                    StartInfo = 
                    {
                        FileName = "/usr/bin/osascript",
                        Arguments = $"-e '{scriptCommand}'",
                    }
                }.Start();
            }
            else
            {
                // GetActiveWindow returns zero when the calling thread has no active window, so
                // the process's main window handle is used instead.
                var activeWindow = GetActiveWindow();
                if (activeWindow == System.IntPtr.Zero)
                {
                    activeWindow = Process.GetCurrentProcess().MainWindowHandle;
                }
                SwitchToThisWindow(activeWindow, true);
            }
        }
    }
}
