using Priritix.Logging;
using Priritix.Undelete.UI.Properties;
using Priritix.Undelete.UI.Views;
using System;
using System.Diagnostics;
using System.Threading;
using Priritix.Interop;

namespace Priritix.Undelete.UI.Utils
{
    public class SingleAppHelper 
    {
        private static Semaphore _semaphore;

        public static bool AppAlreadyRunning()
        {

            try
            {
                // Opening succeeds only when an instance has already created the semaphore.
                _semaphore = Semaphore.OpenExisting("Global\\Undelete.Semaphore.MultiInstance");
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // Another user can now also run this instance of the UI, so them having opened it 
                // earlier shouldn't block us.  However, we still need an independent semaphore for 
                // each possible user, so that there aren't race conditions among different sessions.  
                // Therefore, for multiple instances running under multiple Windows sessions on the 
                // same machine, we need a semaphore that doesn't cross session boundaries, but at 
                // the same time, can be accessed by any user if the app isn't already running.
                
                bool createdNew;
                _semaphore = new Semaphore(1, 1, "Global\\Undelete.Semaphore.MultiInstance", out createdNew);
                // Held by this process until Release; a missing semaphore means this instance
                // runs, unless another launch created it in the meantime.
                if (createdNew)
                {
                    _semaphore.WaitOne();
                    return false;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // The semaphore exists but this user cannot open it.
                MessageDialog.ShowDialog(MessageDialog.DefaultTitle, string.Format(Strings.Error_UnableToStart_AnotherUser, Strings.ProductName), null, MessageDialogImage.Error);
                LogHelper.Log(LogLevel.MajorError, Strings.ProductName + "exited as already running by another user.");
                return true;
            }
            catch (Exception ex)
            {
                MessageDialog.ShowDialog(MessageDialog.DefaultTitle, string.Format(Strings.Error_UnableToStart_AnotherProcess, Strings.ProductName), null, MessageDialogImage.None);
                LogHelper.Log(ex, Strings.ProductName + "is already running on another process (unable to open semaphore).");
                return true;
            }

            Process process;

            // The semaphore was opened, so the other instance is activated instead of starting a
            // second one.
            var otherModulePtr = GetAppWindowHandle(out process);

            if (otherModulePtr == IntPtr.Zero)
            {
				MessageDialog.ShowDialog(MessageDialog.DefaultTitle, string.Format(Strings.Error_UnableToStart_AnotherProcess, Strings.ProductName), null, MessageDialogImage.None);
                LogHelper.Log(LogLevel.Error, Strings.ProductName + "is already running on another process (unable to get Window handle).");
                return true;
            }

			// A minimised window is restored; otherwise it is shown and brought to the front.
			if (WinApiNativeMethods.IsIconic(otherModulePtr))
			{
				WinApiNativeMethods.ShowWindowAsync(otherModulePtr, WinApiNativeMethods.SW_RESTORE);
			}
			else
			{
                WinApiNativeMethods.ShowWindowAsync(otherModulePtr, WinApiNativeMethods.SW_SHOW);
                WinApiNativeMethods.SetForegroundWindow(otherModulePtr);
            }

            return true;
        }

        public static void Release()
        {
            //Prior to app completion we must release this 
            if (_semaphore != null)
            {
                // Only the first instance acquired the semaphore; calling Release from a process
                // that only opened it adds a count above the maximum of 1 and throws
                // SemaphoreFullException.
                _semaphore.Release();
            }
        }

		private static IntPtr GetAppWindowHandle(out Process process)
		{
			process = null;
			var otherModulePtr = IntPtr.Zero;
			var currentProcess = Process.GetCurrentProcess();
			var processes = Process.GetProcessesByName(currentProcess.ProcessName);

		    foreach (var p in processes)
		    {
		        // Takes the first other process with the same name that has a visible main window.
		        if ( p.Id != currentProcess.Id && p.MainWindowHandle != IntPtr.Zero)
		        {
		            process = p;
		            otherModulePtr = p.MainWindowHandle;
		            break;
		        }
            }
			
			return otherModulePtr;
		}

		/// <summary>
		/// Checks whether another instance of the application is running and optionally brings its window to the front.
		/// </summary>
		/// <returns>A boolean value indicating whether another process is running.</returns>
		public static bool CheckExistingProcess(bool show)
		{
			// Matches the Win32 SW_RESTORE value.
			const int SW_RESTORE = 9;
			var running = false;
			//Get the current process
			var current = Process.GetCurrentProcess();
			//Get all processes running
			var processes = Process.GetProcesses();//on the local computer
			foreach (var process in processes)
			{
				//Name and ID are the 2 things we care about
				if (process.Id != current.Id && process.ProcessName == current.ProcessName)
				{
					if (show)
					{
						var ptr = process.MainWindowHandle;
						if (ptr != IntPtr.Zero)
						{
							if (WinApiNativeMethods.IsIconic(ptr))
								WinApiNativeMethods.ShowWindowAsync(ptr, SW_RESTORE);
							else
								WinApiNativeMethods.SetForegroundWindow(ptr);
						}
					}
					running = true;
					break;
				}
			}

			return running;
		}

    }
}
