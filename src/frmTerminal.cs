/*
 * Runs a serial terminal window that talks to a device at 28800 baud through a byte-level polling
 * protocol. Received bytes arrive on the port's event thread, or on a polling thread under Mono,
 * and go through port_DataReceived, which drops one incoming byte for every byte this form has
 * written before passing the rest to receiveTask. receiveTask is a state machine: text framed
 * between a 0x05 0x03 header and a '~' is collected in rxbuf, shown through Display and optionally
 * copied to a log file, and each 0x11 byte is answered with 0x12 plus the next command character,
 * or with 0x13 when nothing may be sent. Commands come from the text box (SendData) or line by
 * line from a file (buttonSendFile_Click); both only set up cmdbuf, cmdlen and index, and the
 * actual writing happens in receiveTask. State and file fields are shared by the UI thread and the
 * receive thread, and the receive thread reaches controls only through BeginInvoke.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SerialPortTerminal
    {
    public partial class frmTerminal : Form
        {
        /// <summary>
        /// Position in the receive state machine: 0 waits for a lead byte, 10 and 40 skip one byte,
        /// 20 reads the byte after 0x05, 30 collects frame text and 31 unescapes the byte after
        /// 0x7F; Stop and Reset put it back to 0.
        /// </summary>
        private int state;               // receive state
        private SerialPort comport = new SerialPort();
        private frmLCD lcd = new frmLCD();

        /// <summary>
        /// True while a command is pending; receiveTask clears it once the last command line has
        /// gone out.
        /// </summary>
        private bool cmd;
        private bool pause;
        /// <summary>
        /// While set, logfile is open and receiveTask writes received text and sent commands to it.
        /// </summary>
        private bool fplog;            // command log file flag
        /// <summary>
        /// While set, runfile is open; reaching its end or SaveSettings closes it and clears the
        /// flag.
        /// </summary>
        private bool fprun;            // command run file flag
        /// <summary>
        /// Bytes written but not yet matched by a received byte; port_DataReceived discards one
        /// incoming byte per count before anything reaches receiveTask.
        /// </summary>
        private int sendcount;
        /// <summary>
        /// One-char buffer reused by SendByte for every write.
        /// </summary>
        private char[] combuf = new char[1];

        private StreamWriter logfile;
        private StreamReader runfile;
        /// <summary>
        /// Next character of cmdbuf to send; equal to cmdlen means '\r' is next, and cmdlen + 1
        /// means the command is complete.
        /// </summary>
        private int index;
        private int cmdlen;
        private string cmdstring;
        private char[] cmdbuf;
        /// <summary>
        /// Text of the frame being received; cleared by each byte seen in state 0 and shown when
        /// '~' ends the frame.
        /// </summary>
        private StringBuilder rxbuf = new StringBuilder(256);



        public frmTerminal()
            {
            InitializeComponent();
            // The controls have to exist before the port list is filled, and EnableControls then
            // applies the closed-port layout.
            InitializeControlValues();
            EnableControls();
            
            comport.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
            // Mono's SerialPort never raises DataReceived, so there a thread reads the port instead.
            if (Type.GetType("Mono.Runtime") != null)
                new Thread(PollPort) { IsBackground = true }.Start();
            }
        /// <summary>
        /// Runs until the form is disposed, handing available bytes to port_DataReceived with null
        /// event args and sleeping 5 ms when there is nothing to read, so it does not spin.
        /// </summary>
        private void PollPort()
            {
            while (!IsDisposed)
                {
                // Exceptions raised while the port is still open are not caught here and end the
                // thread.
                try
                    {
                    if (comport.IsOpen && comport.BytesToRead > 0)
                        port_DataReceived(comport, null);
                    else
                        Thread.Sleep(5);
                    }
                // Stop may close the port while its bytes are read.
                catch (Exception) when (!comport.IsOpen)
                    {
                    }
                }
            }
        /// <summary>
        /// Stores the selected port name for the next start, then closes a command file and a log
        /// file if either is open and clears their flags.
        /// </summary>
        private void SaveSettings()
            {
            Properties.Settings.Default.PortName = comboBoxComPort.Text;
            Properties.Settings.Default.Save();
            if (fprun)
                {
                runfile.Close();
                fprun = false;
                }
            if (fplog)
                {
                logfile.Close();
                fplog = false;
                }
            }
        // Set the values of the control  to the known values.
        private void InitializeControlValues()
            {
            // Load Ports
            comboBoxComPort.Items.Clear();
            // Only ports present now are listed; the saved name from an earlier run is chosen only
            // if it is still among them.
            foreach (string s in SerialPort.GetPortNames())
                comboBoxComPort.Items.Add(s);

            // Port
            if (comboBoxComPort.Items.Contains(Properties.Settings.Default.PortName))
                comboBoxComPort.Text = Properties.Settings.Default.PortName;
            else if (comboBoxComPort.Items.Count > 0)
                comboBoxComPort.SelectedIndex = 0;
            else
                {
                // This path runs from the constructor, so with no ports the message appears and
                // the form closes before it is shown.
                MessageBox.Show(this,
                                "There are no COM Ports detected on this computer.\n" +
                                "Please install a COM Port and restart this app.",
                                "No COM Ports Installed",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Close();
                }
            }

        // Enable/disable controls based on whether the port is open
        private void EnableControls()
            {
            // The port choice is locked while open, and the log file button is offered only while
            // closed, so a log has to be chosen before Start.
            groupBoxComPort.Enabled = !comport.IsOpen;

            textBoxSendCommand.Enabled = comport.IsOpen;

            buttonSend.Enabled = comport.IsOpen;
            buttonSendFile.Enabled = comport.IsOpen;
            buttonPause.Enabled = comport.IsOpen;
            buttonLogFile.Enabled = !comport.IsOpen;
            buttonReset.Enabled = comport.IsOpen;

            if (comport.IsOpen)
                buttonStart.Text = "&Stop";
            else
                buttonStart.Text = "&Start";
            }
        /// <summary>
        /// Each written byte raises sendcount so the matching incoming byte is skipped; the char
        /// goes out through the port's Encoding.
        /// </summary>
        private void SendByte(char ch)
            {
            sendcount++;
            combuf[0] = ch;
            comport.Write(combuf, 0, 1);
            }
        /// <summary>
        /// Only queues the text box contents; nothing is written here. Characters go out one per
        /// 0x11 poll in receiveTask, and the send controls stay off until that ends.
        /// </summary>
        private void SendData()
            {
            cmdstring = textBoxSendCommand.Text;
            cmdbuf = textBoxSendCommand.Text.ToCharArray();
            cmdlen = textBoxSendCommand.Text.Length;
            index = 0;
            textBoxSendCommand.Enabled = buttonSend.Enabled = false;
            buttonSendFile.Enabled = false;
            cmd = true;
            }
        // Display text
        public void Display(String msg)
            {
            // BeginInvoke is needed because this is reached from the serial receive thread. It does
            // not block that thread, so closing the port never waits on the UI thread.
            textBoxTerminal.BeginInvoke(new EventHandler(delegate
            {
                textBoxTerminal.AppendText(msg);
                textBoxTerminal.ScrollToCaret();
            }));

            }
        /// <summary>
        /// Appends a received char to rxbuf in printable form: 0x20 to 0x7E as is, '\n' as CRLF for
        /// the text box, anything else as a hex tag. Example: for 0x1B the high nibble 1 gives 0x31
        /// '1', and the low nibble 11 gives 0x3B, which is above 0x39 so 7 is added for 0x42 'B',
        /// appending "&lt;0x1B&gt;". Chars come from ReadByte, so two digits always suffice.
        /// </summary>
        private void DisplayChar(char c)
            {
            int v;

            if ((c >= 0x20) && (c < 0x7F))
                rxbuf.Append(c);
            else if (c == '\n')
                {
                rxbuf.Append('\r');
                rxbuf.Append('\n');
                }
            else
                {
                rxbuf.Append('<');
                rxbuf.Append('0');
                rxbuf.Append('x');
                v = (c >> 4) + 0x30;
                if (v > 0x39) v += 7;
                rxbuf.Append((char)v);
                v = (c & 0xF) + 0x30;
                if (v > 0x39) v += 7;
                rxbuf.Append((char)v);
                rxbuf.Append('>');
                }

            }


        /// <summary>
        /// Handles one received byte per call on the receive thread; the result depends on state
        /// and on cmd, pause, fprun and fplog.
        /// </summary>
        void receiveTask(char ch)
            {
            switch (state)
                {
                case 0:
                    // Each byte in idle state starts a fresh frame buffer, so text from an
                    // unfinished frame is dropped.
                    rxbuf.Length = 0;
                    if (ch == 0x0F)
                        state = 10;
                    else if (ch == 0x05)
                        state = 20;
                    else if (ch == 0x11)
                        {
                        // 0x11 polls for one command character. For "AB" the polls send 0x12 'A',
                        // then 0x12 'B', then 0x12 '\r', after which index is 3 = cmdlen + 1 and
                        // the command counts as sent. Each answer is two bytes, raising sendcount
                        // by 2; with no command or while paused the poll gets 0x13 instead.
                        if (cmd && !pause)
                            {
                            SendByte((char)0x12);
                            if (index == cmdlen)
                                {
                                SendByte('\r');
                                index++;
                                }
                            else if (index == (cmdlen + 1))
                                {
                                SendByte('\n');
                                }
                            else
                                SendByte(cmdbuf[index++]);

                            // On completion the line is logged, then either the next file line is
                            // loaded with index back at 0, to go out on later polls, or cmd is
                            // cleared.
                            if (index == (cmdlen + 1))
                                {
                                // Controls belong to the UI thread; a command file keeps them off.
                                BeginInvoke(new EventHandler(delegate
                                {
                                    textBoxSendCommand.Clear();
                                    buttonSend.Enabled = textBoxSendCommand.Enabled = !fprun;
                                }));
                                if (fplog && !pause)
                                    {
                                    logfile.Write("\r\nTransmitted: ");
                                    logfile.Write(cmdstring);
                                    logfile.Write("\r\n");
                                    logfile.Flush();
                                    }
                                if (fprun && !pause)
                                    {
                                    if (!runfile.EndOfStream)
                                        {
                                        cmdstring = runfile.ReadLine();
                                        cmdbuf = cmdstring.ToCharArray();
                                        cmdlen = cmdbuf.Length;
                                        index = 0;
                                        }
                                    else
                                        {
                                        // At end of file sending stops, and the send controls come
                                        // back on through the UI thread.
                                        runfile.Close();
                                        fprun = false;
                                        cmd = false;
                                        if (fplog && !pause)
                                            {
                                            logfile.Write("\r\nClosed file");
                                            logfile.Write("\r\n");
                                            logfile.Flush();
                                            }
                                        BeginInvoke(new EventHandler(delegate
                                        {
                                            textBoxSendCommand.Enabled = buttonSend.Enabled = true;
                                            buttonSendFile.Enabled = true;
                                        }));
                                        }
                                    }
                                else
                                    cmd = false;
                                }
                            }
                        else
                            SendByte((char)0x13);
                        }
                    break;
                // After 0x0F the following byte is skipped.
                case 10:
                    state = 0;
                    break;
                case 20:
                    // After 0x05, 0x03 opens a text frame, a second 0x05 skips one more byte, and
                    // anything else returns to idle.
                    if (ch == 0x03)
                        state = 30;
                    else if (ch == 0x05)
                        state = 40;
                    else
                        state = 0;
                    break;
                case 30:
                    // 0x7F escapes the next byte, which arrives with bit 0x20 flipped; state 31
                    // flips it back, so an escaped 0x5E becomes 0x7E '~' and is shown rather than
                    // ending the frame.
                    if (ch == 0x7F)
                        {
                        state = 31;
                        }
                    else if (ch == '~')
                        {
                        state = 0;
                        // While paused, the frame's text is dropped instead of shown.
                        if (!pause)
                            {
                            Display(rxbuf.ToString());
                            // Sending stays off while a command is still going out.
                            BeginInvoke(new EventHandler(delegate
                            {
                                textBoxSendCommand.Enabled = buttonSend.Enabled = !cmd;
                                buttonSendFile.Enabled = !cmd;
                            }));
                            }
                        }
                    else
                        {
                        DisplayChar(ch);
                        if (fplog && !pause)
                            {
                            // The log gets CRLF line ends, the same as the display.
                            if (ch == '\n')
                                logfile.Write('\r');
                            logfile.Write(ch);
                            logfile.Flush();
                            }
                        }
                    break;
                case 31:
                    ch ^= (char)0x20;
                    DisplayChar(ch);
                    if (fplog && !pause)
                        {
                        if (ch == '\n')
                            logfile.Write('\r');
                        logfile.Write(ch);
                        logfile.Flush();
                        }
                    state = 30;
                    break;
                case 40:
                    state = 0;
                    break;
                default:
                    state = 0;
                    break;
                }
            }



        private void frmTerminal_Shown(object sender, EventArgs e)
            {
            
            }

        private void frmTerminal_Load(object sender, EventArgs e)
            {
            
            }

        // Handle form closing to save settings
        private void frmTerminal_FormClosing(object sender, FormClosingEventArgs e)
            {
            // The port closes first, so the receive thread no longer writes to the files.
            comport.Close();
            SaveSettings();
            }

        // Handle Start/Stop button click
        private void buttonStart_Click(object sender, EventArgs e)
            {
            // Start or stop reading
            if (comport.IsOpen == false)
                {
                // The port opens at a fixed 28800 baud, and the 0x13 written right after counts in
                // sendcount like any other byte.
                comport.BaudRate = 28800;
                comport.PortName = comboBoxComPort.Text;
                comport.Open();
                SendByte((char)0x13);
                }
            else
                {
                comport.Close();
                // Resetting here makes the next session begin with a fresh frame.
                state = 0;
                }
            EnableControls();
            if (comport.IsOpen)
                {
                // Clear receive window and put focus on send field
                textBoxTerminal.Text = String.Empty;
                textBoxSendCommand.Focus();

                }
            }


        /// <summary>
        /// Reads only the bytes counted on entry; later bytes wait for the next event or poll. e is
        /// not used, so PollPort can pass null.
        /// </summary>
        private void port_DataReceived(object sender, 
                                       SerialDataReceivedEventArgs e)
            {
            int bytes;
            char ch;

            bytes = comport.BytesToRead;
            for ( ; bytes > 0; bytes--) {
                ch = (char)comport.ReadByte();
                // While sendcount is above zero, each incoming byte is dropped, one per byte
                // written.
                if (sendcount == 0)
                    receiveTask(ch);
                else
                    sendcount--;
                }

            }
        private void buttonReset_Click(object sender, EventArgs e)
            {
            // DTR is raised and dropped at once, giving the device a short pulse; receive state
            // and window are cleared in between.
            comport.DtrEnable = true;
            state = 0;
            textBoxTerminal.Text = String.Empty;
            comport.DtrEnable = false;
            
            }

        private void buttonClear_Click(object sender, EventArgs e)
            {
            textBoxTerminal.Text = String.Empty;
            }

        private void buttonLogFile_Click(object sender, EventArgs e)
            {
            SaveFileDialog logfiledlg = new SaveFileDialog();

            logfiledlg.DefaultExt = "*";
            logfiledlg.Filter = "Log File (*.log)|*.log";


            logfiledlg.ShowDialog();

            // A cancelled dialog leaves FileNames empty and changes nothing. An earlier log is
            // closed first, and StreamWriter(path) replaces an existing file.
            if (logfiledlg.FileNames.Length > 0)
                {
                if (fplog)
                    logfile.Close();
                logfile = new StreamWriter(logfiledlg.FileName);
                fplog = true;
                // The button stays off until EnableControls runs on the next Start or Stop.
                buttonLogFile.Enabled = false;
                }

            }


        /// <summary>
        /// Pausing stops command characters going out, since polls get 0x13, and stops showing and
        /// logging received text, but bytes are still read and the state machine keeps moving.
        /// </summary>
        private void buttonPause_Click(object sender, EventArgs e)
            {
            if (!pause)
                {
                buttonPause.Text = "&Continue";
                textBoxSendCommand.Enabled = false;
                buttonSend.Enabled = false;
                buttonSendFile.Enabled = false;
                }
            else
                {
                buttonPause.Text = "&Pause";
                // A command that is still going out keeps sending off.
                textBoxSendCommand.Enabled = !cmd;
                buttonSend.Enabled = !cmd;
                buttonSendFile.Enabled = !cmd;
                }
            pause = !pause;

            }


        private void buttonSendFile_Click(object sender, EventArgs e)
            {
            OpenFileDialog runfiledlg = new OpenFileDialog();

            runfiledlg.DefaultExt = "*";
            runfiledlg.Filter = "Javelin Command File (*.jcf)|*.jcf";

            runfiledlg.ShowDialog();

            if (runfiledlg.FileNames.Length > 0)
                {
                runfile = new StreamReader(runfiledlg.FileName);
                fprun = true;
                textBoxSendCommand.Enabled = buttonSend.Enabled = false;
                buttonSendFile.Enabled = false;
                // An empty file gives an empty line, so cmdlen is 0 and the first poll sends only
                // '\r'.
                cmdstring = runfile.ReadLine() ?? String.Empty;
                cmdbuf = cmdstring.ToCharArray();
                cmdlen = cmdbuf.Length;
                index = 0;
                cmd = true;
                }
            }

        private void buttonSend_Click(object sender, EventArgs e)
            {
            SendData();
            }

        }
    }
