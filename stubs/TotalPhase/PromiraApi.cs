// Stand-in for Total Phase's Promira C# API (platform and Promact-IS application) and its Ethernet
// adapter, which can't be had here. It holds only the members that src/ calls, sends nothing on
// the network, and each IP address reaches its own simulated flash (SpiFlash).
using System;
using System.Collections.Generic;
using System.Net;

namespace TotalPhase
{
    public enum PromiraSpiMode
    {
        PS_SPI_MODE_0 = 0,
    }

    public enum PromiraSpiBitorder
    {
        PS_SPI_BITORDER_MSB = 0,
    }

    public enum PromiraSpiIOMode
    {
        PS_SPI_IO_STANDARD = 0,
    }

    public static class PromiraApi
    {
        public static int pm_open(string ip)
        {
            return Promact_isApi.Open(ip);
        }

        /// <summary>
        /// The application name is ignored in this stub, which only checks the handle, whereas the
        /// Promira API's pm_load loads the named application onto the adapter.
        /// </summary>
        public static int pm_load(int pm, string application)
        {
            return Promact_isApi.Check(pm);
        }

        public static int pm_close(int pm)
        {
            return Promact_isApi.Close(pm);
        }
    }

    public static class Promact_isApi
    {
        const int UNABLE_TO_OPEN = -1;
        const int INVALID_HANDLE = -2;
        const int OE_DONE = 200;
        const int WRITE_DONE = 205;
        const int NOTHING_TO_COLLECT = -80;

        class Step
        {
            public int Code;        // OE_DONE, WRITE_DONE, or 0 for a chip-select change
            public bool Active;     // for a chip-select change
            public byte WordSize;
            public byte[] Data;     // bytes written, then bytes received
        }

        /// <summary>
        /// Every open handle (platform, connection, channel) names the flash it reaches.
        /// </summary>
        static readonly Dictionary<int, SpiFlash> handles = new Dictionary<int, SpiFlash>();
        static readonly Dictionary<int, List<Step>> queues = new Dictionary<int, List<Step>>();
        static readonly Dictionary<int, Queue<Step>> collects = new Dictionary<int, Queue<Step>>();
        static readonly Dictionary<int, Step> collected = new Dictionary<int, Step>();
        static int lastHandle;

        internal static int Open(string ip)
        {
            IPAddress address;
            if (ip == null || ip.Split('.').Length != 4 || !IPAddress.TryParse(ip, out address))
                return UNABLE_TO_OPEN;
            handles[++lastHandle] = SpiFlash.At("promira:" + address);
            return lastHandle;
        }

        internal static int Check(int handle)
        {
            return handles.ContainsKey(handle) ? 0 : INVALID_HANDLE;
        }

        internal static int Close(int handle)
        {
            return handles.Remove(handle) ? 0 : INVALID_HANDLE;
        }

        public static string ps_app_status_string(int status)
        {
            switch (status)
            {
                case UNABLE_TO_OPEN: return "unable to open the adapter";
                case INVALID_HANDLE: return "invalid handle";
                case NOTHING_TO_COLLECT: return "nothing to collect";
                default: return "ok";
            }
        }

        public static int ps_app_connect(string ip)
        {
            return Open(ip);
        }

        public static int ps_app_disconnect(int conn)
        {
            return Close(conn);
        }

        public static int ps_channel_open(int conn)
        {
            if (!handles.ContainsKey(conn))
                return INVALID_HANDLE;
            handles[++lastHandle] = handles[conn];
            return lastHandle;
        }

        public static int ps_channel_close(int channel)
        {
            SpiFlash flash;
            if (handles.TryGetValue(channel, out flash))
                flash.Deselect();
            return Close(channel);
        }

        /// <summary>
        /// This call and the next three ignore their settings in this stub and only check the
        /// channel handle, whereas the Promira API applies the mode, target power, SPI settings and
        /// chip-select mask to the adapter.
        /// </summary>
        public static int ps_app_configure(int channel, int mode)
        {
            return Check(channel);
        }

        public static int ps_phy_target_power(int channel, byte power)
        {
            return Check(channel);
        }

        public static int ps_spi_configure(int channel, PromiraSpiMode mode, PromiraSpiBitorder bitorder, byte ss_polarity)
        {
            return Check(channel);
        }

        public static int ps_spi_enable_ss(int channel, byte ss_mask)
        {
            return Check(channel);
        }

        /// <summary>
        /// The requested rate comes back unchanged in this stub, whereas the Promira API returns
        /// the bitrate the adapter actually sets, which can differ from the one asked for.
        /// </summary>
        public static int ps_spi_bitrate(int channel, int kHz)
        {
            return handles.ContainsKey(channel) ? kHz : INVALID_HANDLE;
        }

        public static int ps_queue_create(int conn, byte type)
        {
            if (!handles.ContainsKey(conn))
                return INVALID_HANDLE;
            queues[++lastHandle] = new List<Step>();
            return lastHandle;
        }

        public static int ps_queue_destroy(int queue)
        {
            return queues.Remove(queue) ? 0 : INVALID_HANDLE;
        }

        public static int ps_queue_clear(int queue)
        {
            if (!queues.ContainsKey(queue))
                return INVALID_HANDLE;
            queues[queue].Clear();
            return 0;
        }

        /// <summary>
        /// The outputs need no driving here, so OE only gives its response.
        /// </summary>
        public static int ps_queue_spi_oe(int queue, byte enable)
        {
            return Queue(queue, new Step { Code = OE_DONE });
        }

        public static int ps_queue_spi_ss(int queue, byte active)
        {
            return Queue(queue, new Step { Active = active != 0 });
        }

        public static int ps_queue_spi_write(int queue, PromiraSpiIOMode io, byte word_size, uint length, byte[] data)
        {
            byte[] written = new byte[length];
            Array.Copy(data, written, length);
            return Queue(queue, new Step { Code = WRITE_DONE, WordSize = word_size, Data = written });
        }

        /// <summary>
        /// Runs the queue on the channel's flash at once and returns the handle that collects its
        /// responses. A write outside an ss(1)..ss(0) span is a chip-select frame of its own.
        /// </summary>
        public static int ps_queue_submit(int queue, int channel, byte ctrl_id, ref byte queue_timeout)
        {
            SpiFlash flash;
            if (!queues.ContainsKey(queue) || !handles.TryGetValue(channel, out flash))
                return INVALID_HANDLE;
            var responses = new Queue<Step>();
            bool span = false;
            foreach (Step step in queues[queue])
            {
                if (step.Code == 0)
                {
                    span = step.Active;
                    if (span)
                        flash.Select();
                    else
                        flash.Deselect();
                    continue;
                }
                var response = new Step { Code = step.Code, WordSize = step.WordSize };
                if (step.Code == WRITE_DONE)
                {
                    if (!span)
                        flash.Select();
                    response.Data = new byte[step.Data.Length];
                    for (int i = 0; i < step.Data.Length; i++)
                        response.Data[i] = flash.Exchange(step.Data[i]);
                    if (!span)
                        flash.Deselect();
                }
                responses.Enqueue(response);
            }
            collects[++lastHandle] = responses;
            return lastHandle;
        }

        /// <summary>
        /// The next response of a submit in queue order, with a write's byte count in count and
        /// length; NOTHING_TO_COLLECT once none is left.
        /// </summary>
        public static int ps_collect_resp(int collect, ref int count, ref int length, int timeout)
        {
            if (!collects.ContainsKey(collect))
                return INVALID_HANDLE;
            if (collects[collect].Count == 0)
            {
                collects.Remove(collect);
                collected.Remove(collect);
                return NOTHING_TO_COLLECT;
            }
            Step response = collects[collect].Dequeue();
            collected[collect] = response;
            count = length = response.Data == null ? 0 : response.Data.Length;
            return response.Code;
        }

        /// <summary>
        /// Copies the bytes received by the write just collected; returns how many were copied.
        /// </summary>
        public static int ps_collect_spi_read(int collect, ref byte word_size, uint length, byte[] data)
        {
            Step response;
            if (!collected.TryGetValue(collect, out response) || response.Code != WRITE_DONE)
                return INVALID_HANDLE;
            int n = (int)Math.Min(Math.Min(length, (uint)data.Length), (uint)response.Data.Length);
            Array.Copy(response.Data, data, n);
            word_size = response.WordSize;
            return n;
        }

        static int Queue(int queue, Step step)
        {
            if (!queues.ContainsKey(queue))
                return INVALID_HANDLE;
            queues[queue].Add(step);
            return 0;
        }
    }
}
