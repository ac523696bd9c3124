/*
 * Gathers two identifiers of the machine: a CPU description and the address of the first usable
 * network card. Instance builds a new object on each call and reads both values again. On Linux
 * the CPU string joins the vendor_id, cpu family, model and stepping values of the first processor
 * in /proc/cpuinfo with hyphens. Elsewhere it is the PROCESSOR_IDENTIFIER environment variable,
 * which may be null.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace Selnevio.Common.Basics.Compute
{
    /// <summary>
    /// 本机硬件信息
    /// </summary>
    public class ComputerInfo
    {
        public string CpuID { get; private set; }
        public string MacAddress { get; private set; }

        public static ComputerInfo Instance()
        {
            return new ComputerInfo() { CpuID = readCpuId(), MacAddress = readMacAddress() };
        }

        /// <summary>
        /// Linux 下取 /proc/cpuinfo 中第一颗处理器的厂商、家族、型号与步进
        /// </summary>
        private static string readCpuId()
        {
            if (!File.Exists("/proc/cpuinfo")) return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            var fields = new[] { "vendor_id", "cpu family", "model", "stepping" };
            // TakeWhile stops at the first blank line, which ends the first processor's block.
            // Only exact field names match, so "model name" is skipped. Values keep file order,
            // giving for example GenuineIntel-6-158-10.
            var values = File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim().Length > 0)
                .Select(l => l.Split(new[] { ':' }, 2))
                .Where(p => p.Length == 2 && fields.Contains(p[0].Trim()))
                .Select(p => p[1].Trim());
            return string.Join("-", values);
        }

        private static string readMacAddress()
        {
            // Loopback cards and empty or all-zero addresses are skipped. The result is uppercase
            // hex with no separators, or null when no card qualifies.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(a => a.Length > 0 && a.Any(c => c != '0'));
        }
    }
}
