// Firmware downloads (issue 6): the real boot loader classes drive cProbitAPI in direct mode over the
// serial port to the bench's boot-loader devices, plugged in in a temporary directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Bootloader.CalviLor;
using Bootloader.QuavaRia;
using GalvoDex;
using ProbitBench;
using Xunit;

namespace ProbitCalibrator.Tests
{
    /// <summary>
    /// Every class in the "Bench" collection runs one at a time under xunit. The constructor
    /// changes the process-wide current directory and the devices plug in there, so two such
    /// classes running at once would see each other's ports.
    /// </summary>
    [Collection("Bench")]
    public class cBootloaderTests : IDisposable
    {
        /// <summary>
        /// AT91_FIRST is 64 × 256 = 16384. The assertions expect each AT91 image to start at that
        /// offset of its flash array.
        /// </summary>
        private const int PAGE = 256, AT91_FIRST = 64 * PAGE;
        private readonly string m_old_directory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new random temporary directory for each test, deleted in Dispose.
        /// </summary>
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<aSerialDevice> m_devices = new List<aSerialDevice>();

        public cBootloaderTests()
        {
            Directory.CreateDirectory(m_directory);
            Directory.SetCurrentDirectory(m_directory);
        }

        public void Dispose()
        {
            // Every device ever plugged is unplugged, including those the test already unplugged
            // itself before plugging the next kind.
            foreach (aSerialDevice device in m_devices)
                device.Unplug();
            Directory.SetCurrentDirectory(m_old_directory);
            Directory.Delete(m_directory, true);
        }

        private T Plug<T>(T device) where T : aSerialDevice
        {
            // The device is recorded only after PlugIn returns, so Dispose unplugs only devices
            // that were plugged in.
            device.PlugIn();
            m_devices.Add(device);
            return device;
        }

        // a random firmware file, read-only
        private static byte[] Firmware(string name, int length)
        {
            // The generator is seeded with the length, so a file is reproducible from its size,
            // and files of different sizes get different contents.
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            File.WriteAllBytes(name, data);
            // The read-only attribute makes any attempt by a loader to open the file for writing
            // fail.
            File.SetAttributes(name, FileAttributes.ReadOnly);
            return data;
        }

        // the one device listed (a listing that does not end fails the test instead of hanging the run)
        private static cProbitConnectionInfo List(Func<List<cProbitConnectionInfo>, bool> get_probit_list)
        {
            // The listing runs on a pool task so that a hang becomes an assertion failure after 30
            // s. Single then fails unless exactly one device was found.
            List<cProbitConnectionInfo> list = new List<cProbitConnectionInfo>();
            System.Threading.Tasks.Task<bool> listing = System.Threading.Tasks.Task.Run(() => get_probit_list(list));
            Assert.True(listing.Wait(30000) && listing.Result, "GetProbitList did not end or failed");
            return list.Single();
        }

        private static cBootloaderSTM STM(string filename)
        {
            cBootloaderSTM loader = new cBootloaderSTM(filename, null, PAGE, 4096, null);
            // The loader connects to the one device its own GetProbitList returned.
            Assert.True(loader.SetConnectionParameters(List(loader.GetProbitList), ""));
            return loader;
        }

        private static cBootloaderAT91 AT91(List<string> filenames)
        {
            cBootloaderAT91 loader = new cBootloaderAT91(filenames, null, new List<int> { 0, 1 }, PAGE, 960, null);
            Assert.True(loader.SetConnectionParameters(List(loader.GetProbitList), ""));
            return loader;
        }

        // runs the download; abort_at_step >= 0 aborts it once that many pages are done
        private static void Run(ThreadStart main_thread, Func<int> step, Action abort, int abort_at_step = -1)
        {
            // With the default abort_at_step of -1 the loop and the abort are skipped and this
            // only waits for the thread. Otherwise it polls every 5 ms until the step count
            // reaches the limit or the thread ends, and calls abort in both cases.
            Thread thread = new Thread(main_thread);
            thread.Start();
            while (abort_at_step >= 0 && thread.IsAlive && step() < abort_at_step)
                Thread.Sleep(5);
            if (abort_at_step >= 0)
                abort();
            Assert.True(thread.Join(60000));
        }

        private static void Run(cBootloaderSTM loader, int abort_at_step = -1)
        {
            int step = 0, max_step = 0, cycle = 0, cycles = 0;
            // cycle and cycles exist only to fill IsActive's parameters; only the page step is
            // compared.
            Run(loader.MainThread, () => { loader.IsActive(ref step, ref max_step, ref cycle, ref cycles); return step; }, loader.TryAbortDownload, abort_at_step);
        }

        private static void Run(cBootloaderAT91 loader, int abort_at_step = -1)
        {
            int step = 0, max_step = 0;
            Run(loader.MainThread, () => { loader.IsActive(ref step, ref max_step); return step; }, loader.TryAbortDownload, abort_at_step);
        }

        [Fact]
        public void DownloadLeavesEachDeviceHoldingItsFile()
        {
            // The serials differ only in the channel letter, so the two devices show up as
            // channels A and B of one QuavaRia2.
            cSTM32BootloaderDevice channel_a = Plug(new cSTM32BootloaderDevice("STM32BL0A"));
            cSTM32BootloaderDevice channel_b = Plug(new cSTM32BootloaderDevice("STM32BL0B"));
            // 3 × 256 + 17 = 785 bytes, so the last page is only partly filled.
            byte[] main = Firmware("fw.bin", 3 * PAGE + 17), second = Firmware("fwa.bin", 2 * PAGE);
            // With the name "fw%X.bin" the test expects channel A to receive fw.bin and channel B
            // to receive fwa.bin.
            cBootloaderSTM stm = STM("fw%X.bin");
            Run(stm);
            // These tests read m_download_result 1 as success and 0 as failure.
            Assert.Equal(1, stm.m_download_result);
            Assert.Equal(main, channel_a.m_flash.Take(main.Length));
            Assert.Equal(second, channel_b.m_flash.Take(second.Length));
            // The stub's flash starts as zeros and writes can only clear bits, so 0xFF after the
            // image shows that the mass erase ran.
            Assert.True(channel_a.m_flash.Skip(main.Length).All(b => b == 0xFF)); // erased, padded with 0xFF

            // The STM channels are unplugged first so that List finds the AT91 device as the only
            // one.
            channel_a.Unplug();
            channel_b.Unplug();
            cAT91BootloaderDevice quavaria = Plug(new cAT91BootloaderDevice());
            byte[] level0 = Firmware("l0.bin", 5 * PAGE + 3), level1 = Firmware("l1.bin", PAGE);
            cBootloaderAT91 at91 = AT91(new List<string> { "l0.bin", "l1.bin" });
            Run(at91);
            Assert.Equal(1, at91.m_download_result);
            // Each file lands in its own flash array: l0.bin in index 0 and l1.bin in index 1.
            Assert.Equal(level0, quavaria.m_flash[0].Skip(AT91_FIRST).Take(level0.Length));
            Assert.Equal(level1, quavaria.m_flash[1].Skip(AT91_FIRST).Take(level1.Length));
        }

        [Fact]
        public void TryAbortDownloadStopsARunningDownload()
        {
            cSTM32BootloaderDevice stm_device = Plug(new cSTM32BootloaderDevice("STM32BL0A"));
            // 64 pages with an abort after 2 means the last page, at 63 × 256 = 16128, should
            // still differ from the file.
            byte[] stm_file = Firmware("fw.bin", 64 * PAGE);
            cBootloaderSTM stm = STM("fw.bin");
            Run(stm, 2);
            Assert.Equal(0, stm.m_download_result);
            Assert.Contains("Update aborted.", stm.m_logdata);
            Assert.NotEqual(stm_file.Skip(63 * PAGE), stm_device.m_flash.Skip(63 * PAGE).Take(PAGE));

            stm_device.Unplug();
            cAT91BootloaderDevice at91_device = Plug(new cAT91BootloaderDevice());
            // 960 pages, matching the 960 passed to the AT91 loader.
            byte[] at91_file = Firmware("l0.bin", 960 * PAGE);
            cBootloaderAT91 at91 = AT91(new List<string> { "l0.bin" });
            Run(at91, 2);
            Assert.Equal(0, at91.m_download_result);
            Assert.Contains("Update aborted.", at91.m_logdata);
            Assert.NotEqual(at91_file.Take(PAGE), at91_device.m_flash[0].Skip(AT91_FIRST).Take(PAGE));
        }

        [Fact]
        public void MissingFirmwareFileFailsWithoutTouchingTheDevice()
        {
            cSTM32BootloaderDevice stm_device = Plug(new cSTM32BootloaderDevice("STM32BL0A"));
            // Both a name that does not exist and a null name must fail the same way.
            foreach (string filename in new string[] { "missing.bin", null })
            {
                cBootloaderSTM stm = STM(filename);
                Run(stm);
                Assert.Equal(0, stm.m_download_result);
                Assert.Contains("Failed to open firmware data.", stm.m_logdata);
                Assert.DoesNotContain("Update ok.", stm.m_logdata);
                // All zeros means the stub never even erased, since its erase sets every byte to
                // 0xFF.
                Assert.True(stm_device.m_flash.All(b => b == 0));
            }

            stm_device.Unplug();
            cAT91BootloaderDevice at91_device = Plug(new cAT91BootloaderDevice());
            cBootloaderAT91 at91 = AT91(new List<string> { "missing.bin" });
            Run(at91);
            Assert.Equal(0, at91.m_download_result);
            Assert.Contains("Failed to open firmware data.", at91.m_logdata);
            // The AT91 device is expected to hold no flash content at all.
            Assert.Empty(at91_device.m_flash);
        }
    }
}
