/*
 * Programs a file into an SPI flash chip through a Promira platform and reads the chip back to
 * compare it with the file. OPEN opens the device, loads the application, connects and configures
 * SPI, and keeps the handles in static fields; WriteFileIntoSPI, ReadSPIDataAndCompare and CLOSE
 * all rely on those fields, so OPEN must succeed first and CLOSE comes last. Writing splits the
 * file into 256-byte pages and sends the erase bytes. It then polls the status register until it
 * is ready and programs each page that is not all 0xFF. Reading fetches the chip in 32768-byte
 * chunks into a static buffer and compares it byte by byte with the file.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using TotalPhase;

namespace Flash
{
    public class PromiraSPI_FILE
    {
        // Definitions
        public const int BUFFER_SIZE = 256; //buffer size for the read/write functions.
        public const int SPI_BITRATE = 8000;  /* SPI bitrate in kHz */
        public const int SS_MASK = 0x1;  /* bit mask of the SS line */

        private const string APP_NAME = "com.totalphase.promact_is";

        /// <summary>
        /// Holds the file as CountBlock rows of 256 bytes, 2048 * 256 = 524288 bytes, so a larger
        /// file runs past the last row. CountBlock is a const, so it can be used here although it
        /// is declared below.
        /// </summary>
        private static byte[,] dataArr = new byte[CountBlock, BUFFER_SIZE];
        public const int CountBlock = 2048;
        /// <summary>
        /// Counts filled rows (pages), not bytes.
        /// </summary>
        private static int dataArr_Length;

        /// <summary>
        /// File bytes for the read-back comparison; the capacity of 524288 bytes caps the file size
        /// on the read path.
        /// </summary>
        private static byte[] dataFile = new byte[256 * 1024 * 2];
        private static int dataFile_Length;
        /// <summary>
        /// Read-back buffer filled in 32768-byte chunks, so at most 16 chunks fit.
        /// </summary>
        private static byte[] dataReaded = new byte[256 * 1024 * 2];
        private static int dataReaded_Length;

        /// <summary>
        /// Handles filled by DevOpen through ref arguments in OPEN. They are static, so every
        /// instance shares one open device.
        /// </summary>
        private static int pm;
        private static int conn;
        private static int channel;
        /// <summary>
        /// Queue created in OPEN and used by SpiMasterOE and CLOSE; the read and program paths
        /// create and destroy their own queues instead.
        /// </summary>
        private static int queue;

        public PromiraSPI_FILE()
        {
        }

        /// <summary>
        /// Returns -1 when any DevOpen step fails, before any SPI setting is made, otherwise 0. The
        /// string is used both as the platform address for pm_open and for ps_app_connect.
        /// </summary>
        public int OPEN(string ips)
        {
            int opendevice = DevOpen(ips, ref pm, ref conn, ref channel);
            if (opendevice < 0)
            {
                return -1;
            }
            else
            {
                // Configure the device  */
                Promact_isApi.ps_app_configure(channel, 0x11);
                Promact_isApi.ps_phy_target_power(channel, 3);

                // Configure the SPI interface for mode 0, MSB first.   */
                Promact_isApi.ps_spi_configure(channel, PromiraSpiMode.PS_SPI_MODE_0, PromiraSpiBitorder.PS_SPI_BITORDER_MSB, 1);

                // Enable the SPI ss line by default */
                Promact_isApi.ps_spi_enable_ss(channel, SS_MASK);

                // Configure the SPI clock rate  */
                int spi_rate = Promact_isApi.ps_spi_bitrate(channel, SPI_BITRATE);
                // ps_spi_bitrate returns the rate the device actually applied, which can differ
                // from the requested SPI_BITRATE.
                Console.WriteLine("Bitrate set to {0} kHz", spi_rate);

                // Create an SPI bulk transaction                       */
                queue = Promact_isApi.ps_queue_create(conn, 2);

                //Enable the SPI master clock
                SpiMasterOE(channel, queue, 1);

                return 0;
            }
        }

        /// <summary>
        /// Returns what blast_bytes_w25p20 returns: 0, or -1 if the file cannot be opened or the
        /// chip stays busy.
        /// </summary>
        public int WriteFileIntoSPI(string fileName)
        {
            // The queue argument is only a starting value: blast_bytes_w25p20 overwrites its own
            // parameter with fresh queues, and the static field is left unchanged.
            return blast_bytes_w25p20(channel, queue, PromiraSpiIOMode.PS_SPI_IO_STANDARD, fileName);
        }

        /// <summary>
        /// Tears down in reverse order of OPEN: outputs are disabled while the queue still exists,
        /// then the queue, channel, application and platform are closed. It returns 0 whatever the
        /// calls report.
        /// </summary>
        public int CLOSE()
        {
            //Disable the SPI mster clock    */
            SpiMasterOE(channel, queue, 0);

            //Destroy Bulk Queue  */
            Promact_isApi.ps_queue_destroy(queue);

            //Close the device  */
            DevClose(pm, conn, channel);
            return 0;
        }

        public int ReadSPIDataAndCompare(string fileName, ref byte[] dataOutput, ref int dataOutput_length, ref byte[] dataFileOut, ref int dataFileOut_length)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            int result = ReadSPIDataAndCompareBase(fileName, ref dataOutput, ref dataOutput_length, ref dataFileOut, ref dataFileOut_length);
            stopwatch.Stop();
            // Multiplying by 1.0 forces floating-point division; for example, 1530 ms prints as
            // 1.53.
            double dbSec = 1.0 * stopwatch.ElapsedMilliseconds / 1000;
            Console.WriteLine("ReadSPIDataAndCompare sec:{0}", dbSec);
            return result;
        }

        /// <summary>
        /// Returns 1 when every file byte matches the chip and -1 on a mismatch. It also returns -1
        /// when the file cannot be opened, and in that case the output arguments are left
        /// untouched. The caller's arrays must already hold at least as many bytes as the file,
        /// because Array.Copy writes into them.
        /// </summary>
        public int ReadSPIDataAndCompareBase(string fileName, ref byte[] dataOutput, ref int dataOutput_length, ref byte[] dataFileOut, ref int dataFileOut_length)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // read data form file
            FileStream fs;
            byte[] buf = new byte[BUFFER_SIZE];
            // Open the file  */
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                Console.WriteLine("Unable to open file '{0}'", fileName);
                return -1;
            }
            // Clears the static buffer so that bytes from an earlier, longer file do not stay past
            // the new length.
            setValue_1D_Array(dataFile, 256 * 1024 * 2, 0);
            dataFile_Length = 0;

            int index = 0;
            try
            {
                // Each pass copies all 256 bytes of buf, even after a short read, but
                // dataFile_Length grows only by read_bytes, so the tail is outside the compared
                // length. Example: a 600-byte file reads 256, 256 and 88 bytes, which gives a
                // length of 600 and index 3.
                while (fs.Length != fs.Position)
                {
                    int read_bytes = fs.Read(buf, 0, BUFFER_SIZE);
                    for (int i = 0; i < BUFFER_SIZE; i++)
                    {
                        dataFile[index * BUFFER_SIZE + i] = buf[i];
                    }

                    // Checked after the copy; a zero read ends the loop only if Read returns 0
                    // before Position reaches Length.
                    if (read_bytes <= 0)
                    {
                        break;
                    }
                    index++;
                    dataFile_Length += read_bytes;
                }
            }
            finally
            {
                fs.Close();
            }

            byte[] dataWrt = new byte[256 * 128];
            setValue_1D_Array(dataWrt, 256 * 128, 0);
            byte[] dataReaded_data = new byte[256 * 128 + 4];
            setValue_1D_Array(dataReaded_data, 256 * 128 + 4, 0);


            setValue_1D_Array(dataReaded, 256 * 1024 * 2, 0);
            dataReaded_Length = 0;

            stopwatch.Stop();
            double dbSec = 1.0 * stopwatch.ElapsedMilliseconds / 1000;
            Console.WriteLine("ReadFile sec:{0}", dbSec);



            Stopwatch stopwatch_2 = new Stopwatch();
            stopwatch_2.Start();
            // Reads ceil(length / 32768) chunks. A 40000-byte file gives (39999) / 32768 = 1, so
            // chunks 0 and 1 cover 65536 bytes. For an empty file, -1 / 32768 truncates to 0 in
            // C#, so one chunk is still read.
            for (int count = 0; count <= (dataFile_Length - 1) / (256 * 128); count++)
            {
                int memory_addr = count * (256 * 128);
                // Example: chunk 1 gives address 32768 = 0x8000; the little-endian bytes
                // {00,80,00,00} become {00,00,80,00} after Reverse.
                byte[] memory_addr_str_Data = ConvertIntToByte4(memory_addr);
                Array.Reverse(memory_addr_str_Data);


                byte[] data4Str = new byte[32768 + 4];   // read data command, address and dummy bytes
                data4Str[0] = 0x03;


                Array.Copy(memory_addr_str_Data, data4Str, 4);
                // Array.Copy put the address's top byte at index 0, so it is overwritten again.
                // The header becomes the command plus a 24-bit big-endian address, for example
                // {03,00,80,00} for chunk 1.
                data4Str[0] = 0x03;
                // The 0xFF filler is clocked out only so that 32768 data bytes are clocked back
                // in.
                for (int k = 4; k < 32768 + 4; k++)
                {
                    data4Str[k] = 0xff;
                }

                // Each chunk gets its own queue, apart from the shared queue field that CLOSE uses.
                // The queue is destroyed once its responses are collected.
                int queue = Promact_isApi.ps_queue_create(conn, 2);
                Promact_isApi.ps_queue_clear(queue);
                Promact_isApi.ps_queue_spi_oe(queue, 1);

                Promact_isApi.ps_queue_spi_write(queue, PromiraSpiIOMode.PS_SPI_IO_STANDARD, 8, 32768 + 4, data4Str);
                //Check if the Datatransmission Ok or not : start */
                byte queue_timeout = 0x02;
                // The value returned by submit is the handle that the collect calls below read
                // responses from.
                int submit_status = Promact_isApi.ps_queue_submit(queue, channel, 0, ref queue_timeout);


                int count_busy = 0, length_busy = 0;
                byte current_status = 0;
                int status_busy = Promact_isApi.ps_collect_resp(submit_status, ref count_busy, ref length_busy, 500);
                // Repeats while ps_collect_resp returns 200, calling ps_collect_spi_read after
                // each such result, and stops on any other status. Each read fills dataReaded_data
                // from its start.
                while (status_busy == 200)
                {
                    status_busy = Promact_isApi.ps_collect_resp(submit_status, ref count_busy, ref length_busy, 500);
                    Promact_isApi.ps_collect_spi_read(submit_status, ref current_status, 32772, dataReaded_data);
                }
                Promact_isApi.ps_queue_destroy(queue);



                // The first 4 received bytes arrive while the command and address are sent, so the
                // data starts at offset 4.
                for (int j = 0; j < 32768; j++)
                {
                    dataWrt[j] = dataReaded_data[j + 4];
                }

                for (int j = 0; j < 32768; j++)
                {
                    // Chunk count lands at offset count * 32768, matching the flash address it was
                    // read from.
                    dataReaded[(count * (32768)) + j] = dataWrt[j];
                }


                // Grows by whole chunks, so it can exceed the file length; the comparison below
                // does not use it.
                dataReaded_Length += 32768;
            }


            //create data input
            dataOutput_length = dataFile_Length;

            Array.Copy(dataReaded, dataOutput, dataOutput_length);

            dataFileOut_length = dataFile_Length;

            Array.Copy(dataFile, dataFileOut, dataFileOut_length);


            //compare and get result
            bool compareResult = ArrayCompare(dataFile, dataReaded, dataFile_Length);
            stopwatch_2.Stop();
            double dbSec_2 = 1.0 * stopwatch_2.ElapsedMilliseconds / 1000;
            Console.WriteLine("ReadSPIDataAndCompareBase sec:{0}", dbSec_2);

            if (compareResult == true)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Checks every byte without stopping early, and returns false if any pair differs. The
        /// length must not exceed either array.
        /// </summary>
        private static bool ArrayCompare(byte[] data1, byte[] data2, int length)
        {
            bool resultFlag = true;

            for (int count = 0; count < length; count++)
            {
                if (!data1[count].Equals(data2[count]))
                {
                    resultFlag = false;
                }
            }

            return resultFlag;
        }

        /// <summary>
        /// Only the first length entries are written; the rest of the array keeps its values.
        /// </summary>
        public static void setValue_1D_Array(byte[] dataArr, int length, byte value)
        {
            for (int block_num = 0; block_num < length; block_num++)
            {
                dataArr[block_num] = value;
            }
        }
        /// <summary>
        /// Prints hex with a space after every second byte, a newline after every 16 bytes and an
        /// extra blank line after every 256.
        /// </summary>
        public static void print1D_Array(byte[] dataArr, int length)
        {
            for (int block_num = 0; block_num < length; block_num++)
            {
                if (block_num % 2 == 0)
                {
                    Console.Write("{0:x2}", dataArr[block_num]);
                }
                else
                {
                    Console.Write("{0:x2} ", dataArr[block_num]);
                }
                if (block_num % 16 == 15)
                    Console.Write("\n");

                if (block_num % 256 == 255)
                {
                    Console.Write("\n");
                }
            }
        }
        /// <summary>
        /// The length counts rows; each row is cleared across all BUFFER_SIZE columns.
        /// </summary>
        public static void setValue_2D_Array(byte[,] dataArr, int length, byte value)
        {
            for (int block_num = 0; block_num < length; block_num++)
            {
                for (int byte_num = 0; byte_num < BUFFER_SIZE; byte_num++)
                {
                    dataArr[block_num, byte_num] = value;
                }
            }
        }
        /// <summary>
        /// Prints each of the first length rows as 16 lines of 16 bytes, followed by a blank line.
        /// </summary>
        public static void print2D_Array(byte[,] dataArr, int length)
        {
            for (int block_num = 0; block_num < length; block_num++)
            {
                for (int byte_num = 0; byte_num < BUFFER_SIZE; byte_num++)
                {
                    if (byte_num % 2 == 0)
                    {
                        Console.Write("{0:x2}", dataArr[block_num, byte_num]);
                    }
                    else
                    {
                        Console.Write("{0:x2} ", dataArr[block_num, byte_num]);
                    }
                    if (byte_num % 16 == 15)
                        Console.Write("\n");
                }
                Console.Write("\n");
            }
        }
        /// <summary>
        /// Returns the value in little-endian order; for example, 0x00012345 gives {45,23,01,00}.
        /// </summary>
        private static byte[] ConvertIntToByte4(int val)
        {
            int a = val;
            byte[] bytes = new byte[4];

            bytes[0] = (byte)((a & 0x000000FF) >> 0);
            bytes[1] = (byte)((a & 0x0000FF00) >> 8);
            bytes[2] = (byte)((a & 0x00FF0000) >> 16);
            // 0xFF000000 is a uint literal, so the expression is computed as long, and the shift
            // still yields the top byte; -1 gives 0xFF here.
            bytes[3] = (byte)((a & 0xFF000000) >> 24);
            return bytes;
        }
        /// <summary>
        /// Sends a single byte in a queue of its own, apart from the shared queue field, waits up to
        /// 100 ms for a response, then destroys that queue. The connection is a shared static.
        /// </summary>
        private static void dataClear(byte data)
        {
            byte[] data3Str =
            {  
                              data
                 };
            byte[] data3StrRead =
            {  
                              0
                 };

            // Uses the static conn and channel, so it only works after OPEN has succeeded.
            int queue = Promact_isApi.ps_queue_create(conn, 2);
            Promact_isApi.ps_queue_clear(queue);
            Promact_isApi.ps_queue_spi_oe(queue, 1);

            Promact_isApi.ps_queue_spi_write(queue, PromiraSpiIOMode.PS_SPI_IO_STANDARD, 8, 1, data3Str);
            //Check if the Datatransmission Ok or not : start */
            byte queue_timeout = 0x02;
            int submit_status = Promact_isApi.ps_queue_submit(queue, channel, 0, ref queue_timeout);


            int count = 0, length = 0;
            // The status is not examined; the collect call only waits up to 100 ms before the
            // queue is destroyed.
            int status = Promact_isApi.ps_collect_resp(submit_status, ref count, ref length, 100);
            Promact_isApi.ps_queue_destroy(queue);
        }
        /// <summary>
        /// Each stage prints the failing code and returns -1, leaving the earlier handles in the
        /// ref arguments. pm, conn and channel count as failed at zero or below, while pm_load
        /// fails only when its result is negative.
        /// </summary>
        private static int DevOpen(string ip, ref int pm, ref int conn, ref int channel)
        {


            // Open the Promira device */
            pm = PromiraApi.pm_open(ip);
            if (pm <= 0)
            {
                Console.WriteLine("Unable to open Promira platform on {0}\n", ip);
                Console.WriteLine("Error code = {0}\n", pm);
                return -1;

            }

            // Load the Promact Instrum,Serialspi Switch application /
            int status = PromiraApi.pm_load(pm, APP_NAME);
            if (status < 0)
            {
                Console.WriteLine("Unable to load the application({0})\n", APP_NAME);
                Console.WriteLine("Error code = {0}\n", status);
                return -1;
            }

            // Connect to the application */
            conn = Promact_isApi.ps_app_connect(ip);
            if (conn <= 0)
            {
                Console.WriteLine("Unable to open the application on {0}\n", ip);
                Console.WriteLine("Error code = {0}\n", conn);
                return -1;

            }

            // Open a channel for communication */
            channel = Promact_isApi.ps_channel_open(conn);
            if (channel <= 0)
            {
                Console.WriteLine("Unable to open the channel on {0}\n", ip);
                Console.WriteLine("Error code = {0}\n", channel);
                return -1;

            }

            return 0;
        }

        /// <summary>
        /// Closes in reverse order of DevOpen: channel, then application, then platform.
        /// </summary>
        private static void DevClose(int pm, int conn, int channel)
        {
            //Close the channel 
            Promact_isApi.ps_channel_close(channel);

            //Close the application */
            Promact_isApi.ps_app_disconnect(conn);

            //Close the Promira device */
            PromiraApi.pm_close(pm);
        }

        /// <summary>
        /// Drains every response for a submitted queue and returns the number of bytes copied into
        /// buf, or a negative status. A negative collect is a submit error, which is printed and
        /// returned as is. Otherwise it waits with no time limit on each ps_collect_resp until -80
        /// ends the loop. Any other negative status is printed and returned.
        /// </summary>
        private static int DevCollect(int collect, byte[] buf)
        {
            int rtn = 0;
            int index = 0;
            int status;
            int count = 0, length = 0;

            //  handle case where collect was called with a negative number  
            if (collect < 0)
            {
                Console.WriteLine("{0}\n", Promact_isApi.ps_app_status_string(collect));
                return collect;
            }

            while (true)
            {
                /* Receive any pending data buffers  */
                status = Promact_isApi.ps_collect_resp(collect, ref count, ref length, -1);
                if (status == -80)
                    break;

                if (status < 0)
                {
                    Console.WriteLine("{0}\n", Promact_isApi.ps_app_status_string(status));
                    return status;
                }

                switch (status)
                {
                    case 205:
                        /* read bytes into the caller's buffer */
                        if ((buf.Length > index) && (buf.Length != 0))
                        {
                            byte[] temp_buf = new byte[count];
                            byte current = 0;
                            // temp_buf is sized from the count reported by ps_collect_resp, while
                            // the read is limited to the space left in buf. Only the rtn bytes
                            // actually read are copied, starting at index.
                            rtn = Promact_isApi.ps_collect_spi_read(collect, ref current, (uint)(buf.Length - index), temp_buf);
                            Array.Copy(temp_buf, 0, buf, index, rtn);
                        }

                        index += rtn;
                        break;
                }
            }

            return index;
        }

        /// <summary>
        /// Clears the given queue, queues only the output-enable state and submits it with a
        /// timeout of 0. DevCollect with an empty buffer then drains the response and prints any
        /// error.
        /// </summary>
        private static void SpiMasterOE(int channel, int queue, byte enable)
        {
            int status;
            /* Create an SPI transaction to configure the device  */
            byte queue_timeout;

            /* SPI OE is part of the configuration and will take place as part of all other calls. */
            queue_timeout = 0x00;

            //Clear queue commands  
            Promact_isApi.ps_queue_clear(queue);


            //Queue SPI transaction to enable the SPI clock 
            Promact_isApi.ps_queue_spi_oe(queue, enable);

            //Check if the Configuration is Ok or not : start */
            status = Promact_isApi.ps_queue_submit(queue, channel, 0, ref queue_timeout);
            DevCollect(status, new byte[0]);
        }

        /// <summary>
        /// Sends the file in 1024-byte slices on the given queue, with slave select set to 1 before
        /// each write and to 0 after it. It collects the bytes clocked back and prints them as a
        /// hex dump. It stops at a collect error or a short count. A file that cannot be opened is
        /// only reported on the console.
        /// </summary>
        private static void blastBytes(int channel, int queue, PromiraSpiIOMode data_io, string filename)
        {
            int bufferSize = 1024;
            FileStream fs;
            int index = 0;
            byte[] buf_data = new byte[bufferSize];
            byte[] buf = new byte[bufferSize];


            /* Open the file  */
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to open file '{0}'", filename);
                return;
            }
            byte num_queue = 0;

            while (fs.Length != fs.Position)
            {
                /* Read data from the file at fixed length  */
                int read_bytes = fs.Read(buf, 0, bufferSize);
                if (read_bytes == 0)
                    break;
                else if (read_bytes < bufferSize)
                {
                    // A short final read replaces buf with an exact-size copy, so the queued write
                    // holds only the bytes that were read.
                    byte[] temp_buf = new byte[read_bytes];
                    for (int i = 0; i < read_bytes; i++)
                        temp_buf[i] = buf[i];
                    buf = temp_buf;
                }

                /* Queue SPI transaction to write the data to the SPI   */
                Promact_isApi.ps_queue_clear(queue);
                Promact_isApi.ps_queue_spi_ss(queue, 1);

                Promact_isApi.ps_queue_spi_write(queue, data_io, 8, (uint)read_bytes, buf);

                Promact_isApi.ps_queue_spi_ss(queue, 0);

                int submit_status = Promact_isApi.ps_queue_submit(queue, channel, 0, ref num_queue);


                /* Print the resulting bytes and check for any errors */
                /* Wait for the transmission to complete.              */
                int in_data = DevCollect(submit_status, buf_data);
                if (in_data < 0)
                {
                    Console.WriteLine("error: {0}", in_data);
                    break;
                }

                /* Check if the correct number of bytes were received. */
                if (in_data != read_bytes)
                {
                    Console.WriteLine("error: only a partial number of bytes written");
                    Console.WriteLine("  ({0}) instead of full ({1})", in_data, read_bytes);
                    break;
                }

                Console.WriteLine("*** Transaction #{0:d2}", index);
                Console.Write("Data read from device:");
                for (int i = 0; i < in_data; i++)
                {
                    // Each dump line starts with a 4-digit hex offset every 16 bytes, with an
                    // extra space after every 8 bytes.
                    if ((i & 0x0F) == 0)
                        Console.Write("\n{0:x4}:  ", i);
                    Console.Write("{0:x2} ", buf_data[i] & 0xff);
                    if (((i + 1) & 0x07) == 0)
                        Console.Write(" ");
                }

                Console.WriteLine();
                Console.WriteLine();

                index++;

            }

            fs.Close();
        }

        /// <summary>
        /// Reads the file into pages, erases the chip, waits while it is busy, then programs only
        /// the pages that are not all 0xFF. Returns 0, or -1 if the file cannot be opened or the
        /// chip is still busy before a page.
        /// </summary>
        private static int blast_bytes_w25p20(int channel, int queue, PromiraSpiIOMode data_io, string filename)
        {
            FileStream fs;
            byte[] buf = new byte[BUFFER_SIZE];
            /* Open the file  */
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

            }
            catch (Exception)
            {
                Console.WriteLine("Unable to open file '{0}'", filename);
                return -1;
            }
            setValue_2D_Array(dataArr, CountBlock, 0);
            dataArr_Length = 0;

            int index = 0;
            try
            {
                // dataArr_Length counts pages, including a short last page. That page is still
                // copied and sent as a full 256 bytes from dataArr.
                while (fs.Length != fs.Position)
                {
                    int read_bytes = fs.Read(buf, 0, BUFFER_SIZE);
                    for (int i = 0; i < BUFFER_SIZE; i++)
                    {
                        dataArr[index, i] = buf[i];
                    }

                    if (read_bytes <= 0)
                    {
                        break;
                    }
                    index++;
                    dataArr_Length = index;
                }
            }
            finally
            {
                fs.Close();
            }

            // Only the first 260 bytes are used: 4 bytes of command and address plus one 256-byte
            // page.
            byte[] data4Str_2 = new byte[1024];
            setValue_1D_Array(data4Str_2, 1024, 0);

            byte[] data4StrRead_2 = new byte[1024];
            setValue_1D_Array(data4StrRead_2, 1024, 0);

            // These two single-byte sends are the erase step that the summary describes; the
            // status poll below waits for it to finish.
            dataClear(0x06);
            dataClear(0xC7);

            // Sends 0x05 followed by two 0xFF filler bytes; the third byte clocked back is the one
            // tested for the busy bit.
            byte[] data1Str =                                       //Read status register
            {  
                              0x05,
                              0xFF,
                              0xFF
                 };
            byte[] data1StrWrite = new byte[1024];
            setValue_1D_Array(data1StrWrite, 1024, 0);
            byte[] data1StrRead = new byte[1024];
            setValue_1D_Array(data1StrRead, 1024, 0);

            Array.Copy(data1Str, data1StrWrite, 3);
            // Up to 7000 polls, each waiting 1 ms per collect. If the chip is still busy after the
            // last poll, this loop falls through to programming; the per-page poll below is the
            // one that returns -1.
            for (int i = 0; i < 7000; i++)
            {
                // This assigns the queue parameter, which hides the static field, so the queue
                // that CLOSE destroys is unchanged.
                queue = Promact_isApi.ps_queue_create(conn, 2);
                Promact_isApi.ps_queue_clear(queue);
                Promact_isApi.ps_queue_spi_oe(queue, 1);


                Promact_isApi.ps_queue_spi_write(queue, PromiraSpiIOMode.PS_SPI_IO_STANDARD, 8, 3, data1StrWrite);

                byte queue_timeout = 0x02;
                int submit_status = Promact_isApi.ps_queue_submit(queue, channel, 0, ref queue_timeout);


                int count_busy = 0, length_busy = 0;
                byte current_status = 0;
                int status_busy = Promact_isApi.ps_collect_resp(submit_status, ref count_busy, ref length_busy, 1);
                while (status_busy == 200)
                {
                    status_busy = Promact_isApi.ps_collect_resp(submit_status, ref count_busy, ref length_busy, 1);
                    Promact_isApi.ps_collect_spi_read(submit_status, ref current_status, 3, data1StrRead);
                }
                Promact_isApi.ps_queue_destroy(queue);
                // Bit 0 clear in the third received byte means the chip is no longer busy, so
                // polling stops.
                if ((data1StrRead[2] & 0x01) == 0)
                {
                    break;
                }
            }


            // An all-0xFF page is the reference for pages that need no programming.
            byte[] data_cmp = new byte[BUFFER_SIZE];
            setValue_1D_Array(data_cmp, BUFFER_SIZE, 0xFF);

            for (int count = 0; count < dataArr_Length; count++)
            {
                byte[] data_mem = new byte[BUFFER_SIZE];
                for (int count2 = 0; count2 < BUFFER_SIZE; count2++)
                {
                    data_mem[count2] = dataArr[count, count2];
                }
                // Example: page 5 gives address 1280 = 0x000500, so the header below becomes
                // {02,00,05,00}.
                int memory_addr = count * (BUFFER_SIZE);
                byte[] memory_addr_str_program_page = ConvertIntToByte4(memory_addr);
                Array.Reverse(memory_addr_str_program_page);



                byte[] data2Str =                                       // program base string
                {              0x02,
                              0,
                              0,
                              0
                 };
                Array.Copy(memory_addr_str_program_page, data2Str, 4);
                data2Str[0] = 0x02;


                // Pages equal to all 0xFF are skipped because the chip was just erased; their
                // addresses are never written.
                if (ArrayCompare(data_cmp, data_mem, BUFFER_SIZE) == false)
                {



                    int wait_count;
                    // Polls before each page so that the previous page's program has finished.
                    // That program's submit is never collected, so this loop is what waits for it.
                    for (wait_count = 0; wait_count < 7000; wait_count++)
                    {
                        queue = Promact_isApi.ps_queue_create(conn, 2);
                        Promact_isApi.ps_queue_clear(queue);
                        Promact_isApi.ps_queue_spi_oe(queue, 1);


                        Promact_isApi.ps_queue_spi_write(queue, PromiraSpiIOMode.PS_SPI_IO_STANDARD, 8, 3, data1StrWrite);

                        byte wait_timeout = 0x02;
                        int wait_status = Promact_isApi.ps_queue_submit(queue, channel, 0, ref wait_timeout);
                        int count_busy = 0, length_busy = 0;
                        byte current_status = 0;
                        int status_busy = Promact_isApi.ps_collect_resp(wait_status, ref count_busy, ref length_busy, 1);
                        while (status_busy == 200)
                        {
                            status_busy = Promact_isApi.ps_collect_resp(wait_status, ref count_busy, ref length_busy, 1);
                            Promact_isApi.ps_collect_spi_read(wait_status, ref current_status, 3, data1StrRead);
                        }
                        Promact_isApi.ps_queue_destroy(queue);
                        if (((data1StrRead[2]) & 0x01) == 0)
                        {
                            break;
                        }
                    }
                    // wait_count reaches 7000 only when no poll saw the ready bit, and the method
                    // then stops with -1, leaving the remaining pages unwritten.
                    if (wait_count == 7000)
                    {
                        return -1;
                    }

                    // The same 0x06 byte is sent before every page, just as before the erase byte.
                    dataClear(0x06);

                    Array.Copy(data2Str, data4Str_2, 4);
                    for (int i = 0; i < BUFFER_SIZE; i++)
                    {
                        data4Str_2[4 + i] = data_mem[i];
                    }
                    queue = Promact_isApi.ps_queue_create(conn, 2);
                    Promact_isApi.ps_queue_clear(queue);
                    Promact_isApi.ps_queue_spi_oe(queue, 1);
                    Promact_isApi.ps_queue_spi_write(queue, PromiraSpiIOMode.PS_SPI_IO_STANDARD, 8, BUFFER_SIZE + 4, data4Str_2);
                    byte queue_timeout = 0x02;
                    int submit_status = Promact_isApi.ps_queue_submit(queue, channel, 0, ref queue_timeout);

                    // The queue is destroyed right after submit without reading a response; the
                    // next page's status poll takes care of the wait.
                    Promact_isApi.ps_queue_destroy(queue);
                }
            }
            return 0;
        }

        /// <summary>
        /// Performs the same chunked read and comparison as ReadSPIDataAndCompareBase, but also
        /// prints the file as hex. It returns 1 on a match and -1 on a mismatch or unopenable file,
        /// without giving the data to a caller.
        /// </summary>
        private static int spiFlashReadResultPromira(string filename)
        {
            FileStream fs;
            int total_bytes = 0;
            byte[] buf = new byte[BUFFER_SIZE];

            // Open the file  
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to open file '{0}'", filename);
                return -1;
            }
            setValue_1D_Array(dataFile, 256 * 1024 * 2, 0);
            dataFile_Length = 0;

            int index = 0;
            try
            {
                while (fs.Length != fs.Position)
                {
                    int read_bytes = fs.Read(buf, 0, BUFFER_SIZE);
                    for (int i = 0; i < BUFFER_SIZE; i++)
                    {
                        dataFile[index * BUFFER_SIZE + i] = buf[i];
                    }

                    if (read_bytes <= 0)
                    {
                        break;
                    }
                    index++;
                    dataFile_Length += read_bytes;
                }
            }
            finally
            {
                fs.Close();
            }
            // Prints only the bytes read from the file, not the zeroed remainder of the buffer.
            print1D_Array(dataFile, dataFile_Length);

            byte[] dataWrt = new byte[256 * 128];
            setValue_1D_Array(dataWrt, 256 * 128, 0);
            byte[] dataReaded_data = new byte[256 * 128 + 4];
            setValue_1D_Array(dataReaded_data, 256 * 128 + 4, 0);


            setValue_1D_Array(dataReaded, 256 * 1024 * 2, 0);
            dataReaded_Length = 0;
            // The same chunk count as the public read: ceil(length / 32768), with an empty file
            // still reading one chunk.
            for (int count = 0; count <= (dataFile_Length - 1) / (256 * 128 * 1); count++)
            {
                int memory_addr = count * (256 * 128);
                byte[] memory_addr_str_Data = ConvertIntToByte4(memory_addr);
                Array.Reverse(memory_addr_str_Data);


                byte[] data4Str = new byte[32768 + 4];   // read data command, address and dummy bytes
                data4Str[0] = 0x03;
                Array.Copy(memory_addr_str_Data, data4Str, 4);
                data4Str[0] = 0x03;
                for (int k = 4; k < 32768 + 4; k++)
                {
                    data4Str[k] = (byte)0xff;
                }

                int queue = Promact_isApi.ps_queue_create(conn, 2);
                Promact_isApi.ps_queue_clear(queue);
                Promact_isApi.ps_queue_spi_oe(queue, 1);

                Promact_isApi.ps_queue_spi_write(queue, PromiraSpiIOMode.PS_SPI_IO_STANDARD, 8, (uint)(32768 + 4), data4Str);
                //Check if the Datatransmission Ok or not : start */
                byte queue_timeout = 0x02;
                int submit_status = Promact_isApi.ps_queue_submit(queue, channel, 0, ref queue_timeout);


                int count_busy = 0, length_busy = 0;
                byte current_status = 0;
                int status_busy = Promact_isApi.ps_collect_resp(submit_status, ref count_busy, ref length_busy, 500);
                while (status_busy == 200)
                {
                    status_busy = Promact_isApi.ps_collect_resp(submit_status, ref count_busy, ref length_busy, 500);
                    Promact_isApi.ps_collect_spi_read(submit_status, ref current_status, (uint)32772, dataReaded_data);
                }
                Promact_isApi.ps_queue_destroy(queue);



                for (int j = 0; j < 32768; j++)
                {
                    dataWrt[j] = dataReaded_data[j + 4];
                }


                for (int j = 0; j < 32768; j++)
                {
                    dataReaded[(count * (32768)) + j] = dataWrt[j];
                }


                dataReaded_Length += 32768;
            }

            // Only the first dataFile_Length bytes are compared, so chip contents past the end of
            // the file do not affect the result.
            if (ArrayCompare(dataFile, dataReaded, dataFile_Length) == true)
            {
                return 1;
            }
            else
            {
                return -1;
            }

        }
    }
}
