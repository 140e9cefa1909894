/*
 * Drives a serial flash chip through a Cheetah SPI adapter using the TotalPhase API. OPEN opens
 * the device on a numbered port and stores the handle in the static g_handle, which later calls
 * use until CLOSE. WriteFileIntoSPI loads a file into the static page array dataArr. _write_w25p20
 * then erases the 64 KB blocks that the data covers and programs it page by page from address 0.
 * ReadSPIDataAndCompare reloads a file into dataFile, reads the same span back from address 0 into
 * dataReaded and compares the two. The handle and all buffers are static, so every instance shares
 * one device and one set of buffers, and calls must not overlap.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Flash
{
    public class CheetahSPI_FILE
    {
        /// <summary>
        /// Flash page size in bytes. One row of dataArr holds one page, and each page-program
        /// command carries this many data bytes.
        /// </summary>
        const int PAGE_SIZE = 0x100;
        /// <summary>
        /// Pages queued per batch shift in _write. print1D_Array and print2D_Array also use it as
        /// their 16-byte line width.
        /// </summary>
        const int PAGE_WRITE_BATCH_SIZE = 16;
        /// <summary>
        /// Fixed wait of 1.4 ms queued after each page program instead of reading the busy bit
        /// back.
        /// </summary>
        const int PAGE_PROGRAM_CYCLE_TIME_NS = 1400000;
        public const int BUFFER_SIZE = 256;

        const int COMMAND_READ = 0;
        const int COMMAND_WRITE = 1;
        const int COMMAND_ERASE = 2;
        const int COMMAND_VERIFY = 3;
        /// <summary>
        /// Number of pages that dataArr holds: 2048 × 256 = 524288 bytes, the same 512 KB as
        /// dataFile and dataReaded.
        /// </summary>
        public const int CountBlock = 2048;
        /// <summary>
        /// _verify checks at most 0x01000000 bytes (16 MB), and its expected word counter wraps
        /// every 0x00100000 words.
        /// </summary>
        const int INTEGRITY_CHECK_NUM_BYTES = 0x01000000, INTEGRITY_LOOP_SIZE = 0x00100000;


        /// <summary>
        /// Statics shared by all instances. ReadFileIntoVariable fills dataArr and dataArr_Length
        /// and _write_w25p20 consumes them; ReadSPIDataAndCompare fills and uses dataFile and
        /// dataFile_Length.
        /// </summary>
        static int dataArr_Length;
        static int dataFile_Length;
        static int dataReaded_Length;
        static byte[,] dataArr = new byte[CountBlock, PAGE_SIZE];
        static byte[] dataFile = new byte[1024 * 512];
        /// <summary>
        /// Receives the readback in ReadSPIDataAndCompare. Each call clears and overwrites only the
        /// first rounded-up length bytes.
        /// </summary>
        static byte[] dataReaded = new byte[1024 * 512];
        /// <summary>
        /// Adapter handle, -1 until OPEN succeeds. WriteFileIntoSPI, ReadSPIDataAndCompare and
        /// CLOSE all use it.
        /// </summary>
        static int g_handle = -1;

        public CheetahSPI_FILE()
        {

        }

        /// <summary>
        /// Opens the adapter on the port number parsed from ips and stores the handle. It sets SPI
        /// mode 0, MSB first, with active-low select, powers the target and sets the clock. Returns
        /// 0, or -1 if ch_open gives a handle of zero or less; Convert.ToInt32 throws if ips is not
        /// an integer.
        /// </summary>
        public int OPEN(string ips)
        {
            int port = Convert.ToInt32(ips);

            int handle = -1;
            // In ch_spi_configure, bit 1 of mode selects clock polarity and bit 0 selects phase,
            // so mode 0 sets both to 0.
            int mode = 0;
            // Requested rate in kHz. ch_spi_bitrate returns the rate actually set, which replaces
            // this value for the log line.
            int bitrate = 8000;

            handle = TotalPhase.CheetahApi.ch_open(port);
            if (handle <= 0)
            {
                Console.Error.Write("Unable to open Cheetah device on port {0:d}\n", port);
                Console.Error.Write("Error code = {0:d} ({1:s})\n", handle, TotalPhase.CheetahApi.ch_status_string(handle));
                return -1;
            }
            // Stored only after a valid open, so g_handle never holds an error code.
            g_handle = handle;

            Console.Write("Opened Cheetah device on port {0:d}\n", port);
            Console.Write("Host interface is {0:s}\n", (TotalPhase.CheetahApi.ch_host_ifce_speed(handle) != 0) ? "high speed" : "full speed");

            TotalPhase.CheetahApi.ch_spi_configure(handle, (TotalPhase.CheetahSpiPolarity)(mode >> 1), (TotalPhase.CheetahSpiPhase)(mode & 1), TotalPhase.CheetahSpiBitorder.CH_SPI_BITORDER_MSB, 0x0);
            Console.Write("SPI configuration set to mode {0:d}, {1:s} shift, SS[2:0] active low\n", mode, "MSB"); Console.Out.Flush();
            // Switches on target power and waits 100 ms before the bitrate is set and any command
            // is sent.
            TotalPhase.CheetahApi.ch_target_power(handle, 1);
            TotalPhase.CheetahApi.ch_sleep_ms(100);
            bitrate = TotalPhase.CheetahApi.ch_spi_bitrate(handle, bitrate);
            Console.Write("Bitrate set to {0:d} kHz\n", bitrate); Console.Out.Flush();
            return 0;
        }

        /// <summary>
        /// Loads the file into dataArr, then erases and programs from address 0 and prints the
        /// elapsed time. Returns 0, or -1 if the file cannot be opened or programming fails.
        /// </summary>
        public int WriteFileIntoSPI(string fileName)
        {
            // A status below zero (-2 for a file that cannot be opened) stops before any device
            // access.
            int sendStatus = ReadFileIntoVariable(fileName, ref dataArr, ref dataArr_Length);
            if (sendStatus < 0)
                return -1;

            int addr = 0x00;
            // Length in KB, rounded up, as _write_w25p20 expects: 10 pages give (2560 + 1023) /
            // 1024 = 3, which becomes 3072 bytes there and is cut back to the 10 loaded pages.
            int length = (dataArr_Length * PAGE_SIZE + 0x3FF) / 0x00000400;

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            int result = _write_w25p20(g_handle, addr, length);

            stopWatch.Stop();

            // Elapsed time in seconds, covering the erase, the programming and the busy waits.
            double t = stopWatch.ElapsedMilliseconds / 1000.0;
            Console.WriteLine("WriteFileIntoSPI sec:{0}", t);

            return (result == 0) ? 0 : -1;
        }

        /// <summary>
        /// Closes the handle from OPEN and always returns 0. g_handle keeps its old value
        /// afterwards.
        /// </summary>
        public int CLOSE()
        {
            TotalPhase.CheetahApi.ch_close(g_handle);
            return 0;
        }

        /// <summary>
        /// Loads fileName into dataFile, fast-reads the same span from flash address 0 into
        /// dataReaded and copies both into the caller's arrays. Returns 1 when every file byte
        /// matches, else -1. Returns -1 without touching the outputs if the file cannot be opened
        /// or a shift comes back short. The output arrays must hold dataFile_Length bytes, or
        /// Array.Copy throws.
        /// </summary>
        public int ReadSPIDataAndCompare(string fileName,ref byte[] dataOutput, ref int dataOutput_length,ref byte[] dataFileOut, ref int dataFileOut_length)
        {
            FileStream fs;
            byte[] dataBuffer = new byte[BUFFER_SIZE];
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                Console.WriteLine("Unable to open file '{0}'", fileName);
                return -1;
            }
            // Clears the whole 512 KB buffer, so bytes past the end of the file stay zero.
            setValue_1D_Array(dataFile, PAGE_SIZE * CountBlock, 0);
            dataFile_Length = 0;
            int idx = 0;
            try
            {
                // Each pass reads up to 256 bytes. idx counts passes and dataFile_Length sums the
                // bytes actually returned, so a 1500-byte file gives six passes and a length of
                // 1500.
                while (fs.Length != fs.Position)
                {
                    int dataLength = fs.Read(dataBuffer, 0, PAGE_SIZE);
                    for (int i = 0; i < PAGE_SIZE; i++)
                    {
                        dataFile[idx * PAGE_SIZE + i] = dataBuffer[i];
                    }
                    if (dataLength <= 0)
                        break;
                    idx++;
                    dataFile_Length += dataLength;
                }
            }
            finally
            {
                fs.Close();
            }
            int addr = 0;
            // Readback covers whole KB, rounded up: a 1500-byte file reads back 2048 bytes.
            int length = ((dataFile_Length + 1023) / 1024);
            // Converts addr and length from KB to bytes, as _read does.
            addr *= 0x400;
            length *= 0x400;
            int handle = g_handle;
            byte[] data = dataReaded;
            // Only the first length bytes of the shared readback buffer are zeroed.
            for (int i = 0; i < length; i++)
                data[i] = 0;
            byte[] dataInIdle = new byte[1];

            // Queues a select deassert then assert to start a fresh transaction, followed by fast
            // read 0x0B, a three-byte address and one dummy byte.
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0x1);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0xB);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, (byte)(addr >> 16));
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, (byte)(addr >> 8));
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, (byte)(addr));
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0x0);
            int result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data);

            // All five command bytes must have been shifted, or the read is abandoned with -1.
            if (result != 0x5)
            {
                Console.Error.Write("Expected 5 bytes from initial shift\n");
                return -1;
            }
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            // Queues length zero bytes while select stays asserted. The bytes clocked in during
            // them are the flash contents from addr onward, and they land in data.
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, length, 0x0);
            result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, length, data);
            if (result != length)
            {
                Console.Error.Write("Expected {0:d} bytes from read shift (got {1:d})\n", length, result);
                return -1;
            }
            // Deasserts select and disables the outputs, which ends the read.
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 0);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, dataInIdle);
            // Both outputs get dataFile_Length bytes, so the rounded-up tail of the readback is
            // not copied.
            dataOutput_length = dataFile_Length;
            Array.Copy(dataReaded, dataOutput, dataOutput_length);

            dataFileOut_length = dataFile_Length;
            Array.Copy(dataFile, dataFileOut, dataFileOut_length);

            // Compares only the file's length and ignores the extra bytes read from flash.
            if (CheetahSPI_FILE.ArrayCompare(dataFile, dataReaded, dataFile_Length))
                return 1;
            else
                return -1; // return -1 if Failed, 1 if passed
        }

        /// <summary>
        /// DateTime ticks are 100 ns each, so dividing by 10 gives wall-clock microseconds. The
        /// erase and verify timings use this value.
        /// </summary>
        private static UInt64 _timeMicroseconds()
        {
            return (UInt64)DateTime.Now.Ticks / 10;
        }

        /// <summary>
        /// Fast-reads length KB starting at addr KB and prints the data as a hex dump. Each line
        /// holds 16 bytes and starts with the byte address, with an extra space after every 8
        /// bytes. Returns 0, or 1 if a shift comes back short.
        /// </summary>
        private static int _read(int handle, int addr, int length)
        {
            addr *= 0x400;
            length *= 0x400;
            int i;
            byte[] data = new byte[length];
            for (i = 0; i < length; i++)
                data[i] = 0;
            byte[] data_in = new byte[1];

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0x1);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0xB);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, (byte)(addr >> 16));
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, (byte)(addr >> 8));
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, (byte)(addr));
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0x0);
            int result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data);

            if (result != 0x5)
            {
                Console.Error.Write("Expected 5 bytes from initial shift\n");
                return 1;
            }

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, length, 0x0);
            result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, length, data);
            if (result != length)
            {
                Console.Error.Write("Expected {0:d} bytes from read shift (got {1:d})\n", length, result);
                return 1;
            }
            Console.Write("\nData read from device:");
            // With addr 0, byte 16 starts a new line that begins with 0010.
            for (i = 0; i < length; i++)
            {
                if ((i & 0xf) == 0)
                    Console.Write("\n{0:x4}:  ", (addr + i));
                Console.Write("{0:x2} ", data[i] & 0xff);
                if (((i + 1) & 0x7) == 0)
                    Console.Write(" ");
            }
            Console.Write("\n");
            Console.Out.Flush();

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 0);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);
            return 0;
        }


        /// <summary>
        /// Sends one byte inside a single select assertion and leaves the outputs enabled. Always
        /// returns 0.
        /// </summary>
        private static int dataClear(int handle, byte data)
        {
            byte[] data_in = new byte[1];

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, data);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);
            return 0;
        }

        /// <summary>
        /// Works like dataClear but sends the first length bytes of data inside one select
        /// assertion.
        /// </summary>
        private static int dataArraySend(int handle, byte[] data, int length)
        {
            byte[] data_in = new byte[1];

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
            TotalPhase.CheetahApi.ch_spi_queue_array(handle, length, data);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);
            return 0;
        }

        /// <summary>
        /// Polls the status register until the busy bit clears, then prints the elapsed time under
        /// str and returns 0. Returns -1 if the chip is still busy after 1 s.
        /// </summary>
        private static int dataClear05(int handle, string str)
        {
            UInt64 startTime = _timeMicroseconds();

            // Builds the read-status command once: opcode 0x05 plus one dummy byte, whose reply is
            // the status register.
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0x5);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0x0);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);

            // Each pass waits 10 ms and shifts the same queue again, so the 1 s limit allows about
            // 100 polls.
            while (true)
            {
                TotalPhase.CheetahApi.ch_sleep_ms(10);
                byte[] data_in = new byte[2];
                TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 2, data_in);
                // data_in[1] is the byte clocked in during the dummy byte; bit 0 set means busy.
                if ((data_in[1] & 0x1) == 0)
                    break;

                UInt64 curTime = _timeMicroseconds();
                double totalTime = (curTime - startTime) / 1.0e6;
                if (totalTime > 1.0) return -1;
            }
            UInt64 stopTime = _timeMicroseconds();
            // str labels the log line, for example A1, B1 or C5 from _write_w25p20.
            Console.Write("{0:s} erase took {1:f3} seconds\n", str, (stopTime - startTime) / 1.0e6);
            Console.Out.Flush();
            return 0;
        }

        /// <summary>
        /// addr and length are in KB, and length is cut back to the pages loaded in dataArr. Erases
        /// each 64 KB block that the pages cover, then queues every page of dataArr into one batch
        /// and shifts it. Returns 0, or 1 if an erase does not finish within 1 s or the shift comes
        /// back short.
        /// </summary>
        private static int _write_w25p20(int handle, int addr, int length)
        {
            byte[] data = new byte[PAGE_SIZE + 4];
            byte[] data_in = new byte[1];

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            // Deasserts select and disables the outputs before anything else is queued.
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 0);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

            addr *= 0x400;
            // WriteFileIntoSPI passes KB rounded up, so 10 pages give min(3072, 2560) = 2560. With
            // no pages loaded, length is 0 and nothing is erased or written.
            length = Math.Min(length * 0x400, dataArr_Length * PAGE_SIZE);

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

            // Waits until the chip reports not busy before the first write enable.
            dataClear05(handle, "A1");

            // One pass per 64 KB block touched. For example, 300 pages (76800 bytes) from address
            // 0 erase blocks 0x000000 and 0x010000.
            for (int block = addr; block < addr + length; block += 0x10000)
            {
                // The queue is not cleared here, so the status read left queued by dataClear05 is
                // shifted again ahead of write enable 0x06.
                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0x06);
                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
                TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

                dataClear05(handle, "B1");

                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                // Block erase (0xD8) of the block containing address block; _erase steps the same
                // opcode in 64 KB sectors.
                TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0xD8);
                TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, (byte)((block >> 16) & 0xff));
                TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, (byte)((block >> 8) & 0xff));
                TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, (byte)((block) & 0xff));
                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
                TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

                // A block erase still busy after 1 s aborts with 1 before any page is programmed.
                if (dataClear05(handle, "C5") != 0)
                    return 1;
            }

            // length is capped at dataArr_Length pages, so the inner loop queues every page in one
            // pass and this loop normally runs once.
            while (length != 0)
            {
                TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
                TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);

                for (int j = 0; j < dataArr_Length; j++)
                {
                    if (length == 0)
                    {
                        break;
                    }

                    // Each page gets its own write enable, then a status read, then page program
                    // 0x02 with a big-endian three-byte address and 256 data bytes.
                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0x06);
                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);

                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0x05);
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0);
                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);

                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                    data[0] = 0x02;
                    data[1] = (byte)((addr >> 16) & 0xff);
                    data[2] = (byte)((addr >> 8) & 0xff);
                    data[3] = (byte)((addr) & 0xff);

                    for (int buffIdx = 0; buffIdx < PAGE_SIZE; buffIdx++)
                    {
                        data[4 + buffIdx] = dataArr[j, buffIdx];
                    }

                    TotalPhase.CheetahApi.ch_spi_queue_array(handle, PAGE_SIZE + 4, data);
                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
                    // The batch shift requests zero reply bytes, so the status replies are never
                    // inspected. This fixed 1.4 ms delay is what keeps the next page from starting
                    // while the chip is still programming.
                    TotalPhase.CheetahApi.ch_spi_queue_delay_ns(handle, PAGE_PROGRAM_CYCLE_TIME_NS);

                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0x05);
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0);
                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);

                    // Pages go to consecutive addresses: from address 0, page 3 is written at
                    // 0x000300.
                    addr += PAGE_SIZE;
                    length -= PAGE_SIZE;
                }

                Console.Write("Shifting data\n");
                Console.Out.Flush();
                // ch_spi_batch_length gives the queued byte count; a shift that moves fewer bytes
                // fails the write.
                int length_in = TotalPhase.CheetahApi.ch_spi_batch_length(handle);
                int result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);
                if (result != length_in)
                {
                    Console.Write("Expected {0:d} bytes but only received {1:d} bytes\n", length_in, result);
                    return 1;
                }
                Console.Write("Shift complete\n");
                Console.Out.Flush();
            }

            // Disables the outputs once every page has been shifted.
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 0);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

            return 0;
        }

        /// <summary>
        /// Programs a counter test pattern for _verify, starting at addr KB for length KB. Each
        /// page holds 32-bit big-endian words, and up to 16 pages are queued per batch shift. It
        /// does no erase and no busy polling, relying on the 1.4 ms delay after each page. Returns
        /// 0, or 1 if a shift comes back short.
        /// </summary>
        private static int _write(int handle, int addr, int length)
        {
            byte[] data = new byte[PAGE_SIZE + 4];
            byte[] data_in = new byte[1];

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

            addr *= 0x400;
            length *= 0x400;
            // The counter starts at the byte address divided by 4, so each word holds its own word
            // index. From addr 0 the first page carries 0 to 63 and the next carries 64 to 127.
            int i = addr / 4;

            while (length != 0)
            {
                TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
                TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);

                for (int j = 0; j < PAGE_WRITE_BATCH_SIZE; j++)
                {
                    if (length == 0)
                    {
                        break;
                    }

                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, (byte)0x06);
                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                    data[0] = (byte)(0x02);
                    data[1] = (byte)((addr >> 16) & 0xff);
                    data[2] = (byte)((addr >> 8) & 0xff);
                    data[3] = (byte)((addr) & 0xff);

                    Console.Write("addr = 0x{0:x6}; num bytes = {1:d}\n", addr, PAGE_SIZE);
                    Console.Out.Flush();

                    byte[] buffFromData = new byte[PAGE_SIZE];
                    for (int dataIdx = 0; dataIdx < PAGE_SIZE; dataIdx++)
                    {
                        buffFromData[dataIdx] = dataArr[j, dataIdx];
                    }

                    for (int buffIdx = 0; buffIdx < PAGE_SIZE; buffIdx++)
                    {
                        data[4 + buffIdx] = buffFromData[buffIdx];
                    }

                    // Writes all 256 payload bytes four at a time: a zero byte, then the low 24
                    // bits of i in big-endian order.
                    int idx = 0;
                    while (idx < PAGE_SIZE)
                    {
                        data[4 + idx + 0] = 0;
                        data[4 + idx + 1] = (byte)((i >> 16) & 0xff);
                        data[4 + idx + 2] = (byte)((i >> 8) & 0xff);
                        data[4 + idx + 3] = (byte)((i) & 0xff);
                        idx += 4;
                        i += 1;
                    }

                    byte[] buffFromTransmit_data = new byte[PAGE_SIZE];
                    for (int idxData = 0; idxData < PAGE_SIZE; idxData++)
                    {
                        buffFromTransmit_data[idxData] = data[4 + idxData];
                    }

                    // Dumps each page's payload to the console before it is queued.
                    print1D_Array(buffFromTransmit_data, PAGE_SIZE);

                    TotalPhase.CheetahApi.ch_spi_queue_array(handle, PAGE_SIZE + 4, data);
                    TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
                    TotalPhase.CheetahApi.ch_spi_queue_delay_ns(handle, PAGE_PROGRAM_CYCLE_TIME_NS);

                    addr += PAGE_SIZE;
                    length -= PAGE_SIZE;
                }

                Console.Write("Shifting data\n");
                Console.Out.Flush();
                int length_in = (int)TotalPhase.CheetahApi.ch_spi_batch_length(handle);
                int result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);
                if (result != length_in)
                {
                    Console.Write("Expected {0:d} bytes but only received {1:d} bytes\n", length_in, result);
                    return 1;
                }
                Console.Write("Shift complete\n");
                Console.Out.Flush();
            }
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 0);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

            return 0;
        }

        /// <summary>
        /// Erases num 64 KB sectors starting at sector, which must be 0 to 63. Each sector gets a
        /// write enable and block erase 0xD8, then status is polled every 10 ms until the busy bit
        /// clears, with no time limit. Sector 0 with num 64 sends a single chip erase 0xC7 instead.
        /// An out-of-range sector ends the loop early but still returns 0; 1 means a command shift
        /// came back short.
        /// </summary>
        private static int _erase(int handle, int sector, int num)
        {
            byte[] data_in = new byte[1];
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 0);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

            int is_bulk = 0;
            if (sector == 0 && num == 64)
                is_bulk = 1;

            string str;
            if (is_bulk != 0)
                str = "Bulk";
            else
                str = "Block";

            while (num != 0)
            {
                if (sector < 0 || sector > 63)
                {
                    break;
                }
                // Sector 2 gives address 0x020000, and the log shows bytes 0x020000 to 0x02ffff.
                int addr = (sector << 16);

                if (is_bulk == 0)
                {
                    Console.Write("Erasing sector {0:d2} (bytes 0x{1:x6} to 0x{2:x6})...\n", sector, addr, (addr | 0xffff));
                    Console.Out.Flush();
                }
                else
                {
                    Console.Write("Erasing entire device...\n");
                    Console.Out.Flush();
                }

                TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
                TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);

                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0x06);
                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                if (is_bulk == 0)
                {
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0xD8);
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, (byte)((addr >> 16) & 0xff));
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, (byte)((addr >> 8) & 0xff));
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, (byte)((addr) & 0xff));
                }
                else
                {
                    TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0xC7);
                }
                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);

                int length_in = (int)TotalPhase.CheetahApi.ch_spi_batch_length(handle);
                int result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);
                if (result != length_in)
                {
                    Console.Write("Expected {0:d} bytes but only received {1:d} bytes\n", length_in, result);
                    return 1;
                }

                UInt64 startTime = _timeMicroseconds();
                TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 1);
                TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0x05); // 0x05:Check status in Erase vs Write
                TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 1, 0x0);
                TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
                // The status queue built above is shifted again on each pass, and the loop ends
                // only when bit 0 of the status byte clears.
                while (true)
                {
                    TotalPhase.CheetahApi.ch_sleep_ms(10);
                    byte[] data_status = new byte[2];
                    TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 2, data_status);
                    if ((data_status[1] & 0x1) == 0)
                        break;
                }
                UInt64 stopTime = _timeMicroseconds();
                Console.Write("{0:s} erase took {1:f3} seconds\n", str, (stopTime - startTime) / 1.0e6);
                Console.Out.Flush();

                if (is_bulk == 0)
                {
                    sector++;
                    num--;
                }
                else
                {
                    // A bulk erase covers the whole chip, so num drops straight to 0.
                    sector += 64;
                    num = 0;
                }
            }
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 0);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);

            return 0;
        }

        /// <summary>
        /// Redraws one console line using a carriage return. The line shows a 21-slot bar with one
        /// # at slot percent / 5, the percentage, KB done as blocksize / 1024 × (blockNum + 1), and
        /// elapsed seconds. At 50% the # follows 10 spaces; a blocksize below 1024 shows 0 KB.
        /// </summary>
        private static void _printProgress(int percent, double elapsedTime, int blockNum, int blocksize)
        {
            string barString;
            int hashes = percent / 5;
            barString = "[";
            for (int idx = 0; idx < hashes; idx++)
                barString += " ";
            barString += "#";
            for (int idx = 0; idx < (20 - hashes); idx++)
                barString += " ";
            barString += "]";

            Console.Write("\r{0:s} {1,3:d}% {2,7:d} KB {3:f2} seconds", barString, percent, (blocksize / 1024) * (blockNum + 1), elapsedTime);
            Console.Out.Flush();
        }

        /// <summary>
        /// Fast-reads from address 0 in blocksize chunks and checks each big-endian 32-bit word
        /// against a counter that starts at 0 and wraps at 0x100000. Checking stops after 16 MB.
        /// Returns 2 if length or blocksize is 0 or any word mismatches, 1 if the command shift is
        /// short, else 0. A short block shift ends reading, but the errors found so far still
        /// decide the result.
        /// </summary>
        private static int _verify(int handle, int length, int blocksize)
        {
            int num_blocks;
            byte[] data_in = new byte[1];
            int i;

            if (length == 0 || blocksize == 0)
                return 2;

            // Ceiling division: length 10000 with blocksize 4096 gives 9999 / 4096 + 1 = 3 blocks.
            num_blocks = ((length - 1) / blocksize) + 1;

            byte[] data = new byte[blocksize];
            for (i = 0; i < blocksize; i++)
                data[i] = 0;

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 1);

            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0x1);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0xB);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0x0);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0x0);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0x0);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, 0x1, 0x0);
            int result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0x5, data);

            if (result != 0x5)
            {
                Console.Write("Expected 5 bytes from initial shift\n");
                return 1;
            }

            // The queue of blocksize zero bytes is built once and shifted for every block while
            // select stays asserted, so each shift continues where the previous one stopped.
            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_byte(handle, blocksize, 0x0);

            UInt64 startTime = _timeMicroseconds();

            UInt32 integrityValue = 0;
            int integrityErrors = 0;
            int integrityByte = 0;

            _printProgress(0, 0, 0, blocksize);

            for (i = 0; i < num_blocks; i++)
            {
                result = TotalPhase.CheetahApi.ch_spi_batch_shift(handle, blocksize, data);
                if (result != blocksize)
                {
                    Console.Write("Expected {0:d} bytes from block shift (got {1:d})\n", blocksize, result);
                    break;
                }

                int idx = 0;
                // Words are taken four bytes at a time. integrityByte counts across all blocks, so
                // checking stops at 16 MB however many blocks follow.
                while (integrityByte < INTEGRITY_CHECK_NUM_BYTES && idx < result)
                {
                    UInt32 fromSPIFlash = ((UInt32)(data[idx + 0]) << 24) |
                                          ((UInt32)(data[idx + 1]) << 16) |
                                          ((UInt32)(data[idx + 2]) << 8) | data[idx + 3];
                    // The expected value for word n is n mod 0x100000, which matches the
                    // word-index pattern from _write for the first 4 MB.
                    if (fromSPIFlash != integrityValue % INTEGRITY_LOOP_SIZE)
                        integrityErrors++;

                    integrityValue += 1;
                    integrityByte += 4;
                    idx += 4;
                }

                UInt64 curTime = _timeMicroseconds();
                _printProgress((i + 1) * 100 / num_blocks, (curTime - startTime) / 1.0e6, i, blocksize);
            }

            TotalPhase.CheetahApi.ch_spi_queue_clear(handle);
            TotalPhase.CheetahApi.ch_spi_queue_ss(handle, 0);
            TotalPhase.CheetahApi.ch_spi_queue_oe(handle, 0);
            TotalPhase.CheetahApi.ch_spi_batch_shift(handle, 0, data_in);
            Console.Out.Flush();
            // Reports the error count on stderr after the read transaction is closed.
            Console.Error.Write("\nThere were {0:d} data errors.\n", integrityErrors);

            return (integrityErrors == 0) ? 0 : 2;
        }

        /// <summary>
        /// Returns true only if the first length bytes of both arrays are equal. It scans every
        /// byte without stopping early, and length 0 gives true.
        /// </summary>
        private static bool ArrayCompare(byte[] data1, byte[] data2, int length)
        {
            bool ret = true;
            for (int i = 0; i < length; i++)
            {
                if (!data1[i].Equals(data2[i]))
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Sets the first length bytes to value.
        /// </summary>
        public static void setValue_1D_Array(byte[] dataArr, int length, byte value)
        {
            for (int idxData = 0; idxData < length; idxData++)
            {
                dataArr[idxData] = value;
            }
        }

        /// <summary>
        /// Prints bytes as hex in pairs with a space after each pair, a line break every 16 bytes
        /// and an extra blank line after every 256.
        /// </summary>
        public static void print1D_Array(byte[] dataArr, int length)
        {
            for (int idxData = 0; idxData < length; idxData++)
            {
                if (idxData % 2 == 0)
                {
                    Console.Write("{0:x2}", dataArr[idxData]);
                }
                else
                {
                    Console.Write("{0:x2} ", dataArr[idxData]);
                }
                if ((idxData % PAGE_WRITE_BATCH_SIZE) == (PAGE_WRITE_BATCH_SIZE - 1))
                    Console.Write("\n");
                if ((idxData % PAGE_SIZE) == (PAGE_SIZE - 1))
                {
                    Console.Write("\n");
                }
            }
        }

        /// <summary>
        /// Sets every byte of the first length pages (rows) to value.
        /// </summary>
        public static void setValue_2D_Array(byte[,] dataArr, int length, byte value)
        {
            for (int idxBlock = 0; idxBlock < length; idxBlock++)
            {
                for (int idxData = 0; idxData < PAGE_SIZE; idxData++)
                {
                    dataArr[idxBlock, idxData] = value;
                }
            }
        }

        /// <summary>
        /// Prints the first length pages as hex pairs, 16 bytes per line, with a blank line after
        /// each page.
        /// </summary>
        public static void print2D_Array(byte[,] dataArr, int length)
        {
            for (int idxBlock = 0; idxBlock < length; idxBlock++)
            {
                for (int idxData = 0; idxData < PAGE_SIZE; idxData++)
                {
                    if (idxData % 2 == 0)
                    {
                        Console.Write("{0:x2}", dataArr[idxBlock, idxData]);
                    }
                    else
                    {
                        Console.Write("{0:x2} ", dataArr[idxBlock, idxData]);
                    }
                    if ((idxData % PAGE_WRITE_BATCH_SIZE) == (PAGE_WRITE_BATCH_SIZE - 1))
                        Console.Write("\n");
                }
                Console.Write("\n");
            }
        }

        /// <summary>
        /// Splits val into four bytes, least significant first: 0x12345678 gives 78 56 34 12.
        /// </summary>
        private static byte[] ConvertIntToByte4(int val)
        {
            int input = val;
            byte[] array = new byte[4];
            array[0] = (byte)(input & 0xff);
            array[1] = (byte)((input >> 8) & 0xff);
            array[2] = (byte)((input >> 16) & 0xff);
            array[3] = (byte)((input >> 24) & 0xff);

            return array;
        }
        /// <summary>
        /// Clears all 2048 pages of the static dataArr, then loads the file into it one 256-byte
        /// page per read. dataArr_Length is set to the number of reads that returned data. Returns
        /// -2 if the file cannot be opened, else 1. A 1500-byte file gives 6 pages, the last
        /// holding 220 file bytes.
        /// </summary>
        public static int ReadFileIntoVariable(string filename, ref byte[,] data, ref int data_length)
        {
            FileStream fs;
            byte[] dataBuffer = new byte[BUFFER_SIZE];
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                Console.WriteLine("Unable to open file '{0}'", filename);
                return -2;
            }
            setValue_2D_Array(dataArr, CountBlock, 0);
            dataArr_Length = 0;

            int count = 0;
            try
            {
                while (fs.Length != fs.Position)
                {
                    int dataLength = fs.Read(dataBuffer, 0, PAGE_SIZE);
                    for (int i = 0; i < PAGE_SIZE; i++)
                    {
                        dataArr[count, i] = dataBuffer[i];
                    }
                    // A read of zero bytes ends the loop without counting a page.
                    if (dataLength <= 0)
                        break;
                    count++;
                    dataArr_Length = count;
                }
            }
            finally
            {
                fs.Close();
            }

            return 1;
        }
    }
}
