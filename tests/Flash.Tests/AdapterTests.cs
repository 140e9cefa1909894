/*
 * Checks the plug-in's slot-indexed SPI calls against random BIN files. Each test builds a Flash,
 * fills in the slot's address box and the shared BIN path box, then calls open, write, read-back
 * and close with the slot index. Results come back as codes: 0 for a good open, write or close, 1
 * for a read-back equal to the file, and -1 for any failure.
 */
using System;
using System.IO;
using Xunit;

namespace Flash.Tests
{
    /// <summary>
    /// Drives the plug-in as the host does: the slot's adapter address and the BIN path are typed
    /// into the Flash window, then the API is called with the slot index.
    /// </summary>
    public class AdapterTests
    {
        /// <summary>
        /// The address box name is built from this, so slot 3 uses textBoxAddr3.
        /// </summary>
        const int Slot = 3;

        static Flash PluginWith(string address, string binPath)
        {
            var plugin = new Flash();
            plugin.EmbededUIs[0].Controls["textBoxAddr" + Slot].Text = address;
            SetBinPath(plugin, binPath);
            return plugin;
        }

        static void SetBinPath(Flash plugin, string binPath)
        {
            plugin.EmbededUIs[0].Controls["textBoxBinPath"].Text = binPath;
        }

        /// <summary>
        /// One seed always gives the same bytes, so seeds 2 and 3 give two different files of the
        /// same size.
        /// </summary>
        static string BinFile(int seed, int size = 8 * 1024)
        {
            var data = new byte[size];
            new Random(seed).NextBytes(data);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// 1500 bytes is not a multiple of 256, unlike the 8 KB cases.
        /// </summary>
        [Theory]
        [InlineData("0", 8 * 1024)]
        [InlineData("127.0.0.1", 8 * 1024)]
        [InlineData("0", 1500)]
        public void WritesTheBinFileAndReadsItBackEqual(string address, int size)
        {
            var plugin = PluginWith(address, BinFile(1, size));

            Assert.Equal(0, plugin.SPIOpen(Slot));
            Assert.Equal(0, plugin.SPIWriteFile(Slot));
            Assert.Equal(1, plugin.SPIReadData(Slot));
            Assert.Equal(0, plugin.SPIClose(Slot));
        }

        [Theory]
        [InlineData("0")]
        [InlineData("127.0.0.1")]
        public void ADifferentOrMissingBinFileFailsAndARewriteErasesFirst(string address)
        {
            // The buffers' full 512 KB, which spans several 64 KB erase blocks.
            const int size = 512 * 1024;
            // With 512 KB over 64 KB blocks, the rewrite can only read back equal if all eight
            // blocks were erased first.
            string first = BinFile(2, size), second = BinFile(3, size);
            var plugin = PluginWith(address, first);
            Assert.Equal(0, plugin.SPIOpen(Slot));
            Assert.Equal(0, plugin.SPIWriteFile(Slot));
            Assert.Equal(1, plugin.SPIReadData(Slot));

            SetBinPath(plugin, second);
            // The flash still holds the first file, so comparing it with the second must fail.
            Assert.Equal(-1, plugin.SPIReadData(Slot));
            // A missing path fails both the write and the read with -1, rather than throwing.
            SetBinPath(plugin, Path.Combine(Path.GetTempPath(), "flash-test-missing.bin"));
            Assert.Equal(-1, plugin.SPIWriteFile(Slot));
            Assert.Equal(-1, plugin.SPIReadData(Slot));

            SetBinPath(plugin, second);
            Assert.Equal(0, plugin.SPIWriteFile(Slot));
            Assert.Equal(1, plugin.SPIReadData(Slot));
            Assert.Equal(0, plugin.SPIClose(Slot));
        }

        [Fact]
        public void EveryCallRejectsAnIndexOutsideTheSlots()
        {
            var plugin = PluginWith("0", BinFile(4));

            // Each index is checked against all four calls, one below and one above the slots.
            foreach (int index in new[] { -1, 9 })
            {
                Assert.Equal(-1, plugin.SPIOpen(index));
                Assert.Equal(-1, plugin.SPIWriteFile(index));
                Assert.Equal(-1, plugin.SPIReadData(index));
                Assert.Equal(-1, plugin.SPIClose(index));
            }
        }

        /// <summary>
        /// The addresses are a negative number, an IPv4 address with an octet over 255, and an
        /// empty string.
        /// </summary>
        [Theory]
        [InlineData("-1")]
        [InlineData("300.0.0.1")]
        [InlineData("")]
        public void OpenFailsForAnAdapterThatDoesNotOpen(string address)
        {
            var plugin = PluginWith(address, BinFile(5));

            Assert.Equal(-1, plugin.SPIOpen(Slot));
        }
    }
}
