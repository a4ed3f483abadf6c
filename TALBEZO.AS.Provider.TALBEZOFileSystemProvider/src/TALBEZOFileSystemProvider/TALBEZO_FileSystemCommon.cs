/*
 * Monitors the capacity and free space of the local logical disks and keeps one process-wide
 * object holding a list of per-drive entries, a monitoring configuration and a drive count. On
 * creation that state is loaded from a BinaryFormatter data file, or rebuilt from a WMI
 * Win32_LogicalDisk enumeration when the file is missing or unreadable, and is then copied into
 * three named shared-memory sections. In service mode a background thread loops: it calls
 * TALBEZOFileSysInfoJudge, rewrites the data file, and sleeps MonitorCycle seconds.
 * TALBEZOFileSysInfoJudge re-enumerates the drives and merges the saved settings by DeviceID. It
 * also computes each drive's free-space status, raises alerts when a status changes, and rewrites
 * shared memory. Outside service mode the instance getter runs that same judge on demand, while in
 * service mode it reads the state back from shared memory. Setting changes go through the instance
 * lock and are then written to both shared memory and the data file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Resources;
using System.Linq;
using System.Management;

namespace TALBEZO.AS.Provider.TALBEZOFileSystemProvider
{
    /// <summary>
    /// Singleton holder. The constructor is private, so the only instance is the one
    /// TALBEZOFileSysCreateInstance stores in fileSysInstance. Its three public fields are replaced
    /// as whole objects by file loading, shared-memory reads and the judge routine, so callers
    /// should not keep references to them across calls.
    /// </summary>
    public class TALBEZO_FileSystemCommon
    {
        /// <summary>
        /// The single instance. It is null until TALBEZOFileSysCreateInstance succeeds. It is reset
        /// to null by the failure paths of TALBEZOFileSysInitProvider,
        /// TALBEZOFileSysGetInstance(ushort), TALBEZOFileSysGetServiceModeThreadStatus and
        /// TALBEZOFileSysCreateThread, so the next init call rebuilds it.
        /// </summary>
        private static TALBEZO_FileSystemCommon     fileSysInstance     = null;
        
        /// <summary>
        /// One entry per logical disk, of any drive type, in WMI enumeration order. That order is
        /// also the slot order of the entries written to the file-system shared-memory section.
        /// </summary>
        public List<TALBEZO_FileSystem>       fileSystemInstanceList;
        /// <summary>
        /// Holds the entry count. TALBEZOFileSysSharedMemoryInit sizes the file-system section from
        /// it, and TALBEZOFileSysSharedMemoryGet uses it as the number of slots to read, so it must
        /// match fileSystemInstanceList.Count whenever shared memory is written.
        /// </summary>
        public TALBEZO_FileSystemTotalNumber  fileSystemTotalNumber;
        /// <summary>
        /// MonitorCycle is in seconds; the watch thread multiplies it by 1000 to get its sleep time
        /// in milliseconds.
        /// </summary>
        public TALBEZO_FileSystemConfig       fileSystemConfig;

        /// <summary>
        /// Non-null once TALBEZOFileSysCreateThread has started monitoring. Init, the getter and
        /// the status check treat a null thread in service mode as an error.
        /// TALBEZOFileSysThreadExit sets it back to null.
        /// </summary>
        private static Thread	        fileSysThread = null;
        /// <summary>
        /// Refreshed from TALBEZOStrgFsGetServiceMode by the init, thread-creation and
        /// thread-status calls. It selects between the shared-memory read path and the live refresh
        /// path, and it also gates every alert.
        /// </summary>
        private static bool		        serviceMode = false;
        /// <summary>
        /// Loop condition for TALBEZOFileSysWatch. It is set before the thread starts and cleared
        /// by TALBEZOFileSysThreadExit.
        /// </summary>
        private static bool		        running = false;

        /// <summary>
        /// Unmanaged sizes of the marshaled wrapper structs, computed once. fsStructSize is also
        /// the stride between consecutive drive slots in the file-system section.
        /// </summary>
        private static int                  fsStructSize = Marshal.SizeOf(typeof(FileSysStruct));
        private static int                  fsConfStructSize = Marshal.SizeOf(typeof(FileSysConfigStruct));
        private static int                  fsTotNumStructSize = Marshal.SizeOf(typeof(FileSysTotalNumberStruct));

        /// <summary>
        /// Each section has a pair of values: the mapping handle (shmMap…) and the mapped view
        /// address (shmPtr…). IntPtr.Zero means the section is not allocated. Init maps only the
        /// sections whose handle is zero, Destroy zeroes both values, and Set and Get skip any
        /// section whose view is zero.
        /// </summary>
        private static IntPtr               shmMapFs = IntPtr.Zero;
        private static IntPtr               shmPtrFs = IntPtr.Zero;
        private static IntPtr               shmMapFsConfig = IntPtr.Zero;
        private static IntPtr               shmPtrFsConfig = IntPtr.Zero;
        private static IntPtr               shmMapFsTotalNumber = IntPtr.Zero;
        private static IntPtr               shmPtrFsTotalNumber = IntPtr.Zero;

        /// <summary>
        /// shmLockObj serialises every shared-memory init, write, read and destroy. shmLockInvoker
        /// records the bitmask of the last caller that took it, so that a 3-second lock timeout
        /// message can show who held it.
        /// </summary>
        private static object               shmLockObj = new object();
        private static ushort               shmLockInvoker = 0x0000;            
        /// <summary>
        /// instLockObj serialises the parameterised getter and the settings routine.
        /// instLockInvoker is recorded for the same timeout message purpose as shmLockInvoker.
        /// </summary>
        private static object               instLockObj = new object();
        private static ushort               instLockInvoker = 0x0000;

        /// <summary>
        /// Supplies the trap name, message text and remedy text for each alert by resource key.
        /// </summary>
        private static ResourceManager      rm = TALBEZO_FileSystemProvider.Properties.Resources.ResourceManager;

        /// <summary>
        /// Event IDs passed to TALBEZOFileSysAlert. The judge routine picks one of the three
        /// free-space IDs from the status it computes, and uses the configuration-change ID when
        /// the drive set changed.
        /// </summary>
        private const uint                  FS_EVENTID_FREEBLK_FATAL = 0xC00403E8;
        private const uint                  FS_EVENTID_FREEBLK_WARNING = 0x800403E9;
        private const uint                  FS_EVENTID_FREEBLK_NORMAL = 0x400403EA;
        private const uint                  FS_EVENTID_CONFIGURATION_CHANGE = 0x400407D0;

        /// <summary>
        /// Runs once, when TALBEZOFileSysCreateInstance creates the singleton; the data fields are
        /// filled in afterwards by that method.
        /// </summary>
        private TALBEZO_FileSystemCommon()
        {
            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("FSProvider loaded");
            
            // With an empty string, the Win32 SetDllDirectory call removes the current directory
            // from the DLL search order. Its boolean result is only logged, so a failure does not
            // stop construction.
            bool setRes = TALBEZOStrgFsCommon.StrgFsWin32.SetDllDirectory("");
            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("SetDllDirectory is " + setRes.ToString());
        }

        /// <summary>
        /// Only does work for the object that is still the singleton. It pulls all three sections
        /// (0x0007) from shared memory into the instance, saves them to the data file, and then
        /// unmaps the sections. The order matters: the read needs the views to still be mapped, and
        /// the file has to capture what is in shared memory. Any exception is logged and not
        /// rethrown.
        /// </summary>
        ~TALBEZO_FileSystemCommon()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");
                
                // An object that has since been replaced, or that the failure paths have cleared,
                // skips the save and leaves the live sections mapped.
                if (!ReferenceEquals(fileSysInstance, this))
                {
                    return;
                }

                // Bitmask 0x0007 selects all three sections: 0x0001 configuration, 0x0002 total
                // number, 0x0004 drive list.
                TALBEZOFileSysSharedMemoryGet(0x0007);
                TALBEZOFileSysDatFileCreate(false);
                TALBEZOFileSysSharedMemoryDestroy();
                
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName.ToString() + ":" + e.Message);
            }
            finally
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("FSProvider End");
            }
        }

        /// <summary>
        /// Idempotent entry point: it builds the instance only when none exists. In service mode
        /// the monitor thread must already exist, because TALBEZOFileSysCreateThread is what
        /// creates the instance there. Any failure clears the singleton and surfaces as one generic
        /// exception.
        /// </summary>
        public static void TALBEZOFileSysInitProvider()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                if (fileSysInstance == null)
                {
                    serviceMode = TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsGetServiceMode();
                    if (serviceMode == true)
                    {
                        if (fileSysThread == null)
                        {
                            throw new Exception("MonitorThread is not running");
                        }
                    }
                    else
                    {
                        // This trace-log call runs here only outside service mode; in service mode
                        // TALBEZOFileSysCreateThread makes the same call.
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsTraceLog(1);
                    }

                    TALBEZOFileSysCreateInstance(); 
                }
               
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
            }
            catch (Exception e)
            {
                // Clearing the singleton means a half-built instance is never returned, and the
                // next call starts creation again.
                fileSysInstance = null;
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysInitProvider()]");
            }
        }
        
        /// <summary>
        /// Constructs the singleton, then restores its data from the data file. If opening the
        /// file, creating the formatter or deserializing fails, a warning is logged and the data is
        /// rebuilt from WMI with default configuration. Both routes end by allocating shared memory
        /// and writing all three sections. A failure after construction leaves fileSysInstance set;
        /// the callers null it.
        /// </summary>
        private static void TALBEZOFileSysCreateInstance()
        {
            FileStream datfileFStream = null;
            BinaryFormatter binaryFormatter = null;
            bool dataFileFlg = false;

            if (fileSysInstance != null)
            {
                return;
            }
            
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");
                
                // create instance
                try
                {
                    fileSysInstance = new TALBEZO_FileSystemCommon();
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new TALBEZO_FileSystemCommon()]");
                    throw ex.GetBaseException();
                }

                // No data file means a first run, which goes straight to the defaults at the
                // Initialize label.
                if (File.Exists(TALBEZOStrgFsCommon.StrgFsConstant.TALBEZO_FS_DATFILENAME))
                {
                    // create filestream
                    try
                    {
                        datfileFStream = new FileStream(TALBEZOStrgFsCommon.StrgFsConstant.TALBEZO_FS_DATFILENAME, FileMode.Open, FileAccess.Read);
                    }
                    catch (Exception ex)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("[new FileStream()] " + ex.GetType().FullName.ToString() + ":" + ex.Message);
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("Data file is invalid. Initialize");
                        // Jumps past the remaining load steps with dataFileFlg still false, so the
                        // defaults path runs.
                        goto Initialize;
                    }

                    // create binaryFormatter
                    try
                    {
                        binaryFormatter = new BinaryFormatter();
                    }
                    catch (Exception ex)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("[new BinaryFormatter()] " + ex.GetType().FullName.ToString() + ":" + ex.Message);
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("Data file is invalid. Initialize");
                        goto Initialize;
                    }

                    // binaryFormatter.Deserialize
                    try
                    {
                        // The cast fails if the file holds some other type, and deserialization
                        // fails on a truncated file. Either way the exception is caught below
                        // before any field has been assigned, so the instance is never left
                        // half-loaded from the file.
                        fsDatfile byteFileData = (fsDatfile)binaryFormatter.Deserialize(datfileFStream);
                        fileSysInstance.fileSystemInstanceList = byteFileData.fsList;
                        fileSysInstance.fileSystemConfig = byteFileData.fsConfig;
                        fileSysInstance.fileSystemTotalNumber = byteFileData.fsTotNum;

                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("FSDatFile_loaded");
                        dataFileFlg = true;
                    }
                    catch (Exception ex)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("[binaryFormatter.Deserialize()] " + ex.GetType().FullName.ToString() + ":" + ex.Message);
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("Data file is invalid. Initialize");
                    }
                }

                // Reached by falling through after a load attempt, or by the gotos above;
                // dataFileFlg alone decides whether defaults are built.
                Initialize:
                if (dataFileFlg == false)
                {
                    // create instance
                    try
                    {
                        fileSysInstance.fileSystemInstanceList = new List<TALBEZO_FileSystem>();
                    }
                    catch (Exception ex)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new List<TALBEZOFileSystem>()]");
                        throw ex.GetBaseException();
                    }

                    // A fresh WMI enumeration supplies the drive list, with default thresholds
                    // computed from each drive's capacity.
                    fileSysInstance.fileSystemInstanceList = TALBEZOFileSysGetInfo();

                    foreach (TALBEZO_FileSystem eachInfo in fileSysInstance.fileSystemInstanceList)
                    {
                        // Every freshly built entry starts at status 1, whatever status was
                        // computed. This sets the baseline the first judge pass compares against.
                        // Example: a monitored drive with free space at or below its warning
                        // threshold computes status 2, but is stored as 1. The first service-mode
                        // pass then sees 2 ≠ 1 with a previous status that is not 0, and raises a
                        // warning alert.
                        eachInfo.FreeSpaceStatus = 1;
                    }

                    // The configuration must be built before the count. The count must be built
                    // after the list, because it reads fileSystemInstanceList.Count.
                    TALBEZOFileSysSetDefConfig();
                    TALBEZOFileSysSetTotalNumber();

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("FSDatFile_Not_loaded");
                }

                // Throws if the count is 0. An enumeration that returns no disks, or a data file
                // with a zero count, makes creation fail.
                TALBEZOFileSysSharedMemoryInit();
                TALBEZOFileSysSharedMemorySet(0x0007);

                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");

                return;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                // Every failure leaves this method as one generic exception; the details are only
                // in the error log.
                throw new Exception("Failure [TALBEZOFileSysCreateInstance()]");
            }
            finally
            {
                // Closes the data file whether or not the load succeeded.
                if (datfileFStream != null)
                {
                    datfileFStream.Close();
                }
            }
        }
        
        /// <summary>
        /// Returns the current singleton as it is, without locking or refreshing; the result is
        /// null before initialisation or after a failure reset.
        /// </summary>
        public static TALBEZO_FileSystemCommon TALBEZOFileSysGetInstance()
        {
            return fileSysInstance;
        }

        /// <summary>
        /// Returns the singleton after bringing its data up to date under instLockObj, waiting at
        /// most 3 seconds for the lock. In service mode it copies the sections chosen by the
        /// invoker bitmask out of shared memory. Otherwise it re-runs the judge, except when the
        /// invoker is exactly 0x0001. A lock timeout leaves the singleton in place; any other
        /// failure clears it.
        /// </summary>
        public static TALBEZO_FileSystemCommon TALBEZOFileSysGetInstance(ushort invoker)
        {
            bool isLocked = false;

            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");
                
                try
                {
                    // This overload sets isLocked to true only if the lock was actually taken, so
                    // the finally block releases only a lock this call holds.
                    Monitor.TryEnter(instLockObj, 3000, ref isLocked);
                    if (!isLocked)
                    {
                        throw new SynchronizationLockException("TALBEZOFileSysGetInstance_Call_[" + invoker.ToString("X") + "]_Lock_[" + instLockInvoker.ToString("X") + "]");
                    }
                    // Records the caller code for the timeout message of the next waiter.
                    instLockInvoker = invoker;
                    
                    //TALBEZOFileSystemCommon返却用
                    if (serviceMode == true)
                    {
                        if (fileSysThread == null)
                        {
                            throw new Exception("MonitorThread is not running");
                        }

                        // In service mode the invoker value is passed straight on as the section
                        // bitmask. Example: 0x0004 refreshes only the drive list, and keeps the
                        // in-process config and count.
                        TALBEZOFileSysSharedMemoryGet(invoker);

                        return fileSysInstance;
                    }

                    // Outside service mode the invoker is only compared with 0x0001. That value
                    // returns cached data with no WMI query; any other value triggers a full
                    // re-enumeration.
                    if (invoker != 0x0001)
                    {
                        TALBEZOFileSysInfoJudge();
                    }
                    
                    return fileSysInstance;
                }
                finally
                {
                    if (isLocked)
                    {
                        Monitor.Exit(instLockObj);
                    }
                    
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
                }
            }
            catch (SynchronizationLockException e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysGetInstance()]");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);

                // Non-lock failures discard the instance, so the next TALBEZOFileSysInitProvider
                // call rebuilds it from the data file or from WMI.
                fileSysInstance = null;

                throw new Exception("Failure [TALBEZOFileSysGetInstance()]");
            }
        }

        /// <summary>
        /// Builds a new list with one entry per Win32_LogicalDisk instance, numbering Index from 1
        /// in enumeration order. Only fixed drives get real capacity, free space, thresholds and
        /// status. Other drive types keep the zero defaults: monitoring off, thresholds 0, status
        /// 0, capacity 0. Any failure other than reading a fixed drive's size aborts the whole
        /// enumeration with one generic exception.
        /// </summary>
        public static List<TALBEZO_FileSystem> TALBEZOFileSysGetInfo()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                // Index advances only after an entry is added, so the numbers stay consecutive,
                // e.g. 1, 2, 3 for three disks.
                ushort number = 0x0001;
                List<TALBEZO_FileSystem> retList = null;
                ManagementClass mc = null;

                // create instance
                try
                {
                    retList = new List<TALBEZO_FileSystem>();
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new List<TALBEZOFileSystem>()]");
                    throw ex.GetBaseException();
                }


                // create instance
                try
                {
                    mc = new ManagementClass("Win32_LogicalDisk");
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new ManagementClass()]");
                    throw ex.GetBaseException();
                }

                // One pass per logical disk. Removable, network and optical drives are included in
                // the list, which affects both the total count and the shared-memory size.
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    ulong      capacity = 0;
                    uint       capacityMB = 0;
                    uint       freeSpaceMB = 0;
                    ushort     monitorThreshold = 0;
                    uint       warningThreshold = 0;
                    uint       fatalThreshold = 0;
                    short      freeSpaceStatus = 0;
                    string     deivceId = null;

                    DriveInfo  drive = null;

                    // get propatyvalue
                    try
                    {
                        deivceId = (string)mo.GetPropertyValue("DeviceID");
                    }
                    catch (Exception ex)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [mo.GetPropertyValue()]");
                        throw ex.GetBaseException();
                    }

                    // create instance
                    try
                    {
                        // DriveInfo is used only to classify the drive type; the sizes come from
                        // the WMI properties.
                        drive = new DriveInfo(deivceId);
                    }
                    catch (Exception ex)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new DriveInfo()]");
                        throw ex.GetBaseException();
                    }

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("-deviceId[" + deivceId + "] drive.DriveType[" + drive.DriveType.ToString() + "]");
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        try
                        {
                            // The unboxing casts throw when Size or FreeSpace is null. The bare
                            // catch below turns that into capacity 0 with status -1.
                            capacity = (ulong)mo.GetPropertyValue("Size");
                            ulong freeSpace = (ulong)mo.GetPropertyValue("FreeSpace"); 
                            
                            // A right shift by 20 divides by 1,048,576 and truncates, giving whole
                            // MiB. Example: 536,870,912,000 bytes becomes 512,000.
                            capacityMB = (uint)(capacity >> 20);
                            freeSpaceMB = (uint)(freeSpace >> 20);

                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" capacityMB[" + capacityMB.ToString() + "] freeSpaceMB[" + freeSpaceMB.ToString() + "]");

                            // Drives under 100 MiB are left unmonitored (0x0000) with thresholds
                            // 0, so TALBEZOFileSysGetFreeSpaceStatus reports 0 for them.
                            if (capacityMB >= 100)
                            {
                                // Defaults are 10 % and 1 % of capacity, truncated. Example:
                                // 512,000 MiB gives warning 51,200 and fatal 5,120; 150 MiB gives
                                // warning 15 and fatal 1.
                                monitorThreshold = 0x0001;
                                //ParcentにするとHDD少容量時に丸め込まれて０になるため、ここで丸込めをして代入する
                                warningThreshold = (uint)(capacityMB * 0.1);
                                fatalThreshold = (uint)(capacityMB * 0.01);
                            }
                            else
                            {
                                monitorThreshold = 0x0000;
                            }

                            freeSpaceStatus = TALBEZOFileSysGetFreeSpaceStatus(monitorThreshold, warningThreshold, fatalThreshold, capacityMB, freeSpaceMB);
                        }
                        //Size取得時にクラッシュした場合
                        catch       
                        {
                            // A failure while reading the sizes marks the drive unmonitored with
                            // status -1. capacityMB stays 0, which the judge later treats as a
                            // zero-capacity fixed drive.
                            monitorThreshold = 0x0000;
                            warningThreshold = 0;
                            fatalThreshold = 0;
                            freeSpaceStatus = -1;
                        }

                    }

                    // create instance
                    try
                    {
                        TALBEZO_FileSystem fileSysInfo = new TALBEZO_FileSystem();

                        fileSysInfo.commonSetFlg = true;
                        // At creation the Default copies are set equal to the thresholds. The
                        // judge carries both forward unless the capacity changes.
                        fileSysInfo.Index = number;
                        fileSysInfo.DeviceID = deivceId;
                        fileSysInfo.MonitorThreshold = monitorThreshold;
                        fileSysInfo.WarningThreshold = warningThreshold;
                        fileSysInfo.WarningThresholdDefault = warningThreshold;
                        fileSysInfo.FatalThreshold = fatalThreshold;
                        fileSysInfo.FatalThresholdDefault = fatalThreshold;
                        fileSysInfo.FreeSpaceStatus = freeSpaceStatus;
                        fileSysInfo.Capacity = capacityMB;
                        fileSysInfo.FreeSparce = freeSpaceMB;
                        fileSysInfo.commonSetFlg = false;
                        retList.Add(fileSysInfo);

                        number++;
                    }
                    catch (Exception ex)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new TALBEZOFileSystem()]");
                        throw ex.GetBaseException();
                    }


                }

                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");

                return retList;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysGetInfo()]");
            }
        }

        /// <summary>
        /// Returns true in service mode when the monitor thread exists, and false outside service
        /// mode. Service mode without a thread is treated as an error: the singleton is cleared and
        /// an exception is thrown.
        /// </summary>
        public static bool TALBEZOFileSysGetServiceModeThreadStatus()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                if (serviceMode == true)
                {
                    if (fileSysThread == null)
                    {
                        throw new Exception("MonitorThread is not running");
                    }

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->> true");
                    return true;
                }
                else
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->> false");
                    return false;
                }
            }
            catch (Exception e)
            {
                fileSysInstance = null;
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysGetServiceModeThreadStatus]");
            }
        }

        /// <summary>
        /// Replaces the configuration with the built-in defaults. It is called only when no data
        /// file could be loaded.
        /// </summary>
        private static void TALBEZOFileSysSetDefConfig()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                // create instance
                try
                {
                    fileSysInstance.fileSystemConfig = new TALBEZO_FileSystemConfig();
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new TALBEZOFileSystemConfig()]");
                    throw ex.GetBaseException();
                }

                // 60 seconds per monitoring cycle, i.e. a sleep of 60,000 ms in the watch loop.
                fileSysInstance.fileSystemConfig.MonitorCycle = 60;
                fileSysInstance.fileSystemConfig.MonitorCycleDefault = 60;
                // The maximum and minimum are stored with the configuration.
                // TALBEZOFileSysCommonSetting writes MonitorCycle without reading them.
                fileSysInstance.fileSystemConfig.MonitorCycleMax = 3600;
                fileSysInstance.fileSystemConfig.MonitorCycleMin = 10;

                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysDefConfig]");
            }
        }

        /// <summary>
        /// Replaces the total-number object with the current list size. It must run after any
        /// change to fileSystemInstanceList and before TALBEZOFileSysSharedMemoryInit, which sizes
        /// the drive section from this count.
        /// </summary>
        private static void TALBEZOFileSysSetTotalNumber()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                // create instance
                try
                {
                    fileSysInstance.fileSystemTotalNumber = new TALBEZO_FileSystemTotalNumber();
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new TALBEZOFileSystemTotalNumber()]");
                    throw ex.GetBaseException();
                }

                // Narrowed to ushort; the list comes from one entry per logical disk.
                fileSysInstance.fileSystemTotalNumber.FileSystemTotalNumber = (ushort)(fileSysInstance.fileSystemInstanceList.Count);

                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->> FileSystemTotalNumber=" + fileSysInstance.fileSystemTotalNumber.FileSystemTotalNumber.ToString() + "]");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysSetTotalNumber()]");
            }
        }

        /// <summary>
        /// Re-enumerates the drives and merges the result with the previous list by DeviceID. Saved
        /// monitoring switches always carry over, and saved thresholds carry over while the
        /// capacity is unchanged. It recomputes statuses, raises service-mode alerts on status
        /// changes, replaces the list, and rewrites shared memory. A changed drive set also
        /// reallocates the sections and raises a configuration-change alert. Drives missing from
        /// the new enumeration are dropped without an alert of their own.
        /// </summary>
        private static void TALBEZOFileSysInfoJudge()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                List<TALBEZO_FileSystem>     changeDataList = null;
                TALBEZO_FileSystem           setData         = null;
                List<TALBEZO_FileSystem>     newInfo         = null;

                int                     rawBItems = 0;
                int                     rawAItems = 0;
                DriveInfo               driveInfo       = null;
                bool                    zeroCapacity    = false;

                bool                    configChgFlg    = false;
                bool                    itemFlg = false;

                // create instance
                try
                {
                    changeDataList = new List<TALBEZO_FileSystem>();
                    newInfo = new List<TALBEZO_FileSystem>();
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new List<TALBEZOFileSystem>()]");
                    throw ex.GetBaseException();
                }


                itemFlg = false;
                configChgFlg = false;
                // データ取得
                newInfo = TALBEZOFileSysGetInfo();
                // A different count means the file-system section no longer has the right size, so
                // all sections are released here and re-mapped after the recount below.
                if (fileSysInstance.fileSystemInstanceList.Count != newInfo.Count)
                {
                    configChgFlg = true;
                    rawBItems = fileSysInstance.fileSystemInstanceList.Count;
                    rawAItems = newInfo.Count;

                    // Destroy runs before the recount and re-init because Init maps only sections
                    // whose handle is zero. Without it the old, wrongly sized mapping would be
                    // kept.
                    TALBEZOFileSysSharedMemoryDestroy();
                }

                foreach (TALBEZO_FileSystem eachNew in newInfo)
                { 
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_CurrentInfoList---");        
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  Index[" + eachNew.Index.ToString() + "]");                      
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  DeviceID[" + eachNew.DeviceID + "]");                           
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  MonitorThreshold[" + eachNew.MonitorThreshold.ToString() + "]");  
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  WarningThreshold[" + eachNew.WarningThreshold.ToString() + "]");  
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  WarningThresholdDefault[" + eachNew.WarningThresholdDefault.ToString() + "]");    
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FatalThreshold[" + eachNew.FatalThreshold.ToString() + "]");    
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FatalThresholdDefault[" + eachNew.FatalThresholdDefault.ToString() + "]");      
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FreeSparceStatus[" + eachNew.FreeSpaceStatus.ToString() + "]");
                    itemFlg = false;

                    // create instance
                    try
                    {
                        setData = new TALBEZO_FileSystem();
                    }
                    catch (Exception ex)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new TALBEZOFileSystem()]");
                        throw ex.GetBaseException();
                    }

                    // Linear search. Only the first previous entry with the same DeviceID is used,
                    // because of the break below.
                    foreach (TALBEZO_FileSystem eachPastInfo in fileSysInstance.fileSystemInstanceList)
                    {
                        if (eachNew.DeviceID == eachPastInfo.DeviceID)
                        {
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_BackInfo---");        
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  Index[" + eachPastInfo.Index.ToString() + "]");                 
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  DeviceID[" + eachPastInfo.DeviceID + "]");                      
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  MonitorThreshold[" + eachPastInfo.MonitorThreshold.ToString() + "]");   
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  WarningThreshold[" + eachPastInfo.WarningThreshold.ToString() + "]");   
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  WarningThresholdDefault[" + eachPastInfo.WarningThresholdDefault.ToString() + "]");     
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FatalThreshold[" + eachPastInfo.FatalThreshold.ToString() + "]");       
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FatalThresholdDefault[" + eachPastInfo.FatalThresholdDefault.ToString() + "]");         
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FreeSparceStatus[" + eachPastInfo.FreeSpaceStatus.ToString() + "]");
                            itemFlg = true;

                            zeroCapacity = false;

                            setData.commonSetFlg = true;
                            // Index comes from the new enumeration, so a drive's Index can shift
                            // when drives before it appear or disappear.
                            setData.Index = eachNew.Index;
                            setData.DeviceID = eachNew.DeviceID;
                            //コンフィグ値は保存したものをロードする
                            setData.MonitorThreshold = eachPastInfo.MonitorThreshold;


                            // create instance
                            try
                            {
                                driveInfo = new DriveInfo(eachNew.DeviceID);
                            }
                            catch (Exception ex)
                            {
                                throw ex.GetBaseException();
                            }

                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" drive.DriveType[" + driveInfo.DriveType.ToString() + "] currentInfo.Capacity[" + eachNew.Capacity.ToString() + "]");
                            // A fixed drive reporting 0 MiB means its size could not be read. In
                            // that case it keeps its saved thresholds and capacity, and gets
                            // status -1 if monitored.
                            if ((driveInfo.DriveType == DriveType.Fixed) && (eachNew.Capacity == 0))
                            {
                                zeroCapacity = true;
                            }

                            // Thresholds the user set survive only while the capacity matches.
                            // Example: a drive that stays at 512,000 MiB keeps its custom
                            // thresholds. One that grows to 1,024,000 MiB switches to the new
                            // defaults 102,400 / 10,240, but keeps its saved MonitorThreshold.
                            if ((eachNew.Capacity == eachPastInfo.Capacity) || zeroCapacity == true)
                            {
                                setData.WarningThreshold = eachPastInfo.WarningThreshold;
                                setData.WarningThresholdDefault = eachPastInfo.WarningThresholdDefault;
                                setData.FatalThreshold = eachPastInfo.FatalThreshold;
                                setData.FatalThresholdDefault = eachPastInfo.FatalThresholdDefault;
                                setData.Capacity = eachPastInfo.Capacity;
                            }
                            else
                            {
                                setData.WarningThreshold = eachNew.WarningThreshold;
                                setData.WarningThresholdDefault = eachNew.WarningThresholdDefault;
                                setData.FatalThreshold = eachNew.FatalThreshold;
                                setData.FatalThresholdDefault = eachNew.FatalThresholdDefault;
                                setData.Capacity = eachNew.Capacity;
                            }

                            // Free space is always the current reading, even when the saved
                            // capacity is kept.
                            setData.FreeSparce = eachNew.FreeSparce;

                            // Stays 0 unless monitoring is on, so every unmonitored drive is
                            // stored with status 0.
                            short      res = 0x0000;

                            // Only the exact value 1 enables evaluation. A stored MonitorThreshold
                            // of any other value, such as 2, leaves the status at 0.
                            if (setData.MonitorThreshold == 0x0001)
                            {
                                if (zeroCapacity == true)
                                {
                                    res = -1;
                                }
                                else
                                {
                                    res = TALBEZOFileSysGetFreeSpaceStatus(setData.MonitorThreshold, setData.WarningThreshold, setData.FatalThreshold, setData.Capacity, setData.FreeSparce);
                                }

                                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" status[" + res.ToString() + "]");

                                // Alerts fire only in service mode, only for a real change, and
                                // never for status -1. Example: a previous status of -1 followed
                                // by a new status of 2 raises a warning alert.
                                if (serviceMode == true && res != -1 && res != eachPastInfo.FreeSpaceStatus)
                                {
                                    // Coming from unmonitored (0), only warning and fatal raise
                                    // alerts, so switching monitoring on for a healthy drive is
                                    // silent. From any other previous status, including -1, a
                                    // return to 1 raises a normal alert.
                                    if (eachPastInfo.FreeSpaceStatus == 0x0000)
                                    {
                                        if (res == 0x0003)
                                        {
                                            TALBEZOFileSysAlert(FS_EVENTID_FREEBLK_FATAL, setData);
                                        }
                                        else if (res == 0x0002)
                                        {
                                            TALBEZOFileSysAlert(FS_EVENTID_FREEBLK_WARNING, setData);
                                        }
                                    }
                                    else
                                    {
                                        if (res == 0x0003)
                                        {
                                            TALBEZOFileSysAlert(FS_EVENTID_FREEBLK_FATAL, setData);
                                        }
                                        else if (res == 0x0002)
                                        {
                                            TALBEZOFileSysAlert(FS_EVENTID_FREEBLK_WARNING, setData);
                                        }
                                        else if (res == 0x0001)
                                        {
                                            TALBEZOFileSysAlert(FS_EVENTID_FREEBLK_NORMAL, setData);
                                        }
                                    }
                                }
                            }
                            // The status is stored even when it is -1, so the next pass compares
                            // against -1.
                            setData.FreeSpaceStatus = res;

                            setData.commonSetFlg = false;

                            changeDataList.Add(setData);

                            // Stops after the first match, which also keeps setData from being
                            // added twice.
                            break;
                        }
                    }

                    //ローカルディスクにそもそも接続されていないディスク
                    if (itemFlg == false)
                    {
                        // A DeviceID with no previous entry counts as a configuration change, even
                        // when the total count is unchanged. Example: drive D removed and drive E
                        // added in the same cycle flags a change without the section destroy
                        // above. The re-init then keeps the existing mappings, which already have
                        // the right size.
                        configChgFlg = true;
                        // STORAGE_CONFチェンジを拾いあげて、新規ドライブがローカルディスクに接続された場合
                        setData.commonSetFlg = true;
                        setData.Index = eachNew.Index;
                        setData.DeviceID = eachNew.DeviceID;
                        setData.MonitorThreshold = eachNew.MonitorThreshold;
                        setData.WarningThreshold = eachNew.WarningThreshold;
                        setData.WarningThresholdDefault = eachNew.WarningThresholdDefault;
                        setData.FatalThreshold = eachNew.FatalThreshold;
                        setData.FatalThresholdDefault = eachNew.FatalThresholdDefault;
                        setData.FreeSpaceStatus = eachNew.FreeSpaceStatus;
                        setData.Capacity = eachNew.Capacity;
                        setData.FreeSparce = eachNew.FreeSparce;
                        setData.commonSetFlg = false;

                        changeDataList.Add(setData);

                        //クラスタとかでリムーバブルで差し込まれているので、アラートを上げとく
                        //ただし一度しか上げないので、サービスの再起動で同じStorageIDで認識してもらう必要性が０ではない
                        if (serviceMode == true)
                        {
                            // New drives alert only at warning or fatal; normal or unmonitored
                            // newcomers are reported only through the configuration-change alert.
                            if (setData.FreeSpaceStatus == 0x0003)
                            {
                                TALBEZOFileSysAlert(FS_EVENTID_FREEBLK_FATAL, setData);
                            }
                            else if (setData.FreeSpaceStatus == 0x0002)
                            {
                                TALBEZOFileSysAlert(FS_EVENTID_FREEBLK_WARNING, setData);
                            }
                        }
                    }
                }

                // The merged list replaces the old one, so entries whose DeviceID vanished are
                // gone from then on.
                fileSysInstance.fileSystemInstanceList = changeDataList;

                foreach (TALBEZO_FileSystem eachInfo in fileSysInstance.fileSystemInstanceList)
                {                                        
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_changeData---");        
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  Index[" + eachInfo.Index.ToString() + "]");                     
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  DeviceID[" + eachInfo.DeviceID + "]");                          
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  MonitorThreshold[" + eachInfo.MonitorThreshold.ToString() + "]");   
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  WarningThreshold[" + eachInfo.WarningThreshold.ToString() + "]");    
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  WarningThresholdDefault[" + eachInfo.WarningThresholdDefault.ToString() + "]");  
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FatalThreshold[" + eachInfo.FatalThreshold.ToString() + "]");   
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FatalThresholdDefault[" + eachInfo.FatalThresholdDefault.ToString() + "]");      
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("  FreeSparceStatus[" + eachInfo.FreeSpaceStatus.ToString() + "]");
                }

                //Configが変わった場合
                if (configChgFlg == true)
                {
                    // rawBItems and rawAItems are set only when the counts differed. A change
                    // caused by a new DeviceID at the same count logs 0->0.
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("[FileSystemTotalNumber_Change] Value:" + rawBItems.ToString() + "->" + rawAItems.ToString());
                    // The recount must come before the re-init, because the drive section is sized
                    // as fsStructSize × count.
                    TALBEZOFileSysSetTotalNumber();
                    // CurrentInfoが変化している場合、共有メモリを再度確保する必要がある
                    TALBEZOFileSysSharedMemoryInit();
                }

                // All three sections are rewritten on every pass, so readers in service mode see
                // the new statuses and free-space values.
                TALBEZOFileSysSharedMemorySet(0x0007);

                //configが変更したら
                if (serviceMode == true && configChgFlg == true)
                {
                    // setData here is the last entry processed; for this event it only feeds the
                    // debug log line in TALBEZOFileSysAlert.
                    TALBEZOFileSysAlert(FS_EVENTID_CONFIGURATION_CHANGE, setData);
                }

                return;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysInfoJudge()]");
            }
        }

        /// <summary>
        /// Maps a drive's numbers, all in MiB, to a status: -1 for zero capacity or a monitor value
        /// other than 0 or 1, 0 when unmonitored, 3 at or below fatal, 2 at or below warning,
        /// otherwise 1. Example with warning 51,200 and fatal 5,120: free 4,000 gives 3, free
        /// 51,200 gives 2, free 51,201 gives 1.
        /// </summary>
        private static short TALBEZOFileSysGetFreeSpaceStatus(ushort monitor, uint warningThr, uint fatalThr, ulong capacity, ulong freeSpace)
        {
            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<--- Monitor[" + monitor.ToString() + "] Warning[" + warningThr.ToString() + "] Fatal[" + fatalThr.ToString() + "] Capacity[" + capacity.ToString() + "] FreeSpace[" + freeSpace.ToString() + "]");
                
            short status = 0x0001;
                
            try
            {
                // The capacity check comes first, so even an unmonitored drive with zero capacity
                // reports -1 rather than 0.
                if (((capacity == 0) || (monitor != 0x0001 && monitor != 0x0000)))
                {
                    status = -1;
                }
                else if (monitor == 0x0000)
                {
                    status = 0x0000;
                }
                else if (freeSpace <= fatalThr)
                {
                    // Fatal is tested before warning. If fatal were set above warning, every value
                    // up to fatal would report 3.
                    status = 0x0003;
                }
                else if (freeSpace <= warningThr)
                {
                    status = 0x0002;
                }
                    
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->> ret[" + status.ToString() + "]");
                    
                return status;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysGetFreeSpaceStatus()]");
            }
        }

        /// <summary>
        /// Reports one event through TALBEZOStrgFsReporting. The event ID chooses the resource keys
        /// and the insert values. The free-space events pass the device ID, index, free space,
        /// capacity and, for warning or fatal, the threshold that was crossed. An event ID not
        /// listed here reports nothing.
        /// </summary>
        private static void TALBEZOFileSysAlert(uint eventId, TALBEZO_FileSystem data)
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<--- eventId[" + eventId.ToString("X") + "] Index[" + data.Index.ToString() + "] Warning[" + data.WarningThreshold.ToString() + "] Fatal[" + data.FatalThreshold.ToString() + "] Capacity[" + data.Capacity.ToString() + "] FreeSpace[" + data.FreeSparce.ToString() + "]");
                
                if (eventId == FS_EVENTID_FREEBLK_FATAL)
                {
                    // The insert order is device ID, index, free MiB, capacity MiB, fatal
                    // threshold; the message resource is expected to use the same positions.
                    object[] objval = { data.DeviceID, data.Index, data.FreeSparce, data.Capacity, data.FatalThreshold };
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsReporting(rm.GetString("FS_TRAPNAME_FREEBLK_FATAL"), FS_EVENTID_FREEBLK_FATAL, "ESMFSService", "File System", rm.GetString("FS_EVENTMESS_FREEBLK_FATAL"), rm.GetString("FS_DEALMETHOD_FREEBLK_FATAL"), objval, true);
                }
                else if (eventId == FS_EVENTID_FREEBLK_WARNING)
                {
                    object[] objval = { data.DeviceID, data.Index, data.FreeSparce, data.Capacity, data.WarningThreshold };
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsReporting(rm.GetString("FS_TRAPNAME_FREEBLK_WARNING"), FS_EVENTID_FREEBLK_WARNING, "ESMFSService", "File System", rm.GetString("FS_EVENTMESS_FREEBLK_WARNING"), rm.GetString("FS_DEALMETHOD_FREEBLK_WARNING"), objval, true);
                }
                else if (eventId == FS_EVENTID_FREEBLK_NORMAL)
                {
                    object[] objval = { data.DeviceID, data.Index, data.FreeSparce, data.Capacity };
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsReporting(rm.GetString("FS_TRAPNAME_FREEBLK_NORMAL"), FS_EVENTID_FREEBLK_NORMAL, "ESMFSService", "File System", rm.GetString("FS_EVENTMESS_FREEBLK_NORMAL"), rm.GetString("FS_DEALMETHOD_FREEBLK_NORMAL"), objval, true);
                }
                else if (eventId == FS_EVENTID_CONFIGURATION_CHANGE)
                {
                    // The configuration-change event carries no insert values.
                    object[] objval = { };
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsReporting(rm.GetString("FS_TRAPNAME_CONFIGURATION_CHANGE"), FS_EVENTID_CONFIGURATION_CHANGE, "ESMFSService", "File System", rm.GetString("FS_EVENTMESS_CONFIGURATION_CHANGE"), rm.GetString("FS_DEALMETHOD_CONFIGURATION_CHANGE"), objval, true);
                }

                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysAlert()]");
            }
        }

        /// <summary>
        /// Saves config, count and drive list to the data file with BinaryFormatter. When
        /// setActionFlg is true it first copies the instance into all shared-memory sections. With
        /// no instance it only logs a warning. FileMode.Create overwrites an existing file. If
        /// serialization fails partway, the file is left incomplete, and the next
        /// TALBEZOFileSysCreateInstance rebuilds from WMI.
        /// </summary>
        public static void TALBEZOFileSysDatFileCreate(bool setActionFlg)
        {
            fsDatfile               byteFileData    = null;
            FileStream              datfileFStream  = null;
            BinaryFormatter         binaryFormatter = null;

            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                // Shared memory is written before the null check; TALBEZOFileSysSharedMemorySet
                // performs its own null check.
                if (setActionFlg == true)
                {
                    TALBEZOFileSysSharedMemorySet(0x0007);
                }

                if (fileSysInstance == null)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("<<---out--->> fileSysInstance is null");
                    return;
                }

                // create instance
                try
                {
                    // The constructor argument order (config, count, list) differs from the order
                    // in which TALBEZOFileSysCreateInstance reads the fields back.
                    byteFileData = new fsDatfile(fileSysInstance.fileSystemConfig, fileSysInstance.fileSystemTotalNumber, fileSysInstance.fileSystemInstanceList);
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new fsDatfile()]");
                    throw ex.GetBaseException();
                }

                // create instance
                try
                {
                    datfileFStream = new FileStream(TALBEZOStrgFsCommon.StrgFsConstant.TALBEZO_FS_DATFILENAME, FileMode.Create, FileAccess.Write);
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new FileStream()]");
                    throw ex.GetBaseException();
                }

                // create instance
                try
                {
                    binaryFormatter = new BinaryFormatter();
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new BinaryFormatter()]");
                    throw ex.GetBaseException();
                }

                // binaryFormatter.Serialize
                try
                {
                    // The fsDatfile written here is the same type TALBEZOFileSysCreateInstance
                    // casts to on load.
                    binaryFormatter.Serialize(datfileFStream, byteFileData);
                }
                catch (Exception ex)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [binaryFormatter.Serialize()]");
                    throw ex.GetBaseException();
                }

                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");

                return;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysDatFileCreate()]");
            }
            finally
            {
                if (datfileFStream != null)
                {
                    datfileFStream.Close();
                }
            }
        }

        /// <summary>
        /// Creates and maps whichever of the three named sections are not mapped yet, holding
        /// shmLockObj with a 3-second timeout. The drive section holds one fsStructSize slot per
        /// counted drive, so the count must already match the list. Example: a count of 3 maps 3 ×
        /// fsStructSize bytes.
        /// </summary>
        private static void TALBEZOFileSysSharedMemoryInit()
        {
            bool isLocked = false;

            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                try
                {
                    Monitor.TryEnter(shmLockObj, 3000, ref isLocked);
                    if (!isLocked)
                    {
                        throw new SynchronizationLockException("TALBEZOFileSysSharedMemoryInit_Lock");
                    }

                    // A zero count would produce a zero-size drive section, so it is rejected. The
                    // bare exception is wrapped by the outer catch after the finally block has
                    // released the lock.
                    if (fileSysInstance.fileSystemTotalNumber.FileSystemTotalNumber == 0)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("FileSystemTotalNumber = 0");
                        throw new Exception();
                    }

                    // An existing mapping is kept as it is. Resizing requires
                    // TALBEZOFileSysSharedMemoryDestroy first, which is the order
                    // TALBEZOFileSysInfoJudge follows.
                    if (shmMapFsConfig == IntPtr.Zero)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" shmMapFsConfig");

                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsCFMAP(out shmMapFsConfig, fsConfStructSize, "TALBEZOFileSystemConfig");
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsMAPFOBJ(out shmPtrFsConfig, shmMapFsConfig, fsConfStructSize);
                    }

                    if (shmMapFsTotalNumber == IntPtr.Zero)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" shmMapFsTotalNumber");

                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsCFMAP(out shmMapFsTotalNumber, fsTotNumStructSize, "TALBEZOFileSystemTotalNumber");
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsMAPFOBJ(out shmPtrFsTotalNumber, shmMapFsTotalNumber, fsTotNumStructSize);
                    }

                    if (shmMapFs == IntPtr.Zero)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" shmMap-FS[" + fileSysInstance.fileSystemTotalNumber.FileSystemTotalNumber.ToString() + "]");

                        // The size is computed in int from the ushort count.
                        int fsShmSize = fsStructSize * fileSysInstance.fileSystemTotalNumber.FileSystemTotalNumber;

                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsCFMAP(out shmMapFs, fsShmSize, "TALBEZOFileSystem");
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsMAPFOBJ(out shmPtrFs, shmMapFs, fsShmSize);
                    }
                }
                finally
                {
                    if (isLocked)
                    {
                        Monitor.Exit(shmLockObj);
                    }

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
                }
            }
            catch (SynchronizationLockException e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                // Lock timeouts keep their exception type, so they can be told apart from other
                // failures.
                throw new SynchronizationLockException("Failure[TALBEZOFileSysSharedMemoryInit()]");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure[TALBEZOFileSysSharedMemoryInit()]");
            }
        }

        /// <summary>
        /// Copies the instance into shared memory. The invoker bitmask chooses the sections: 0x0001
        /// configuration, 0x0002 total number, 0x0004 drive list. Sections that are not mapped are
        /// skipped. The drive list must not be longer than the count the section was sized with,
        /// because entries are written back to back without a bounds check against the mapping.
        /// </summary>
        private static void TALBEZOFileSysSharedMemorySet(ushort invoker)
        {
            bool isLocked = false;

            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<--- invoker[" + invoker.ToString("X") + "]");

                try
                {
                    // A missing instance returns before taking the lock, so nothing is written and
                    // nothing needs releasing.
                    if (fileSysInstance == null)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("<<---out--->> fileSysInstance is null");
                        return;
                    }

                    Monitor.TryEnter(shmLockObj, 3000, ref isLocked);
                    if (!isLocked)
                    {
                        throw new SynchronizationLockException("TALBEZOFileSysSharedMemorySet_Call_[" + invoker.ToString("X") + "]_Lock_[" + shmLockInvoker.ToString("X") + "]");
                    }
                    // Records the caller for the timeout messages of later waiters.
                    shmLockInvoker = invoker;
                    

                    // Set FileSystemConfig
                    if (((invoker & 0x0001) == 0x0001) && shmPtrFsConfig != IntPtr.Zero)
                    {
                        // Each value is wrapped in a marshalable struct before being copied to
                        // unmanaged memory.
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" shmPtrFsConfig");
                        FileSysConfigStruct fsConfStr;


                        // create instance
                        try
                        {
                            fsConfStr = new FileSysConfigStruct();
                        }
                        catch (Exception ex)
                        {
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new FileSysConfigStruct()]");
                            throw ex.GetBaseException();
                        }

                        fsConfStr.fsConf = fileSysInstance.fileSystemConfig;

                        // With fDeleteOld true, Marshal.StructureToPtr first frees what the
                        // previous struct at that address referenced, such as marshaled strings.
                        Marshal.StructureToPtr(fsConfStr, shmPtrFsConfig, true);
                    }

                    // Set FileSystemTotalNumber
                    if (((invoker & 0x0002) == 0x0002) && shmPtrFsTotalNumber != IntPtr.Zero)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" shmPtrFsTotalNumber");
                        FileSysTotalNumberStruct fsTotNumStr;

                        // create instance
                        try
                        {
                            fsTotNumStr = new FileSysTotalNumberStruct();
                        }
                        catch (Exception ex)
                        {
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new FileSysTotalNumberStruct()]");
                            throw ex.GetBaseException();
                        }

                        fsTotNumStr.fsTotNum = fileSysInstance.fileSystemTotalNumber;

                        Marshal.StructureToPtr(fsTotNumStr, shmPtrFsTotalNumber, true);
                    }


                    // Set FileSystem
                    if (((invoker & 0x0004) == 0x0004) && shmPtrFs != IntPtr.Zero)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" shmPtrFs");

                        // Walks the section in list order: entry k goes to shmPtrFs + k ×
                        // fsStructSize, the same layout TALBEZOFileSysSharedMemoryGet reads.
                        IntPtr tempPtrFs = shmPtrFs;
                        
                        foreach (TALBEZO_FileSystem eachInfo in fileSysInstance.fileSystemInstanceList)
                        {
                            FileSysStruct setData;

                            // create instance
                            try
                            {
                                setData = new FileSysStruct();
                            }
                            catch (Exception ex)
                            {
                                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new FileSysStruct()]");
                                throw ex.GetBaseException();
                            }

                            setData.fileSystem = eachInfo;

                            Marshal.StructureToPtr(setData, tempPtrFs, true);

                            // create instance
                            try
                            {
                                // The address is moved through Int64 arithmetic so the stride also
                                // works on 64-bit pointers.
                                tempPtrFs = new IntPtr(tempPtrFs.ToInt64() + fsStructSize);
                            }
                            catch (Exception ex)
                            {
                                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new IntPtr()]");
                                throw ex.GetBaseException();
                            }
                        }
                    }
                }
                finally
                {
                    if (isLocked)
                    {
                        Monitor.Exit(shmLockObj);
                    }

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
                }
            }
            catch (SynchronizationLockException e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new SynchronizationLockException("Failure[TALBEZOFileSysSharedMemorySet()]");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure[TALBEZOFileSysSharedMemorySet()]");
            }
        }

        /// <summary>
        /// Copies the selected sections from shared memory into the instance, using the same
        /// bitmask and lock as TALBEZOFileSysSharedMemorySet. When both 0x0002 and 0x0004 are set,
        /// the count is read first, and that fresh count decides how many drive slots are read.
        /// With 0x0004 alone the in-process count is used.
        /// </summary>
        private static void TALBEZOFileSysSharedMemoryGet(ushort invoker)
        {
            bool isLocked = false;

            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<--- invoker[" + invoker.ToString("X") + "]");

                try
                {
                    if (fileSysInstance == null)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("<<---out--->> fileSysInstance is null");
                        return;
                    }

                    Monitor.TryEnter(shmLockObj, 3000, ref isLocked);
                    if (!isLocked)
                    {
                        throw new SynchronizationLockException("TALBEZOFileSysSharedMemoryGet_Call_[" + invoker.ToString("X") + "]_Lock_[" + shmLockInvoker.ToString("X") + "]");
                    }
                    // Records the caller for the timeout messages of later waiters.
                    shmLockInvoker = invoker;


                    List<TALBEZO_FileSystem>     retList = null;

                    // Get FileSystemConfig
                    if (((invoker & 0x0001) == 0x0001) && shmPtrFsConfig != IntPtr.Zero)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog(" shmPtrFsConfig");
                        // Replaces the configuration object with the copy read from shared memory.
                        FileSysConfigStruct fsConfStr = (FileSysConfigStruct)Marshal.PtrToStructure(shmPtrFsConfig, typeof(FileSysConfigStruct));
                        fileSysInstance.fileSystemConfig = fsConfStr.fsConf;
                    }

                    // Get FileSysTotalNumber
                    if (((invoker & 0x0002) == 0x0002) && shmPtrFsTotalNumber != IntPtr.Zero)
                    {
                        FileSysTotalNumberStruct fsTotNumStr = (FileSysTotalNumberStruct)Marshal.PtrToStructure(shmPtrFsTotalNumber, typeof(FileSysTotalNumberStruct));
                        fileSysInstance.fileSystemTotalNumber = fsTotNumStr.fsTotNum;
                    }

                    // Get FileSystem
                    if (((invoker & 0x0004) == 0x0004) && shmPtrFs != IntPtr.Zero)
                    {
                        IntPtr tempPtrFs = shmPtrFs;

                        // create instance
                        try
                        {
                            retList = new List<TALBEZO_FileSystem>();
                        }
                        catch (Exception ex)
                        {
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new List<TALBEZOFileSystem>()]");
                            throw ex.GetBaseException();
                        }

                        // Reads exactly FileSystemTotalNumber slots. A count of 0 yields an empty
                        // list.
                        for (ushort number = 0x0000; number < fileSysInstance.fileSystemTotalNumber.FileSystemTotalNumber; number++)
                        {
                            FileSysStruct       setData;

                            // create instance
                            try
                            {
                                setData = new FileSysStruct();
                            }
                            catch (Exception ex)
                            {
                                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new FileSysStruct()]");
                                throw ex.GetBaseException();
                            }

                            // Each slot is decoded into a new entry object, and the loop advances
                            // one fsStructSize per slot.
                            setData = (FileSysStruct)Marshal.PtrToStructure(tempPtrFs, typeof(FileSysStruct));
                            retList.Add(setData.fileSystem);

                            // create instance
                            try
                            {
                                tempPtrFs = new IntPtr(tempPtrFs.ToInt64() + fsStructSize);
                            }
                            catch (Exception ex)
                            {
                                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [new IntPtr()]");
                                throw ex.GetBaseException();
                            }
                        }

                        // The list is replaced only after every slot has been read, so a failure
                        // partway keeps the old list.
                        fileSysInstance.fileSystemInstanceList = retList;
                    }
                }
                finally
                {
                    if (isLocked)
                    {
                        Monitor.Exit(shmLockObj);
                    }

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
                }
            }
            catch (SynchronizationLockException e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new SynchronizationLockException("Failure[TALBEZOFileSysSharedMemoryGet()]");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure[TALBEZOFileSysSharedMemoryGet()]");
            }
        }

        /// <summary>
        /// Unmaps the view and then closes the mapping handle of each allocated section, and zeroes
        /// both values so Init can map the section again. This also runs when the lock could not be
        /// taken within 3 seconds, in which case nothing is released in finally.
        /// </summary>
        private static void TALBEZOFileSysSharedMemoryDestroy()
        {
            bool isLocked = false;

            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                try
                {
                    Monitor.TryEnter(shmLockObj, 3000, ref isLocked);
                    // A timeout is only a warning here; the release proceeds without the lock.
                    if (!isLocked)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("TALBEZOStorageSharedMemoryDestroy_Lock");
                    }

                    // Destroy FileSystemConfig
                    if (shmMapFsConfig != IntPtr.Zero)
                    {
                        // The view is unmapped before its mapping handle is closed.
                        TALBEZOStrgFsCommon.StrgFsWin32.UnmapViewOfFile(shmPtrFsConfig);
                        shmPtrFsConfig = IntPtr.Zero;

                        TALBEZOStrgFsCommon.StrgFsWin32.CloseHandle(shmMapFsConfig);
                        shmMapFsConfig = IntPtr.Zero;
                    }

                    // Destroy FileSysTotalNumber
                    if (shmMapFsTotalNumber != IntPtr.Zero)
                    {
                        TALBEZOStrgFsCommon.StrgFsWin32.UnmapViewOfFile(shmPtrFsTotalNumber);
                        shmPtrFsTotalNumber = IntPtr.Zero;

                        TALBEZOStrgFsCommon.StrgFsWin32.CloseHandle(shmMapFsTotalNumber);
                        shmMapFsTotalNumber = IntPtr.Zero;
                    }

                    // Destroy FileSystem
                    if (shmMapFs != IntPtr.Zero)
                    {
                        TALBEZOStrgFsCommon.StrgFsWin32.UnmapViewOfFile(shmPtrFs);
                        shmPtrFs = IntPtr.Zero;

                        TALBEZOStrgFsCommon.StrgFsWin32.CloseHandle(shmMapFs);
                        shmMapFs = IntPtr.Zero;
                    }
                }
                finally
                {
                    if (isLocked)
                    {
                        Monitor.Exit(shmLockObj);
                    }

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
                }
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure[TALBEZOFileSysSharedMemoryDestroy()]");
            }
        }

        /// <summary>
        /// Starts service-mode monitoring once: it enables trace logging, requires service mode,
        /// builds the instance, and starts TALBEZOFileSysWatch on a new thread. Creation failure
        /// clears the instance and returns without a thread. A second call while a thread exists
        /// only logs an error.
        /// </summary>
        public static void TALBEZOFileSysCreateThread()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                // fileSysThread is the guard against starting a second monitor.
                if (fileSysThread == null)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsTraceLog(1);

                    serviceMode = TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsGetServiceMode();

                    // Outside service mode, no thread and no instance are created here.
                    if (serviceMode == false)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure CreateThread Not Service");
                        return;
                    }

                    try
                    {
                        // Does nothing if an instance already exists, so an instance made earlier
                        // is reused.
                        TALBEZOFileSysCreateInstance();
                    }
                    catch (Exception e)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure TALBEZOFileSysCreateInstance");
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                        // Without an instance the thread is not started, and fileSysThread stays
                        // null.
                        fileSysInstance = null;
                        return;
                    }

                    // Thread construction failure is logged and returns with the instance built
                    // but no monitor thread.
                    try
                    {
                        // open thread 
                        fileSysThread = new Thread(TALBEZOFileSysWatch);
                    }
                    catch (Exception e)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure CreateThread");
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                        return;
                    }

                    // running must be true before Start, or the loop would exit immediately.
                    running = true;
                    fileSysThread.Start();
                }
                else
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [Thread Created]");
                    return;
                }

                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysCreateThread()]");
            }
        }
        
        /// <summary>
        /// Stops monitoring. It saves the data file first, then polls the thread state up to 50
        /// times, 100 ms apart. When the thread is in WaitSleepJoin it clears running, aborts it
        /// and joins. If that state never appears, only running is cleared and the loop ends after
        /// its current cycle. fileSysThread is always nulled in finally.
        /// </summary>
        public static void TALBEZOFileSysThreadExit()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");

                // The save happens before the thread is stopped, so the file holds the last
                // completed cycle's data.
                TALBEZOFileSysDatFileCreate(false);

                if (fileSysThread != null)
                {
                    // The 50th check happens before its sleep, so the total wait is at most 49 ×
                    // 100 ms, about 4.9 seconds.
                    for (ushort tryCnt = 1; tryCnt <= 50; tryCnt++)
                    {
                        // Aborts only while the thread is blocked, which is normally during its
                        // sleep between cycles rather than in the middle of the judge routine.
                        if (fileSysThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                        {
                            running = false;
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("fileSysThread.Abort");
                            fileSysThread.Abort();
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("fileSysThread.Join");
                            fileSysThread.Join();
                            break;
                        }
                        // After the timeout the thread is not aborted; clearing running lets it
                        // finish its current iteration and leave.
                        if (tryCnt == 50)
                        {
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure fileSysThread Forcing End");
                            running = false;
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                }

                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->>");

                return;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysThreadExit()]");
            }
            finally
            {
                // Nulling the reference allows TALBEZOFileSysCreateThread to start a new monitor
                // later.
                fileSysThread = null;
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("FSThread End");
            }
        }

        /// <summary>
        /// Returns 1 when monitoring is active and 0 otherwise. Service mode is re-read on every
        /// call. 0 is returned when not in service mode, when there is no thread, or when the
        /// thread state equals Aborted or Stopped.
        /// </summary>
        public static uint TALBEZOFileSysGetThreadSts()
        {
            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("--->>in <<---");
                
                serviceMode = TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsGetServiceMode();

                if (serviceMode == false)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->> return [0:not servicemode] ");
                    return 0x00000000;
                }

                if (fileSysThread == null)
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->> return [0:Thread is Null] ");
                    return 0x00000000;
                }

                // These are exact equality tests on ThreadState, so combined state flags fall
                // through to 1.
                if ((fileSysThread.ThreadState == System.Threading.ThreadState.Aborted) || (fileSysThread.ThreadState == System.Threading.ThreadState.Stopped))
                {
                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->> return [0:Thread Stopped] ");
                    return 0x00000000;
                }
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("<<---out--->> return [1]");
                return 0x00000001;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                // An exception while checking still reports the thread as running.
                return 0x00000001;
            }
        }

        /// <summary>
        /// Body of the monitor thread. Each cycle runs the judge, saves the data file only if the
        /// judge succeeded, then sleeps MonitorCycle × 1000 ms. Failures inside a cycle are logged
        /// and the loop continues. The abort from TALBEZOFileSysThreadExit ends it through the
        /// ThreadAbortException handler.
        /// </summary>
        private static void TALBEZOFileSysWatch()
        {
            bool dataSetFlg = false;
            // Keeps its last value when the instance is missing. On the first pass that value is
            // 0, so the loop would retry without waiting.
            int sleepTime = 0;

            try
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("FSThread Start");

                while (running)
                {
                    try
                    {
                        TALBEZOFileSysWatchProc();
                        // Only a successful judge marks the data as fresh enough to save.
                        dataSetFlg = true;
                    }
                    catch (Exception e)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("Failure Get Data");
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog(e.GetType().FullName + ":" + e.Message);
                        dataSetFlg = false;
                    }

                    if (dataSetFlg == true)
                    {
                        try
                        {
                            // A write failure is logged but does not stop monitoring.
                            TALBEZOFileSysDatFileCreate(false);
                        }
                        catch (Exception e)
                        {
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog("Failure Write DatFile");
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputWarningLog(e.GetType().FullName + ":" + e.Message);
                        }
                    }

                    // Copied to a local so the null check and the read refer to the same object,
                    // even if another thread clears fileSysInstance between them.
                    TALBEZO_FileSystemCommon currentInstance = fileSysInstance;
                    if (currentInstance != null)
                    {
                        sleepTime = currentInstance.fileSystemConfig.MonitorCycle * 1000;
                    }

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("Thread.Sleep...start[" + sleepTime.ToString() + "]");

                    // Example: MonitorCycle 60 gives a sleep of 60,000 ms; a new value set through
                    // TALBEZOFileSysCommonSetting takes effect after the current sleep ends.
                    Thread.Sleep(sleepTime);

                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("Thread.Sleep...end");
                }
                return;
            }
            catch (ThreadAbortException e)
            {
                // Logs the abort raised by TALBEZOFileSysThreadExit and leaves the loop.
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                return;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysWatch()]");
            }
            finally
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputDebugLog("FSThread Stop");
            }
        }

        /// <summary>
        /// Wraps one monitoring cycle so that its failure reaches the watch loop as a single
        /// exception type.
        /// </summary>
        private static void TALBEZOFileSysWatchProc()
        {
            try
            {
                TALBEZOFileSysInfoJudge();
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                throw new Exception("Failure [TALBEZOFileSysWatchProc()]");
            }
        }

        /// <summary>
        /// Applies one setting under instLockObj with a 3-second timeout. Type 0x11 sets
        /// MonitorCycle, 0x12 MonitorThreshold, 0x13 WarningThreshold and 0x14 FatalThreshold; the
        /// last three apply to the entry whose Index equals index. On success all sections are
        /// written to shared memory and the data file is saved before the lock is released. Every
        /// failure returns false instead of throwing.
        /// </summary>
        public static bool TALBEZOFileSysCommonSetting(ushort type, ushort index, uint value)
        {
            bool updFlg = false;

            try
            {
                // Creates the instance on demand, so settings can be applied before any getter
                // call.
                if (fileSysInstance == null)
                {
                    TALBEZOFileSysInitProvider();
                }

                bool isLocked = false;
                try
                {
                    // A lock timeout returns false without changing anything.
                    Monitor.TryEnter(instLockObj, 3000, ref isLocked);
                    if (!isLocked)
                    {
                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("TALBEZOStorageCommonSetting_An instance couldn't be locked.");
                        return false;
                    }

                    switch (type)
                    {
                        case 0x11:
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("[MonitorCycle_Change] value:[" + fileSysInstance.fileSystemConfig.MonitorCycle.ToString() + "->" + value.ToString() + "]");
                            // Narrowed to ushort, so 70,000 is stored as 4,464 (70,000 − 65,536).
                            fileSysInstance.fileSystemConfig.MonitorCycle = (ushort)value;
                            break;
                        case 0x12:
                            updFlg = false;
                            foreach (TALBEZO_FileSystem eachInfo in fileSysInstance.fileSystemInstanceList)
                            {
                                if (eachInfo.Index == index)
                                {
                                    DriveInfo driveInfo = new DriveInfo(eachInfo.DeviceID);

                                    // Drives under 100 MiB or not fixed are refused. Leaving the
                                    // loop with updFlg still false produces the false return
                                    // below.
                                    if (eachInfo.Capacity < 100 || driveInfo.DriveType != DriveType.Fixed)
                                    {
                                        break;
                                    }

                                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("[MonitorThreshold_Change] Index:[" + index.ToString() + "] value:[" + eachInfo.MonitorThreshold.ToString() + "->" + value.ToString() + "]");
                                    // Narrowed to ushort. The judge evaluates a drive only when
                                    // this is exactly 1, and any other value gives status 0.
                                    eachInfo.MonitorThreshold = (ushort)value;

                                    updFlg = true;
                                    break;
                                }
                            }

                            if (updFlg == false)
                            {
                                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Setting Failed MonitorThreshold[index:" + index.ToString() + " MonitorThreshold:" + value.ToString() + "]");
                                return false;
                            }


                            break;
                        case 0x13:
                        case 0x14:
                            updFlg = false;
                            foreach (TALBEZO_FileSystem eachInfo in fileSysInstance.fileSystemInstanceList)
                            {
                                if (eachInfo.Index == index)
                                {
                                    DriveInfo driveInfo = new DriveInfo(eachInfo.DeviceID);

                                    // A threshold larger than the drive's capacity is refused.
                                    // Example: value 600,000 on a 512,000 MiB drive returns false.
                                    // The order of warning and fatal relative to each other is not
                                    // checked.
                                    if (eachInfo.Capacity < 100 || eachInfo.Capacity < value || driveInfo.DriveType != DriveType.Fixed)
                                    {
                                        break;
                                    }

                                    if (type == 0x13)
                                    {
                                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("[WarningThreshold_Change] Index:[" + index.ToString() + "] value:[" + eachInfo.WarningThreshold.ToString() + "->" + value.ToString() + "]");
                                        eachInfo.WarningThreshold = value;
                                    }
                                    else
                                    {
                                        TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("[FatalThreshold_Change] Index:[" + index.ToString() + "] value:[" + eachInfo.FatalThreshold.ToString() + "->" + value.ToString() + "]");
                                        eachInfo.FatalThreshold = value;
                                    }

                                    updFlg = true;
                                    break;
                                }
                            }

                            if (updFlg == false)
                            {
                                if (type == 0x13)
                                {
                                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Setting Failed WarningThreshold[index:" + index.ToString() + " WarningThreshold:" + value.ToString() + "]");
                                }
                                else
                                {
                                    TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Setting Failed FatalThreshold[index:" + index.ToString() + " FatalThreshold:" + value.ToString() + "]");
                                }

                                return false;
                            }

                            break;
                        default:
                            TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Setting Failed");
                            return false;
                    }


                    // Writes all three sections, then the file, still under the instance lock, so
                    // readers in service mode and the next restart both see the change.
                    TALBEZOFileSysSharedMemorySet(0x0007);
                    TALBEZOFileSysDatFileCreate(false);
                }
                finally
                {
                    if (isLocked)
                    {
                        Monitor.Exit(instLockObj);
                    }
                }
                
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputInfoLog("Set of values was successful");
                
                return true;
            }
            catch (Exception e)
            {
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog(e.GetType().FullName + ":" + e.Message);
                TALBEZOStrgFsCommon.StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Failure [TALBEZOFileSysCommonSetting()]");
                // Any exception, including a failed initialisation or a failed save, is reported
                // as false.
                return false;
            }
        }
    }
}
