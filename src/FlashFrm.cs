using System.Windows.Forms;

namespace Flash
{
    /// <summary>
    /// Holds, for each slot 0-8, the address of its adapter (a Promira's IP address or a Cheetah's
    /// port number), the BIN file path, and one Promira and one Cheetah adapter per slot.
    /// </summary>
    public partial class FlashFrm : Form
    {
        private const int SlotCount = 9;

        private readonly TextBox[] addressBoxes;
        private readonly PromiraSPI_FILE[] promira = new PromiraSPI_FILE[SlotCount];
        private readonly CheetahSPI_FILE[] cheetah = new CheetahSPI_FILE[SlotCount];

        public FlashFrm()
        {
            InitializeComponent();
            addressBoxes = new TextBox[] { textBoxAddr0, textBoxAddr1, textBoxAddr2, textBoxAddr3, textBoxAddr4, textBoxAddr5, textBoxAddr6, textBoxAddr7, textBoxAddr8 };
            for (int i = 0; i < SlotCount; i++)
            {
                promira[i] = new PromiraSPI_FILE();
                cheetah[i] = new CheetahSPI_FILE();
            }
        }

        public string getSPI_IP_Addr(int index)
        {
            return addressBoxes[index].Text;
        }

        public string getSPI_BIN_PATH()
        {
            return textBoxBinPath.Text;
        }

        public PromiraSPI_FILE[] getSPIHandle()
        {
            return promira;
        }

        public CheetahSPI_FILE[] getCheetahSPIHandle()
        {
            return cheetah;
        }

        /// <summary>
        /// A Cheetah is addressed by its port number, a Promira by its IP address.
        /// </summary>
        public bool SPI_Promira_not_Cheetah(string addr)
        {
            int port;
            return !int.TryParse(addr, out port);
        }

        /// <summary>
        /// The plug-in makes the window once and shows it again on every menu click, so closing
        /// only hides it.
        /// </summary>
        private void FlashFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            e.Cancel = true;
            Hide();
        }
    }
}
