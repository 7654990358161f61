using System;
using System.Net.Sockets;
using System.Diagnostics;
using System.Security.Principal;

namespace runStatsElevated 
{
    public class runStatsElevated 
    {

        public static void Main(string[] args) 
        {
            RunElevated("SteelSeriesSystemMonitor", "");
        }

        public static int RunElevated(string exeName, string parameters) 
        {

            int exitCode = 0;

            // Lowers only this launcher's priority.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.UseShellExecute = true;
            processInfo.WorkingDirectory = Environment.CurrentDirectory;
            processInfo.FileName = exeName;
            // The "runas" verb is what triggers the elevation prompt, and it only takes effect
            // through the shell, hence UseShellExecute above.
            // Only Windows has that prompt; elsewhere the program is started as it is.
            if (OperatingSystem.IsWindows())
                processInfo.Verb = "runas";
            processInfo.Arguments = parameters;
            processInfo.ErrorDialog = true;

            try
            {
                Process process = Process.Start(processInfo);
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            catch
            {
                // Reached when the user declines elevation, the program cannot be found, or Start
                // returns no process.
                exitCode = -1;
                
            }

            return exitCode;
        }

    }
}
