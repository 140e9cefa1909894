// Stand-in for Total Phase's Cheetah C# API and its USB adapter, which can't be had here. It holds
// only the members that src/ calls; each port number reaches its own simulated flash (SpiFlash).
using System.Collections.Generic;
using System.Threading;

namespace TotalPhase
{
    public enum CheetahSpiPolarity
    {
    }

    public enum CheetahSpiPhase
    {
    }

    public enum CheetahSpiBitorder
    {
        CH_SPI_BITORDER_MSB = 0,
    }

    public static class CheetahApi
    {
        const int UNABLE_TO_OPEN = -1;
        const int INVALID_HANDLE = -2;
        // Queued chip-select and output steps; every other queued value is a byte to shift.
        const int SS_ASSERT = -1;
        const int SS_RELEASE = -2;
        const int OE_ON = -3;
        const int OE_OFF = -4;

        class Adapter
        {
            public SpiFlash Flash;
            public bool OutputsOn;
            public readonly List<int> Queue = new List<int>();
        }

        static readonly Dictionary<int, Adapter> adapters = new Dictionary<int, Adapter>();
        static int lastHandle;

        public static int ch_open(int port)
        {
            if (port < 0)
                return UNABLE_TO_OPEN;
            adapters[++lastHandle] = new Adapter { Flash = SpiFlash.At("cheetah:" + port) };
            return lastHandle;
        }

        public static int ch_close(int handle)
        {
            Adapter adapter;
            if (!adapters.TryGetValue(handle, out adapter))
                return INVALID_HANDLE;
            adapter.Flash.Deselect();
            adapters.Remove(handle);
            return 0;
        }

        public static string ch_status_string(int status)
        {
            switch (status)
            {
                case UNABLE_TO_OPEN: return "unable to open the adapter";
                case INVALID_HANDLE: return "invalid handle";
                default: return "ok";
            }
        }

        public static int ch_host_ifce_speed(int handle)
        {
            return adapters.ContainsKey(handle) ? 1 : INVALID_HANDLE;
        }

        public static int ch_spi_configure(int handle, CheetahSpiPolarity polarity, CheetahSpiPhase phase, CheetahSpiBitorder bitorder, byte ss_polarity)
        {
            return adapters.ContainsKey(handle) ? 0 : INVALID_HANDLE;
        }

        public static int ch_target_power(int handle, byte power)
        {
            return adapters.ContainsKey(handle) ? power : INVALID_HANDLE;
        }

        public static int ch_sleep_ms(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            return milliseconds;
        }

        public static int ch_spi_bitrate(int handle, int kHz)
        {
            return adapters.ContainsKey(handle) ? kHz : INVALID_HANDLE;
        }

        public static int ch_spi_queue_clear(int handle)
        {
            Adapter adapter;
            if (!adapters.TryGetValue(handle, out adapter))
                return INVALID_HANDLE;
            adapter.Queue.Clear();
            return 0;
        }

        /// <summary>
        /// While the outputs are off, the flash sees no chip select and no bytes, and reads 0xFF.
        /// </summary>
        public static int ch_spi_queue_oe(int handle, byte enable)
        {
            return Queue(handle, 1, enable != 0 ? OE_ON : OE_OFF);
        }

        public static int ch_spi_queue_delay_ns(int handle, int nanoseconds)
        {
            return adapters.ContainsKey(handle) ? 0 : INVALID_HANDLE;
        }

        public static int ch_spi_queue_ss(int handle, byte active)
        {
            return Queue(handle, 1, active != 0 ? SS_ASSERT : SS_RELEASE);
        }

        public static int ch_spi_queue_byte(int handle, int count, byte value)
        {
            return Queue(handle, count, value);
        }

        public static int ch_spi_queue_array(int handle, int length, byte[] data)
        {
            Adapter adapter;
            if (!adapters.TryGetValue(handle, out adapter))
                return INVALID_HANDLE;
            for (int i = 0; i < length; i++)
                adapter.Queue.Add(data[i]);
            return length;
        }

        /// <summary>
        /// The number of bytes queued.
        /// </summary>
        public static int ch_spi_batch_length(int handle)
        {
            Adapter adapter;
            if (!adapters.TryGetValue(handle, out adapter))
                return INVALID_HANDLE;
            return adapter.Queue.FindAll(step => step >= 0).Count;
        }

        /// <summary>
        /// Runs the queue, which stays until cleared. Chip select and the outputs keep their state
        /// after the batch; the outputs are off when the adapter opens.
        /// Copies up to count received bytes into data and returns the number of bytes shifted.
        /// </summary>
        public static int ch_spi_batch_shift(int handle, int count, byte[] data)
        {
            Adapter adapter;
            if (!adapters.TryGetValue(handle, out adapter))
                return INVALID_HANDLE;
            int shifted = 0;
            foreach (int step in adapter.Queue)
            {
                if (step == OE_ON || step == OE_OFF)
                    adapter.OutputsOn = step == OE_ON;
                else if (step == SS_ASSERT && adapter.OutputsOn)
                    adapter.Flash.Select();
                else if (step == SS_RELEASE && adapter.OutputsOn)
                    adapter.Flash.Deselect();
                else if (step >= 0)
                {
                    byte miso = adapter.OutputsOn ? adapter.Flash.Exchange((byte)step) : (byte)0xFF;
                    if (shifted < count && shifted < data.Length)
                        data[shifted] = miso;
                    shifted++;
                }
            }
            return shifted;
        }

        /// <summary>
        /// Appends count copies of step to the queue.
        /// </summary>
        static int Queue(int handle, int count, int step)
        {
            Adapter adapter;
            if (!adapters.TryGetValue(handle, out adapter))
                return INVALID_HANDLE;
            for (int i = 0; i < count; i++)
                adapter.Queue.Add(step);
            return count;
        }
    }
}
