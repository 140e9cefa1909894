/*
 * Wraps a flash-programming form as a host plugin and exposes integer-returning SPI operations
 * (open, close, write file, read and compare) for device slots 0 through 8. Each SPI method asks
 * the form for the slot's IP address and both handle arrays. The form decides from that address
 * whether the slot is a Promira or a Cheetah adapter, and the call goes to the matching handle at
 * the same index. One form instance, created in the constructor, serves both the menu entry and
 * every SPI call. Write and read also time themselves and print the elapsed seconds to the
 * console.
 */
using System;
using JalleDex.Core;
using System.Windows.Forms;
using System.Diagnostics;

namespace Flash
{
    public class Flash : PluginBase
    {
        /// <summary>
        /// The form is built once here, so EmbededUIs and the menu handler refer to the same
        /// instance for the plugin's lifetime.
        /// </summary>
        public Flash()
        {
            _Frm = new FlashFrm();
        }

        public override Control[] EmbededControls
        {
            // Returning null reports no embedded controls; the plugin's UI is offered only as the
            // form in EmbededUIs.
            get { return null; }
        }

        public override Form[] EmbededUIs
        {
            get { return new Form[] { _Frm }; }
        }

        public override string Name
        {
            get { return "Flash"; }
        }

        /// <summary>
        /// The menu item's caption comes from Name, so changing Name changes the menu text.
        /// </summary>
        public override void AddInMenu(ToolStripMenuItem menu)
        {
            var item = new ToolStripMenuItem();
            item.Text = Name;
            item.Click += this.OnMenu;

            menu.DropDownItems.Add(item);
        }

        private void OnMenu(object sender, EventArgs args)
        {
            // Show followed by BringToFront reuses the single form, raising it if it is hidden or
            // behind other windows rather than creating a new one.
            _Frm.Show();
            _Frm.BringToFront();
        }

        public override void RegisterEvent()
        {
        }

        public void WriteData(string fileName)
        {
            int first = 1;
            int second = 1;
            int totalData = first + second;
            int readed = 0;
        }

        /// <summary>
        /// 此為測試API C#， check error code範例
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int SPIOpen(int index)
        {
            // Valid slots are 0 through 8 inclusive; any other index returns -1, the same value
            // used as the initial result, before the form is consulted.
            if (index < 0 || index > 8)
                return -1;

            var SPI_IP_Addr = _Frm.getSPI_IP_Addr(index);
            var dut_Promira = _Frm.getSPIHandle();
            var dut_Cheetah = _Frm.getCheetahSPIHandle();

            // The adapter type is decided per call from the slot's IP address, so both handle
            // arrays are fetched even though only one is used.
            Boolean promira_not_cheetah = this._Frm.SPI_Promira_not_Cheetah(SPI_IP_Addr);

            int ret = -1;

            if (promira_not_cheetah == true)
            {
                ret = dut_Promira[index].OPEN(SPI_IP_Addr);
            }
            else
            {
                ret = dut_Cheetah[index].OPEN(SPI_IP_Addr);
            }                

            return ret;
        }

        /// <summary>
        /// 此為關閉SPI port C#, check error code範例
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int SPIClose(int index)
        {
            if (index < 0 || index > 8)
                return -1;

            var SPI_IP_Addr = _Frm.getSPI_IP_Addr(index);
            var dut_Promira = _Frm.getSPIHandle();
            var dut_Cheetah = _Frm.getCheetahSPIHandle();

            Boolean promira_not_cheetah = this._Frm.SPI_Promira_not_Cheetah(SPI_IP_Addr);

            int ret = -1;

            if (promira_not_cheetah == true)
            {
                // CLOSE takes no address; only the handle picked by adapter type for this slot is
                // closed.
                ret = dut_Promira[index].CLOSE();
            }
            else
            {
                ret = dut_Cheetah[index].CLOSE();
            }

            return ret;
        }

        /// <summary>
        /// 此為SPI寫入C#介面(Write without vifty), check error code範例
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int SPIWriteFile(int index)
        {
            if (index < 0 || index > 8)
                return -1;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            var SPI_BIN_PATH = _Frm.getSPI_BIN_PATH();
            var SPI_IP_Addr = _Frm.getSPI_IP_Addr(index);
            var dut_Promira = _Frm.getSPIHandle();
            var dut_Cheetah = _Frm.getCheetahSPIHandle();

            Boolean promira_not_cheetah = this._Frm.SPI_Promira_not_Cheetah(SPI_IP_Addr);

            int Ret = -1;

            if (promira_not_cheetah == true)
            {
                // The binary path comes from the form and is the same for every slot; only the
                // handle differs.
                Ret = dut_Promira[index].WriteFileIntoSPI(SPI_BIN_PATH);
            }
            else
            {
                Ret = dut_Cheetah[index].WriteFileIntoSPI(SPI_BIN_PATH);
            }
            sw.Stop();
            // ElapsedMilliseconds is an integer, so dividing by 1000d gives seconds at millisecond
            // resolution, for example 2500 ms prints 2.5.
            double ConsumeTime = sw.ElapsedMilliseconds / 1000d;
            Console.WriteLine("SPIWriteFile_Cosume sec:{0}", ConsumeTime);

            return Ret;
        }

        /// <summary>
        /// 此為SPI讀取C#範例(若有讀出差異，... please set debug breakpoint inside)，另有回傳讀出資料, check error code範例
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int SPIReadData(int index)
        {
            if (index < 0 || index > 8)
                return -1;

            Stopwatch sw = new Stopwatch();

            var SPI_BIN_PATH = _Frm.getSPI_BIN_PATH();
            var SPI_IP_Addr = _Frm.getSPI_IP_Addr(index);
            var dut_Promira = _Frm.getSPIHandle();
            var dut_Cheetah = _Frm.getCheetahSPIHandle();
            int Ret = -1;

            Boolean promira_not_cheetah = this._Frm.SPI_Promira_not_Cheetah(SPI_IP_Addr);

                // Timing starts after the form lookups, so the printed time covers only the device
                // read and compare.
                sw.Start();

                if (promira_not_cheetah == true)
                {
                    // The buffers and lengths are passed by ref, so the called method can fill or
                    // replace them and set the lengths; read data ends up in the static fields,
                    // not in the return value.
                    Ret = dut_Promira[index].ReadSPIDataAndCompare(SPI_BIN_PATH, ref dataReaded, ref dataReaded_Length, ref dataFile, ref dataFile_Length);
                }
                else
                {
                    Ret = dut_Cheetah[index].ReadSPIDataAndCompare(SPI_BIN_PATH, ref dataReaded, ref dataReaded_Length, ref dataFile, ref dataFile_Length);
                }

                sw.Stop();
                double ConsumeTime = sw.ElapsedMilliseconds / 1000d;
                Console.WriteLine("SPIReadData_Cosume sec:{0}", ConsumeTime);
            

            return Ret;
        }


        private FlashFrm _Frm;

        /// <summary>
        /// Each buffer holds 524288000 bytes and is allocated once as a static, shared by every
        /// instance and every read on any slot.
        /// </summary>
        static byte[] dataReaded = new byte[524288000];
        static int dataReaded_Length;

        static byte[] dataFile = new byte[524288000];
        static int dataFile_Length;
    }
}
