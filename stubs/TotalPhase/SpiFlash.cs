// Stand-in for the SPI NOR flash chip behind Total Phase's adapters, which can't be had here: one
// simulated W25P20-style chip per adapter address, erased at first and kept for the whole process.
using System.Collections.Generic;

namespace TotalPhase
{
    internal class SpiFlash
    {
        const int SIZE = 1 << 24; // 24-bit addresses
        const int PAGE_SIZE = 0x100;
        const int BLOCK_SIZE = 0x10000;

        static readonly Dictionary<string, SpiFlash> chips = new Dictionary<string, SpiFlash>();

        readonly byte[] memory = new byte[SIZE];
        readonly List<byte> frame = new List<byte>();
        bool selected;
        bool writeEnabled;

        SpiFlash()
        {
            Erase(0, SIZE);
        }

        /// <summary>
        /// The chip wired to the adapter at this address, made on first use.
        /// </summary>
        internal static SpiFlash At(string adapterAddress)
        {
            SpiFlash chip;
            if (!chips.TryGetValue(adapterAddress, out chip))
                chips[adapterAddress] = chip = new SpiFlash();
            return chip;
        }

        /// <summary>
        /// Chip select asserted: a new command frame starts, unless one is already running.
        /// </summary>
        internal void Select()
        {
            if (selected)
                return;
            selected = true;
            frame.Clear();
        }

        /// <summary>
        /// One byte in on MOSI, one out on MISO; reads and status answer while the frame runs.
        /// </summary>
        internal byte Exchange(byte mosi)
        {
            if (!selected)
                return 0xFF;
            int n = frame.Count;
            frame.Add(mosi);
            switch (frame[0])
            {
                case 0x05: // read status: bit 1 write-enable latch, busy bit 0 never set
                    return n >= 1 ? (byte)(writeEnabled ? 0x02 : 0x00) : (byte)0xFF;
                case 0x03: // read
                    return n >= 4 ? memory[(Address + n - 4) & (SIZE - 1)] : (byte)0xFF;
                case 0x0B: // fast read, one dummy byte after the address
                    return n >= 5 ? memory[(Address + n - 5) & (SIZE - 1)] : (byte)0xFF;
            }
            return 0xFF;
        }

        /// <summary>
        /// Chip select released: write enable, page program and the erases take effect now.
        /// </summary>
        internal void Deselect()
        {
            if (!selected)
                return;
            selected = false;
            if (frame.Count == 0)
                return;
            byte op = frame[0];
            if (op == 0x06)
            {
                writeEnabled = true;
                return;
            }
            if (!writeEnabled || (op != 0xC7 && frame.Count < 4))
                return;
            if (op == 0xC7)
                Erase(0, SIZE);
            else if (op == 0xD8)
                Erase(Address & ~(BLOCK_SIZE - 1), BLOCK_SIZE);
            else if (op == 0x02)
            {
                int page = Address & ~(PAGE_SIZE - 1);
                // Programming can only clear bits, and wraps within the page.
                for (int i = 4; i < frame.Count; i++)
                    memory[page | ((Address + i - 4) & (PAGE_SIZE - 1))] &= frame[i];
            }
            else
                return;
            writeEnabled = false;
        }

        int Address
        {
            get { return ((frame[1] << 16) | (frame[2] << 8) | frame[3]) & (SIZE - 1); }
        }

        void Erase(int start, int length)
        {
            for (int i = start; i < start + length; i++)
                memory[i] = 0xFF;
        }
    }
}
