/*
 * Reads the Windows machine GUID from the 64-bit registry view and returns it as the hardware id.
 * An empty value is logged and replaced by a fixed fallback code. A missing key or value instead
 * raises an exception from the private reader, and that exception passes out of GetMachineGuid.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Microsoft.Win32;
using Serilog.Context;

namespace Caltavio.VidSeg.Client.Native.Service
{
    public class HardwareService : IHardwareService
    {
        private const string SpecialCodeWhenFailedToGetHardwareId = "special";

        private readonly ILogger logger;

        public HardwareService(ILogger logger) => this.logger = logger;

        /// <summary>
        /// Returns the registry value, or the fallback code when the value is an empty string.
        /// </summary>
        public string GetMachineGuid()
        {
            var machineId = GetMachineGuidInternal();
            if (string.IsNullOrEmpty(machineId))
            {
                logger.Error("cannot get the hardware id");
                machineId = SpecialCodeWhenFailedToGetHardwareId;
            }
            return machineId;
        }

        private string GetMachineGuidInternal()
        {
            // Registry64 makes a 32-bit process read the same hive as a 64-bit one instead of the
            // redirected view.
            using (RegistryKey localMachine =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    if (key == null)
                    {
                        throw new KeyNotFoundException($"Key Not Found: {@"SOFTWARE\Microsoft\Cryptography"}");
                    }

                    var obj = key.GetValue("MachineGuid");
                    if (obj == null)
                    {
                        throw new IndexOutOfRangeException($"Index Not Found: MachineGuid");
                    }

                    // The value is returned as text whatever its registry type.
                    return obj.ToString();
                }
            }
        }
    }
}
