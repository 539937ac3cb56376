/*
 * Keeps a terminal's identity and version strings, plus its numeric type, as plain auto-properties
 * with no checks, so any value, null included, is stored exactly as given. A value written through
 * a set method and one assigned to the property are read back the same way.
 */
namespace bravaZo.bean
{
    /// <summary>
    /// The terminal's identity and versions. The fixed reply layout sets the properties and the
    /// TLV layout calls the set methods; both land in the same values.
    /// </summary>
    public class TerminalInfo
    {
        /// <summary>
        /// TerminalType, MerchaantNo, ProtocolType, CpuSn and CSN have no set method, so only
        /// direct property assignment fills them; if never set, they stay 0 or null.
        /// </summary>
        public int TerminalType { get; set; }
        public string TerminalNo { get; set; }
        public string SoftVersion { get; set; }
        public string SoftVersionDate { get; set; }
        public string BluetoothName { get; set; }
        public string BluetoothVersion { get; set; }
        public string BluetoothMAC { get; set; }
        public string MerchaantNo { get; set; }
        public string ProtocolType { get; set; }
        public string Tsn { get; set; }
        public string KernelVer { get; set; }
        public string KernelDate { get; set; }
        public string HardwareVer { get; set; }
        public string FirmwareVer { get; set; }
        public string CpuSn { get; set; }
        public string CSN { get; set; }

        /// <summary>
        /// Each set method only assigns its property, with no conversion, so the property and the
        /// method can never disagree.
        /// </summary>
        public void setTerminalNo(string terminalNo)
        {
            TerminalNo = terminalNo;
        }

        public void setSoftVersion(string softVersion)
        {
            SoftVersion = softVersion;
        }

        public void setSoftVersionDate(string softVersionDate)
        {
            SoftVersionDate = softVersionDate;
        }

        public void setBluetoothName(string bluetoothName)
        {
            BluetoothName = bluetoothName;
        }

        public void setBluetoothVersion(string bluetoothVersion)
        {
            BluetoothVersion = bluetoothVersion;
        }

        public void setBluetoothMAC(string bluetoothMAC)
        {
            BluetoothMAC = bluetoothMAC;
        }

        public void setTsn(string tsn)
        {
            Tsn = tsn;
        }

        /// <summary>
        /// Writes KernelVer; the method name and the property name differ, so a search for either
        /// name alone misses the other.
        /// </summary>
        public void setKernelVersion(string kernelVersion)
        {
            KernelVer = kernelVersion;
        }

        public void setKernelDate(string kernelDate)
        {
            KernelDate = kernelDate;
        }

        public void setHardwareVer(string hardwareVer)
        {
            HardwareVer = hardwareVer;
        }

        public void setFirmwareVer(string firmwareVer)
        {
            FirmwareVer = firmwareVer;
        }
    }
}
