using System;
using System.Collections.Generic;
using LibreHardwareMonitor.Hardware;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Configuration;

namespace SystemStatsOHM
{
    public class SystemStatsOHM {

        private static StringBuilder sb = new StringBuilder();
        //master list, stores the ordered actions that will be taken to go through all the selected devices in settings
        private static LinkedList<Action> actionList = new LinkedList<Action>();
        //list of the hardware computer will check
        private static LinkedList<IHardware> hardware = new LinkedList<IHardware>();
        //these lists are for storing the specific sensors that need to be frequently checked
        private static LinkedList<ISensor> cpuSensors = new LinkedList<ISensor>();
        private static LinkedList<ISensor> gpuSensors = new LinkedList<ISensor>();
        private static LinkedList<ISensor> cpuTempSensors = new LinkedList<ISensor>();
        private static LinkedList<ISensor> gpuTempSensors = new LinkedList<ISensor>();
        //set once a supported gpu has been found
        public static bool supportedGPUFlag = false;

        //dll import, this little macro pulls in methods from the sysstats dll and...
        //makes a bridge for them to be called as local functions
        [DllImport("SysStatsGo.dll")]
        public static extern void gsInit();

        [DllImport("SysStatsGo.dll")]
        public static extern void sendGameSenseEvent(byte[] title, byte[] line1, byte[] line2, int cmd);
        [DllImport("SysStatsGo.dll")]
        public static extern void sendGameSenseTempEvent(byte[] title, byte[] line1, byte[] line2, int cmd);
        [DllImport("SysStatsGo.dll")]
        public static extern void MEM_data();
        //for media controls
        [DllImport("SysStatsGo.dll")]
        public static extern void comsInit();

        [DllImport("SysStatsGo.dll")]
        public static extern IntPtr pollSettingsChanges();

        [DllImport("SysStatsGo.dll")]
        public static extern void freeCString(IntPtr ptr);

        //For reading the OHM sensors
        private static int pollrate = 0, timeBetween = 0, coreCount = 0;
        private static Computer computer;
        private static bool CPUflag = false, GPUflag = false, MEMflag = false;

        private const string libName = "SysStatsGo.dll";
        private const string launcherName = "SteelSeriesSystemMonitorLauncher";

        private static string MhzToGhz(double Mhz) {
            // Example: 4250 MHz becomes 4.3, giving "4.3 GHz". ToString uses the current culture,
            // so the decimal separator may be a comma.
            return (Math.Round(Mhz / 1000, 1)).ToString() + " GHz";
        }
        private static double CToF(double C) {
            return (Math.Round((C * 9 / 5 + 32),1));
        }

        //public so main can cycle through them
        //these are the actions for all enabled devices. 
        public static LinkedList<Action> getActions() {
            return actionList;
        }

        //log stuff for debugging
        public static void Log(string text) {
            // The text is appended and then cleared right away, so nothing is kept.
            sb.Append(text+"\n");
            sb.Clear();
        }

        //get the hardware objects and load up the important sensors
        public static void GetHardware() {
            //OHM object
            computer = new Computer();
            //list for specific jobs, there is no automated waythrough the sensors
            hardware = new LinkedList<IHardware>();
            cpuSensors = new LinkedList<ISensor>();
            gpuSensors = new LinkedList<ISensor>();
            cpuTempSensors = new LinkedList<ISensor>();
            gpuTempSensors = new LinkedList<ISensor>();
            coreCount = 0;
            //first we need to open the object
            computer.Open();
            //we care about cpu and gpu, can expand to disk in the future but idc
            computer.IsCpuEnabled = true;
            computer.IsGpuEnabled = true;

            //(debugging)
            Log("----------------------");
            Log(System.DateTime.Now.ToString());
            
            //go through the list of things OHM sees
            for (int i = 0; i < computer.Hardware.Count; i++) {
                //if its a CPU, get the sensors we need
                if (computer.Hardware[i].HardwareType == HardwareType.Cpu) {
                    //add it to stored list, then log (debugging)
                    hardware.AddLast(computer.Hardware[i]);
                    Log("CPU: " + computer.Hardware[i].Name);

                    //update sensors
                    computer.Hardware[i].Update();
                    //singular sensors to check for, 1 will be removed
                    ISensor cpuTemp1 = null,cpuTemp2 = null;
                    List<ISensor> cpuTempTemps = new List<ISensor>();

                    //go through the sensors to grab the ones we need
                    for (int j = 0; j < computer.Hardware[i].Sensors.Length; j++) {
                        if(computer.Hardware[i].Sensors[j].SensorType == SensorType.Clock && computer.Hardware[i].Sensors[j].Name != "Bus Speed"){
                            // Each clock sensor on every CPU found adds to the divisor used in
                            // GetCPUStats.
                            coreCount++;//just count the cores
                            cpuSensors.AddLast(computer.Hardware[i].Sensors[j]);
                        }
                        else if(computer.Hardware[i].Sensors[j].SensorType == SensorType.Load && computer.Hardware[i].Sensors[j].Name == "CPU Total"){
                            cpuSensors.AddLast(computer.Hardware[i].Sensors[j]);
                        }
                        else if(computer.Hardware[i].Sensors[j].SensorType == SensorType.Temperature){
                            //deal with AMD stuff, easily easier parsed thatn the intel
                            if(computer.Hardware[i].Sensors[j].Name == "Core Average" || 
                                computer.Hardware[i].Sensors[j].Name== "CCDs Average (Tdie)"){
                                cpuTemp1=computer.Hardware[i].Sensors[j];
                            }
                            else if(computer.Hardware[i].Sensors[j].Name == "CPU Package"){
                                cpuTemp2=computer.Hardware[i].Sensors[j];
                            }
                            //deal with the vast amount of possibilites of sensors with intel
                            else if (computer.Hardware[i].Sensors[j].Name != "Core Max" && computer.Hardware[i].Sensors[j].Name != "GPU Core"
                            && !computer.Hardware[i].Sensors[j].Name.Contains("TjMax")){
                                cpuTempTemps.Add(computer.Hardware[i].Sensors[j]);
                            }
                        }
                    }
                    //after finding the list of temps, we parse through and grab the best options in that order
                    //essentiall the average is the best and reflects max temp alot more accurately
                    //than the CPU package and the actual max is buggy
                    if (cpuTemp1 != null) {
                        cpuTempSensors.AddLast(cpuTemp1);
                    }else if(cpuTempTemps.Count > 0){
                        foreach(ISensor sensor in cpuTempTemps){
                            cpuTempSensors.AddLast(sensor);
                        }
                    }else if(cpuTemp2 != null){
                        cpuTempSensors.AddLast(cpuTemp2);
                    }
                }
                //same as above, but for gpu stuff
                else if (computer.Hardware[i].HardwareType == HardwareType.GpuAmd ||  computer.Hardware[i].HardwareType == HardwareType.GpuNvidia) {
                    hardware.AddLast(computer.Hardware[i]);
                    Log("GPU: "+computer.Hardware[i].Name);
                    for (int j = 0; j < computer.Hardware[i].Sensors.Length; j ++) {
                        //core usage
                        if(computer.Hardware[i].Sensors[j].SensorType == SensorType.Load && 
                        computer.Hardware[i].Sensors[j].Name == "GPU Core"){
                            gpuSensors.AddLast(computer.Hardware[i].Sensors[j]);
                        //core speed
                        }else if(computer.Hardware[i].Sensors[j].SensorType == SensorType.Clock && 
                        computer.Hardware[i].Sensors[j].Name == "GPU Core"){
                            gpuSensors.AddLast(computer.Hardware[i].Sensors[j]);
                        //core temp
                        }else if(computer.Hardware[i].Sensors[j].SensorType == SensorType.Temperature && 
                        computer.Hardware[i].Sensors[j].Name == "GPU Core"){
                            gpuTempSensors.AddLast(computer.Hardware[i].Sensors[j]);
                        }
                        
                    }
                }
            }
            //gotta only deal with the gpu when needed
            foreach (IHardware h in hardware) {
                if (h.HardwareType == HardwareType.GpuAmd ||  h.HardwareType == HardwareType.GpuNvidia) {
                    supportedGPUFlag = true;
                }
            }
            Log("----------------------");
        }

        //parse hardware for stats
        public static string[] GetCPUStats() {
            //0 index for util, 1 index for clock speed
            string[] stats = { "" , "" };
            foreach (IHardware h in hardware) {
                //we find the cpu
                if (h.HardwareType == HardwareType.Cpu) {
                    //ensure we have the right data
                    h.Update();
                    double coreClock = 0, utilization = 0;
                    //find the clocks and total usage
                    foreach (ISensor s in cpuSensors) {
                        if (s.SensorType == SensorType.Clock && s.Name != "Bus Speed") {
                            // A sensor with no reading adds nothing to the sum.
                            coreClock += s.Value ?? 0;
                        }else if (s.SensorType == SensorType.Load && s.Name == "CPU Total") {
                            utilization = s.Value ?? 0;
                        }
                    }
                    //manage data
                    utilization = Math.Round(utilization, 1);
                    // coreCount is the number of clock sensors counted in GetHardware, excluding
                    // Bus Speed, so this gives the average core clock. Example: four cores at
                    // 4000, 4200, 3800 and 4000 MHz sum to 16000, and 16000 / 4 = 4000, which
                    // shows as "4 GHz".
                    coreClock /= coreCount;
                    stats[0] = utilization.ToString() + " %";//convert these to a string per index
                    stats[1] = MhzToGhz(coreClock);
                    break;
                }
            }
            //output the data
            Console.WriteLine("CPU Usage Total: " + stats[0]);
            Console.WriteLine("CPU Clock Avg: " + stats[1]);

            return stats;
        }
        public static string[] GetGPUStats() {
            //0 index for core util, 1 index for core clock speed
            string[] stats = {"", "" };
            foreach (IHardware h in hardware) {
                if (h.HardwareType == HardwareType.GpuAmd ||  h.HardwareType == HardwareType.GpuNvidia) {
                    h.Update();
                    double coreClock = 0, utilization = 0;

                    foreach (ISensor s in gpuSensors) {
                        if (s.SensorType == SensorType.Clock && s.Name == "GPU Core") {
                            coreClock = s.Value ?? 0;
                        } else if (s.SensorType == SensorType.Load && s.Name == "GPU Core") {
                            utilization = s.Value ?? 0;
                        }
                    }

                    // Unlike the CPU utilization, this value is not rounded.
                    stats[0] = utilization.ToString() + " %";//convert to string type per index here instead
                    stats[1] = MhzToGhz(coreClock);
                    break;
                }

                
            }
            //output, even thought it has no special process stage yet
            Console.WriteLine("GPU Core Usage: " + stats[0]);
            Console.WriteLine("GPU Core Clock: " + stats[1]);

            return stats;
        }
        public static string[] GetTempStats() {
            //0 for cpu, 1 for gpu
            string[] stats = { "",""};
            foreach (IHardware h in hardware) {
                //we find the cpu
                if (h.HardwareType == HardwareType.Cpu) {
                    //ensure we have the right data
                    h.Update();
                    double tempAvg = 0;
                    bool errorFlag = false;
                    string temp;
                    //if theres one sensor, its the avg
                    //with more sensors we use their average as a best guess
                    if (cpuTempSensors.Count == 1) {
                        if(cpuTempSensors.First().Value.HasValue){
                            tempAvg = Math.Round((double)cpuTempSensors.First().Value, 1);
                        }
                    } else {
                        double tempValues = 0;
                        double count = 0;
                        foreach (ISensor s in cpuTempSensors) {
                            if (s.SensorType == SensorType.Temperature && s.Value.HasValue) {
                                // In the multi-sensor path a sensor with no reading is skipped.
                                tempValues = tempValues + s.Value.Value;
                                count+=1;
                            }
                        }
                        if (count > 0) {
                            tempAvg = Math.Round((tempValues / count), 1);
                        } else {
                            errorFlag = true;
                        }
                    }

                    // A reading of exactly 0 °C is treated as no reading.
                    if (tempAvg == 0) {
                        errorFlag = true;
                    }
                    //parse error codes for device
                    temp = (errorFlag) ? "Unknown" : tempAvg.ToString();
                    stats[0] = "CPU: " + temp + " °C";
                }
                else if (h.HardwareType == HardwareType.GpuAmd || h.HardwareType == HardwareType.GpuNvidia) {
                    // This block is only reached for a GPU in hardware, and that sets
                    // supportedGPUFlag, so the check always passes here.
                    if (supportedGPUFlag) {
                        h.Update();
                        double coreTemp = 0;
                        int count = 0;
                        bool errorFlag = false;

                        foreach (ISensor s in gpuTempSensors) {
                            if (s.SensorType == SensorType.Temperature && s.Name == "GPU Core") {
                                //returns null if we dont get anything
                                //if its a single number, its the most accurate
                                if (s.Value != null) {
                                    coreTemp = s.Value.Value;
                                    count += 1;
                                }
                                //if BOTH return the same number we can assume accuracy
                                else if ((s.Max != null && s.Min != null) && s.Max == s.Min) {
                                    coreTemp = s.Max.Value;
                                    count += 1;
                                }
                            }
                        }

                        if (count == 0) {
                            errorFlag = true;
                        }

                        // If there are several GPU core sensors, the last one that gives a reading
                        // wins.
                        string temp = (errorFlag) ? "Unknown" : (Math.Round(coreTemp, 1)).ToString();

                        
                        stats[1] = "GPU: " + temp + " °C";
                    }

                }
            }
            //output
            Console.WriteLine(stats[0]);
            Console.WriteLine(stats[1]);
            return stats;
        }

        //launcher proccess check
        private static void checkLauncherProcess() {
            //get all processes  
            Process[] ssLauncher = Process.GetProcessesByName(launcherName);

            //if the proccess is dead 
            if(ssLauncher.Length == 0 || launcherPid == 0 || launcherPid != ssLauncher[0].Id) {
                Environment.Exit(0);
            }
        }

        //thread to poll for setting changes
        private static void monitorShutdown() {
            // This loop checks the launcher and polls for settings changes every 5 seconds, plus
            // up to 500 ms more after setStats.
            while (true) {
                //if the handle needs to close
                checkLauncherProcess();

                //this next bit is kinda funky because of how C# handles pointers
                //a string is passed as a pointer, which we get from go.

                //this pointer needs to be cast to an intptr variable, which is not a string but works like a pointer
                //we then have to track that intptr variable and convert it to a string variable
                //from there we can free the pointer after using the data by using the freepointer method
                IntPtr results = pollSettingsChanges();
                // The native buffer is copied into a managed string before freeCString, so
                // commandResults stays valid after the free.
                string commandResults = Marshal.PtrToStringAnsi(results);

                //we can then use the string output (commandResults) and compare it to do stuff
                if(commandResults != "") {
                    Console.WriteLine("poll command: " + commandResults);

                    // A bare "setStats" means the settings are being written. The poll is repeated
                    // so that the settings payload is read instead of the command word.
                    if(commandResults.Trim()== "setStats") {
                        
                        // The first result is freed here before results is overwritten. The string
                        // that replaces it is freed at the bottom of the loop, so each pointer is
                        // freed once.
                        freeCString(results);
                        //even though the settings should be written before the call, 
                        //sometimes a race condition gets into play and we need
                        //to do this madness instead. This does NOT cause an infinte loop, as we call it once to get the command,
                        //if thats setStats, we call it one more time to get the new settings.
                        //the fastest computer when under load nessecitated both the initial sleep and subsequent one, but ONLY if 
                        //already receiving "setStats". If we arent asked to apply new settints, we dont stall the thread.
                        //this keeps the normal poll time.
                        Thread.Sleep(250);
                        
                        // The string from this second poll is what the "{" check below parses.
                        results = pollSettingsChanges();
                        commandResults = Marshal.PtrToStringAnsi(results);
                        
                        //sleep for another 250ms since our program  gets stalled while Go deals with the settings write
                        Thread.Sleep(250); 
                    }

                    //process the response
                    if (commandResults.StartsWith("{")) {
                        //This comes as: {cpu gpu mem poll} where the brackts encapsulate the data, and each section is seperated by
                        //a space
                        //we need to strip the string and expectedly format it to go writeconfigfile

                        //strip the string to get one piece
                        int index = commandResults.IndexOf(' ');
                        // Substring(1, index) takes index characters starting after the brace, so
                        // the trailing space is included. Example: "{True False True 5}" gives
                        // index 5 and stripped "True ", which bool.Parse still accepts because it
                        // trims whitespace.
                        string stripped = commandResults.Substring(1, index);
                        Console.WriteLine(stripped);//debug
                        // Each field must read as True or False, and a missing space makes IndexOf
                        // return -1. A bad message throws here, and nothing on this thread catches
                        // it.
                        bool CPU = bool.Parse(stripped);//convert it to a bool

                        //strip again, always getting the first remaining piece
                        commandResults = commandResults.Substring(index + 1);
                        index = commandResults.IndexOf(' ');
                        // From here the length equals index, so the piece ends right before the
                        // space and has no trailing space.
                        stripped = commandResults.Substring(0, index);
                        Console.WriteLine(stripped);//debug
                        bool GPU = bool.Parse(stripped);//convert it to a bool

                        commandResults = commandResults.Substring(index + 1);
                        index = commandResults.IndexOf(' ');
                        stripped = commandResults.Substring(0, index);
                        Console.WriteLine(stripped);//debug
                        bool MEM = bool.Parse(stripped);//convert it to a bool

                        //cutting to the fourth as the previous cuts are the spaces seperating
                        //and this includes the }
                        //so adjust as needed
                        
                        commandResults = commandResults.Substring(index + 1);
                        // The last field ends at the closing brace instead of a space. Example:
                        // "5}" gives index 1 and poll 5.
                        index = commandResults.IndexOf('}');
                        int poll = int.Parse(commandResults.Substring(0, index));//convert it to an int
                        Console.WriteLine(poll);//debug

                        setDeviceConfig(CPU, GPU, MEM, poll);
                    }
                    
                    
                }
                
                //free its memory
                freeCString(results);

                //wait before passing through to check again
                Thread.Sleep(5000);
            }

        }

        //wrapper method for calls to the dll, string variables are forced to bytecode
        public static void sendToGameSense(string title, string[] lines, int cmd) 
        
        {
            byte[] _title = Encoding.UTF8.GetBytes(title);
            // lines must have at least two entries. All three Get*Stats methods return two.
            byte[] line1 = Encoding.UTF8.GetBytes(lines[0]);
            byte[] line2 = Encoding.UTF8.GetBytes(lines[1]);
            // Command 3 is the temperature screen and goes to its own native entry. All other
            // commands share sendGameSenseEvent.
            if(cmd != 3){ 
                sendGameSenseEvent(_title, line1, line2, cmd);
                return;
            }
            sendGameSenseTempEvent(_title, line1, line2, cmd);
        }

        //WriteConfig
        private static void writeConfigFile(string settting, string value) {
            try {
                //get exe's configuration
                Configuration configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                //for identifying the key within the config
                var settings = configFile.AppSettings.Settings;

                //if it doesnt exist, make a new key
                if (settings[settting] == null) {
                    settings.Add(settting, value);
                } 
                //else we modify an existing key
                else {
                    settings[settting].Value = value;
                }

                //we need to tell it to modify the file by writing our new value
                 configFile.Save(ConfigurationSaveMode.Modified);

                //we refresh the app settings to apply our new value
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);

            } catch (ConfigurationErrorsException) {
                Console.WriteLine("Error writing to config file");
            }
            
        }

        //sets the configuration settins
        public static void setDeviceConfig(bool CPU, bool GPU, bool RAM, int poll) {
            //We write in C#'s native settings configuration
            writeConfigFile("CPU", CPU.ToString());
            writeConfigFile("GPU", GPU.ToString());
            writeConfigFile("MEM", RAM.ToString());
            // TEMP and timebetweenscreens are not written here, so their stored values stay as
            // they are.
            writeConfigFile("pollrate", poll.ToString());

            // Reloading rebuilds actionList and the timing values right away, so the main loop
            // picks up the new screens.
            getConfig();

        }

        //gets us our devices
        public static bool[] getConfig() {
            string cpu = ConfigurationManager.AppSettings["CPU"];
            string gpu = ConfigurationManager.AppSettings["GPU"];
            string ram = ConfigurationManager.AppSettings["MEM"];
            string temp = ConfigurationManager.AppSettings["TEMP"];
            string _poll = ConfigurationManager.AppSettings["pollrate"];
            string _time = ConfigurationManager.AppSettings["timebetweenscreens"];
            
            //clear the old steps
            actionList.Clear();

            //store each device and its action
            if(cpu.ToLower() == "true") {
                CPUflag = true;
                Action CPU_stats = () => sendToGameSense("CPU",GetCPUStats(),0);
                actionList.AddLast(CPU_stats);
            }
            else {
                CPUflag = false;
            }

            //if its true, there are checks to be aware of
            if(gpu.ToLower() == "true") {
                //if theres no capable GPU, we disable the flag
                //so we never step there in the main loop
                if (!supportedGPUFlag) {
                    GPUflag = false;
                }else {
                    GPUflag = true;
                    Action GPU_stats = () => sendToGameSense("GPU",GetGPUStats(),1);
                    actionList.AddLast(GPU_stats);
                }
            }
            else {
                GPUflag = false;
            }

            if(ram.ToLower() == "true") {
                MEMflag = true;
                //changed this to call a stock method from the dll.
                //the imported method should handle the dumping
                //of the data and freeing the memory.
                Action Mem_stats = () => MEM_data();
                actionList.AddLast(Mem_stats);
            }else {
                MEMflag = false;
            }
            //tracks temp
            if(temp.ToLower() == "true"){
                Action TEMP_stats = () => sendToGameSense("TEMP.", GetTempStats(),3);
                actionList.AddLast(TEMP_stats);
            }
            
            // Convert.ToInt32 turns a missing value into 0. A timebetweenscreens of 0 makes the
            // main loop cycle with no delay.
            pollrate = Convert.ToInt32(_poll);
            timeBetween = Convert.ToInt32(_time);

            // TEMP is left out of the flags returned.
            bool[] _out = { CPUflag, GPUflag, MEMflag };
            return _out;
        }


        static int launcherPid = 0;

        public static void Main(string[] args) {
            // The process runs at below-normal priority so that polling does not compete with
            // foreground work.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;

            // A launcher PID is required. With no argument or a PID of 0 the program exits before
            // touching the device or the sensors.
            if(args.Length == 0) {
                Environment.Exit(0);
            }else {
                var parsePID = int.Parse(args[0]);
                //incase it gets parsed as 0
                if(parsePID == 0) {
                    Environment.Exit(0);
                }else {
                    launcherPid = parsePID;
                }
            }
            //dll related initialization
            gsInit();
            
            //fire up the OHm com object
            GetHardware();
            
            getConfig();

            //initialize a second thread to check for setting writes
            Thread monitorFlags = new Thread(monitorShutdown);
            monitorFlags.Start();

            //currently encased in an infinite while loop now with the second thread to poll settings as we need a while polling proccess instead of events
            
            
            while (true) {
                //this loop allows me to call the methods in the order I want and in as many streams
                //i want while being as extensible as possible for any menu screen.
                for (LinkedListNode<Action> node = actionList.First; node != null; node = node.Next) {
                    // A pollrate of 0, 1 or below takes the single-send path, so a screen never
                    // gets zero sends.
                    if (pollrate > 1) {
                        // Each screen is sent pollrate times in a row, with the timeBetween window
                        // split evenly across them. Example: timeBetween 6 and pollrate 3 gives
                        // three sends 2000 ms apart, so the screen still lasts 6 seconds but
                        // refreshes three times. Integer division truncates, so timeBetween 1 and
                        // pollrate 3 sleeps 333 ms each.
                        for (int i = pollrate, j = 0; j < i; j++) {
                            try {
                                // Any exception from a screen action ends the whole process, for
                                // example a sensor read on a null Value.
                                node.Value();
                            }catch(Exception e) {
                                Log("Exception " + e);
                                Environment.Exit(0);
                            }
                            Thread.Sleep(timeBetween * 1000 / i);
                        }
                    } else {
                        try {
                            node.Value();
                        }catch(Exception e) {
                            Log("Exception " + e);
                            Environment.Exit(0);
                        }
                        Thread.Sleep(timeBetween * 1000);
                    }
                        


                }

            }
        }
    }
}
