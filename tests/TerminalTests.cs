/*
 * Exercises frmTerminal through its buttons, text boxes, private fields and handlers, all reached
 * by name through reflection, against a board process that is started once for the fixture and
 * serves a device path. Each test gets a new, shown window; teardown stops the port if it is still
 * open and closes the window. Answers that arrive on the port are awaited with WaitFor, which
 * keeps pumping window messages until a condition holds or five seconds pass. Answer must arm its
 * timer before the click that opens a file dialog, because the dialog blocks that click until it
 * is closed. Feed skips the port and hands bytes straight to receiveTask, so frame parsing can be
 * checked without the board.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace SerialPortTerminal.Tests
    {
    // What the terminal does, driven through its window against the board stand-in
    // (stubs/board), with stubs/ptyline.so preloaded.
    [TestFixture]
    public class TerminalTests
        {
        // A /dev/ttyUSB* name, so the machine's port list holds it.
        private const string boardPath = "/dev/ttyUSB8";
        /// <summary>
        /// Every private field and method that the helpers look up is an instance member, so one
        /// set of flags serves them all.
        /// </summary>
        private const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        // What Start turns on and Stop turns off; Pause turns off the first three.
        private static readonly string[] sendControls = { "textBoxSendCommand", "buttonSend", "buttonSendFile", "buttonPause", "buttonReset" };
        private Process board;
        /// <summary>
        /// Each run gets its own folder name, and StopBoard deletes the folder with everything the
        /// tests wrote into it.
        /// </summary>
        private string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private frmTerminal form;

        [TestFixtureSetUp]
        public void StartBoard()
            {
            Directory.CreateDirectory(temp);
            // The board program is found two folders above the test assembly's base directory.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../stubs/board");
            board = Process.Start(new ProcessStartInfo(exe, boardPath) { UseShellExecute = false });
            // Tests may only open the port once the board has created its device path; if that
            // takes more than five seconds, setup fails.
            WaitFor(() => File.Exists(boardPath));
            }

        [TestFixtureTearDown]
        public void StopBoard()
            {
            // Kill gives the board no chance to remove its device path, so the path is deleted
            // here.
            board.Kill();
            File.Delete(boardPath);
            Directory.Delete(temp, true);
            }

        [SetUp]
        public void OpenForm()
            {
            form = new frmTerminal();
            // The window is shown because PerformClick only raises Click on a button that can be
            // selected, which needs a visible and enabled control.
            form.Show();
            }

        [TearDown]
        public void CloseForm()
            {
            // Clicking Start while the port is open stops it, so the next test can open the port
            // again.
            if (((SerialPort)Field("comport")).IsOpen)
                Click("buttonStart");
            // Some tests close the window themselves, and a disposed window must not be closed
            // again.
            if (!form.IsDisposed)
                form.Close();
            }

        [Test]
        public void StartOpensWindowWithPortsAndSavedPort()
            {
            // The window from OpenForm is dropped, and the one that Main builds is checked in its
            // place.
            form.Close();
            object settings = Settings();
            settings.GetType().GetProperty("PortName").SetValue(settings, boardPath, null);
            EventHandler close = null;
            // The handler removes itself first so it runs only once. It closes the window that
            // Main shows, which ends Application.Run and lets Invoke return.
            close = delegate
                {
                Application.Idle -= close;
                form = (frmTerminal)Application.OpenForms[0];
                form.Close();
                };
            Application.Idle += close;
            typeof(frmTerminal).Assembly.EntryPoint.Invoke(null, null);
            Assert.AreEqual("LanvaRioTerm", form.Text);
            // The port list must match the machine's ports in the same order.
            CollectionAssert.AreEqual(SerialPort.GetPortNames(), ((ComboBox)Ctl("comboBoxComPort")).Items);
            Assert.AreEqual(boardPath, Ctl("comboBoxComPort").Text);
            Assert.AreEqual("&Start", Ctl("buttonStart").Text);
            Assert.IsFalse(Ctl("buttonSend").Enabled);

            // A saved port that is no longer listed gives the first one.
            settings.GetType().GetProperty("PortName").SetValue(settings, "/dev/gone", null);
            // This window is never shown, so only its constructor can choose the selected port.
            form = new frmTerminal();
            Assert.AreEqual(0, ((ComboBox)Ctl("comboBoxComPort")).SelectedIndex);
            }

        [Test]
        public void StartAndStopThePort()
            {
            // The text set here must be gone once Start has run.
            Ctl("textBoxTerminal").Text = "old";
            Start();
            SerialPort port = (SerialPort)Field("comport");
            Assert.IsTrue(port.IsOpen);
            Assert.AreEqual(28800, port.BaudRate);
            Assert.AreEqual("", Ctl("textBoxTerminal").Text);
            Assert.AreEqual("&Stop", Ctl("buttonStart").Text);
            Assert.IsFalse(Ctl("groupBoxComPort").Enabled);
            Assert.IsFalse(Ctl("buttonLogFile").Enabled);
            foreach (string name in sendControls)
                Assert.IsTrue(Ctl(name).Enabled, name);

            // A state left over from an unfinished frame must go back to 0 when the port stops.
            SetField("state", 30);
            Click("buttonStart");
            Assert.IsFalse(port.IsOpen);
            Assert.AreEqual(0, Field("state"));
            Assert.AreEqual("&Start", Ctl("buttonStart").Text);
            Assert.IsTrue(Ctl("groupBoxComPort").Enabled);
            Assert.IsTrue(Ctl("buttonLogFile").Enabled);
            foreach (string name in sendControls)
                Assert.IsFalse(Ctl(name).Enabled, name);
            }

        [Test]
        public void ShowsTheBoardsText()
            {
            // The board escapes '~' and returns the frame bytes of the command as text.
            Start();
            Send("\u0005\u0003Q~");
            WaitFor(() => Ctl("textBoxTerminal").Text == "<0x05><0x03>Q~\r\n");
            // One received byte is dropped for each byte sent, so none is left to drop.
            WaitFor(() => (int)Field("sendcount") == 0);
            }

        [Test]
        public void SendACommand()
            {
            // The receive thread leaves the controls to the window's own thread.
            bool crossThread = false;
            // The |= keeps the flag true once any change of Enabled has happened off the window's
            // thread.
            Ctl("buttonSend").EnabledChanged += delegate { crossThread |= form.InvokeRequired; };
            Start();
            Send("AB");
            WaitFor(() => Ctl("textBoxTerminal").Text == "AB\r\n");
            // The box is cleared and Send is enabled again once the answer has been shown.
            Assert.AreEqual("", Ctl("textBoxSendCommand").Text);
            Assert.IsTrue(Ctl("buttonSend").Enabled);
            Assert.IsFalse(crossThread);

            // An empty box sends only '\r', and the board answers an empty line.
            Send("");
            WaitFor(() => Ctl("textBoxTerminal").Text == "AB\r\n\r\n");
            }

        [Test]
        public void SendACommandFile()
            {
            string file = TempFile(".jcf", "one\ntwo\n");
            Start();
            Answer(file);
            Click("buttonSendFile");
            // Both lines must be answered and fprun must be false, which shows that the whole file
            // was sent.
            WaitFor(() => Ctl("textBoxTerminal").Text == "one\r\ntwo\r\n" && !(bool)Field("fprun"));
            Assert.IsTrue(Ctl("buttonSendFile").Enabled);
            // A StreamReader returns null for BaseStream once it is closed, so this shows that the
            // command file was released.
            Assert.IsNull(((StreamReader)Field("runfile")).BaseStream);

            // Cancelling the dialog must leave both flags false, so nothing is sent.
            Answer(null);
            Click("buttonSendFile");
            Assert.IsFalse((bool)Field("fprun"));
            Assert.IsFalse((bool)Field("cmd"));
            }

        [Test]
        public void LogToAFile()
            {
            Answer(null);
            Click("buttonLogFile");
            // Cancelling the log dialog leaves logging off.
            Assert.IsFalse((bool)Field("fplog"));

            string log = TempFile(".log", null);
            Answer(log);
            Click("buttonLogFile");
            Assert.IsFalse(Ctl("buttonLogFile").Enabled);
            Start();
            Send("AB");
            WaitFor(() => Ctl("textBoxTerminal").Text == "AB\r\n");
            Answer(TempFile(".jcf", "one\n"));
            Click("buttonSendFile");
            WaitFor(() => Ctl("textBoxTerminal").Text == "AB\r\none\r\n");
            // The window still holds the log open for writing, so it is read here with
            // FileShare.ReadWrite.
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.AreEqual("\r\nTransmitted: AB\r\nAB\r\n\r\nTransmitted: one\r\n\r\nClosed file\r\none\r\n", reader.ReadToEnd());
            }

        [Test]
        public void PauseAndContinue()
            {
            Start();
            Click("buttonPause");
            Assert.AreEqual("&Continue", Ctl("buttonPause").Text);
            // The first three entries in sendControls are the command box, Send and Send File.
            for (int i = 0; i < 3; i++)
                Assert.IsFalse(Ctl(sendControls[i]).Enabled, sendControls[i]);
            Click("buttonPause");
            Assert.AreEqual("&Pause", Ctl("buttonPause").Text);
            for (int i = 0; i < 3; i++)
                Assert.IsTrue(Ctl(sendControls[i]).Enabled, sendControls[i]);

            // A command sent just before the pause waits: the board's requests get 0x13.
            Click("buttonPause");
            Ctl("textBoxSendCommand").Text = "AB";
            // Send is disabled while paused, so PerformClick would do nothing; the handler is
            // called directly instead.
            Call("buttonSend_Click", null, null);
            DateTime end = DateTime.Now.AddMilliseconds(300);
            // Messages are pumped for the full 300 ms without a condition, so that a wrong send
            // would have time to show up.
            while (DateTime.Now < end)
                Application.DoEvents();
            Assert.AreEqual(0, Field("index"));
            Assert.AreEqual("", Ctl("textBoxTerminal").Text);

            // Continuing must release the held command without sending it again.
            Click("buttonPause");
            WaitFor(() => Ctl("textBoxTerminal").Text == "AB\r\n");

            // A frame that arrives while paused is parsed but not shown.
            Click("buttonPause");
            // The port is stopped after pausing, so only the bytes that Feed passes to receiveTask
            // reach the parser.
            Click("buttonStart");
            Feed(0x05, 0x03, 'X', '~');
            // The closing '~' returns the parser to state 0 even though nothing is shown.
            Assert.AreEqual(0, Field("state"));
            Assert.AreEqual("AB\r\n", Ctl("textBoxTerminal").Text);
            }

        [Test]
        public void Reset()
            {
            Start();
            Ctl("textBoxTerminal").Text = "old";
            // A nonzero state stands for an unfinished frame, which Reset must drop.
            SetField("state", 30);
            Click("buttonReset");
            Assert.AreEqual(0, Field("state"));
            Assert.AreEqual("", Ctl("textBoxTerminal").Text);
            Assert.IsFalse(((SerialPort)Field("comport")).DtrEnable);
            }

        [Test]
        public void Clear()
            {
            Ctl("textBoxTerminal").Text = "old";
            Click("buttonClear");
            Assert.AreEqual("", Ctl("textBoxTerminal").Text);
            }

        [Test]
        public void CloseSavesThePortAndClosesFiles()
            {
            // A new unique name each run means a value saved by an earlier run cannot pass the
            // check.
            string name = "/dev/saved" + Guid.NewGuid().ToString("N");
            Answer(TempFile(".log", null));
            Click("buttonLogFile");
            // The port is closed, so Send File is off; its handler opens the file all the same.
            Answer(TempFile(".jcf", "one\n"));
            // Send File is disabled while the port is closed, so PerformClick would do nothing;
            // the handler is called directly.
            Call("buttonSendFile_Click", null, null);
            Ctl("comboBoxComPort").Text = name;
            form.Close();
            Assert.IsNull(((StreamWriter)Field("logfile")).BaseStream);
            Assert.IsNull(((StreamReader)Field("runfile")).BaseStream);
            object settings = Settings();
            // Reload reads the stored settings again, so the check shows that the port name was
            // saved and not only set in memory.
            settings.GetType().GetMethod("Reload").Invoke(settings, null);
            Assert.AreEqual(name, settings.GetType().GetProperty("PortName").GetValue(settings, null));
            }

        [Test]
        public void FrameRules()
            {
            // Shown when the '~' arrives: escaped bytes, '\n' as a line break, others as <0xHH>.
            Feed(0x05, 0x03, 'a', 0x7F, 0x2A, 0x1B, 0x7F, 0x5F);
            Assert.AreEqual("", Ctl("textBoxTerminal").Text);
            Feed('~');
            Assert.AreEqual("a\r\n<0x1B><0x7F>", Ctl("textBoxTerminal").Text);

            // 0x0F and 0x05 0x05 each skip one byte; 0x05 and another byte opens nothing.
            Feed(0x0F, 0x05, 0x03, 'x', '~');
            // The first two 0x05 bytes drop the third, so 'y' is never shown either.
            Feed(0x05, 0x05, 0x05, 0x03, 'y', '~');
            // 0x05 0x07 opens no frame, but the 0x05 0x03 that follows does, so 'z' is appended.
            Feed(0x05, 0x07, 0x05, 0x03, 'z', '~');
            Assert.AreEqual("a\r\n<0x1B><0x7F>z", Ctl("textBoxTerminal").Text);
            }

        private Control Ctl(string name)
            {
            return (Control)Field(name);
            }

        private void Click(string name)
            {
            ((Button)Ctl(name)).PerformClick();
            }

        private object Field(string name)
            {
            // An unknown name makes GetField return null, so a misspelled field fails here with a
            // NullReferenceException.
            return typeof(frmTerminal).GetField(name, hidden).GetValue(form);
            }

        private void SetField(string name, object value)
            {
            typeof(frmTerminal).GetField(name, hidden).SetValue(form, value);
            }

        private void Call(string method, params object[] args)
            {
            // Handlers take their usual sender and event arguments; receiveTask takes a single
            // char.
            typeof(frmTerminal).GetMethod(method, hidden).Invoke(form, args);
            }

        private static object Settings()
            {
            // The settings type is looked up by name in the application's assembly, and its
            // Default instance is returned.
            Type type = typeof(frmTerminal).Assembly.GetType("SerialPortTerminal.Properties.Settings");
            return type.GetProperty("Default").GetValue(null, null);
            }

        private void Feed(params int[] bytes)
            {
            // Each byte goes to receiveTask on the test's thread, in order; the board sees none of
            // them.
            foreach (int b in bytes)
                Call("receiveTask", (char)b);
            // A single DoEvents after the last byte lets pending window messages run before the
            // test checks the text.
            Application.DoEvents();
            }

        private void Start()
            {
            Ctl("comboBoxComPort").Text = boardPath;
            Click("buttonStart");
            }

        private void Send(string command)
            {
            Ctl("textBoxSendCommand").Text = command;
            Click("buttonSend");
            }

        private string TempFile(string extension, string text)
            {
            string file = Path.Combine(temp, Guid.NewGuid().ToString("N") + extension);
            if (text != null)
                File.WriteAllText(file, text);
            return file;
            }

        // Answers the next file dialog with a file name as a user would, or cancels it when null.
        private static void Answer(string file)
            {
            // A Windows Forms timer ticks on the window's thread, and the modal loop of the file
            // dialog keeps pumping its messages.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
                {
                Form dialog = null;
                foreach (Form open in Application.OpenForms)
                    if (open.Modal)
                        dialog = open;
                // Until a modal dialog is open, the tick does nothing and the timer tries again 50
                // ms later.
                if (dialog == null)
                    return;
                // The timer is disposed before it acts, so each Answer answers only one dialog.
                timer.Dispose();
                ComboBox name = null;
                Button ok = null, cancel = null;
                foreach (Control c in dialog.Controls)
                    {
                    // Only controls of exactly type ComboBox count, and the topmost one is taken
                    // as the file name box.
                    if (c.GetType() == typeof(ComboBox) && (name == null || c.Top < name.Top))
                        name = (ComboBox)c;
                    else if (c is Button && c.Text == "Cancel")
                        cancel = (Button)c;
                    else if (c is Button && (c.Text == "Open" || c.Text == "Save"))
                        ok = (Button)c;
                    }
                if (file == null)
                    cancel.PerformClick();
                else
                    {
                    name.Text = file;
                    ok.PerformClick();
                    }
                };
            timer.Start();
            }

        private static void WaitFor(Func<bool> done)
            {
            DateTime end = DateTime.Now.AddSeconds(5);
            // done is polled every 5 ms while messages are pumped, for at most five seconds.
            while (!done() && DateTime.Now < end)
                {
                Application.DoEvents();
                Thread.Sleep(5);
                }
            // done is checked once more, so a timeout fails the test right here.
            Assert.IsTrue(done());
            }
        }
    }
