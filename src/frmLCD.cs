using System.Windows.Forms;

namespace SerialPortTerminal
    {
    // The LCD window that frmTerminal creates; nothing shows it yet.
    public class frmLCD : Form
        {
        }
    }
