/*
 * Drives a real Form1 over a loopback socket, with the test acting as the peer. The fixture writes
 * a four-case test folder, runs the form on its own STA thread and accepts the form's connection.
 * Tests then click controls through Invoke, read the steps sent and answer them with success or
 * fail codes. They check node colors, progress text and console output. All tests share one form
 * and one connection, so tests that change the loop count, the window state or the receive handler
 * restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TestGwd;
using Xunit;

/// <summary>
/// One Form1 for all tests, as in the program: its Load registers the status listener once.
/// The test is the peer, on a loopback listener.
/// </summary>
public class FormFixture : IDisposable
{
    /// <summary>
    /// A.xml holds the first two steps, B.xml the third and C.xml the fourth, so a full run is
    /// expected to send them in this order.
    /// </summary>
    public static readonly string[] STEPS = { "<step n=\"a1\" />", "<step n=\"a2\" />", "<step n=\"b1\" />", "<step n=\"c1\" />" };

    public Form1 form;
    public Socket peer;
    /// <summary>
    /// Collects all console output; the count and Contains checks search it, and it keeps growing
    /// across tests.
    /// </summary>
    public StringWriter output = new StringWriter();

    public FormFixture()
    {
        // The test host's domain base lacks the trailing separator that the program's own has.
        AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
        setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar;
        // Form1 reads the "test" folder two levels above the executable's folder.
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "test");
        Directory.CreateDirectory(Path.Combine(dir, "Group"));
        File.WriteAllText(Path.Combine(dir, "meta.xml"),
            "<meta><group name=\"Group\"><item name=\"A.xml\"/><item name=\"B.xml\"/></group><item name=\"C.xml\"/></meta>");
        File.WriteAllText(Path.Combine(dir, "Group", "A.xml"), "<steps>\n" + STEPS[0] + "\n\n" + STEPS[1] + "\n</steps>");
        File.WriteAllText(Path.Combine(dir, "Group", "B.xml"), "<steps>" + STEPS[2] + "</steps>");
        File.WriteAllText(Path.Combine(dir, "C.xml"), "<steps>" + STEPS[3] + "</steps>");
        // TextWriter.Synchronized lets the test thread, the UI thread and any other writer share
        // one StringWriter.
        Console.SetOut(TextWriter.Synchronized(output));

        // Port 0 lets the system pick a free port, which is passed to the form through
        // Program.serverPortNum before the form exists.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Program.serverPortNum = ((IPEndPoint)listener.LocalEndpoint).Port;
        ManualResetEvent shown = new ManualResetEvent(false);
        // The form needs an STA thread with its own message loop. Shown signals that the window is
        // up, and IsBackground keeps this thread from holding the process open.
        Thread ui = new Thread(() =>
        {
            form = new Form1();
            form.Shown += (s, e) => shown.Set();
            Application.Run(form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        // Blocks until the form connects. Stopping the listener afterwards means only this one
        // connection is served.
        peer = listener.AcceptSocket();
        listener.Stop();
        Assert.True(shown.WaitOne(20000));
        // Later reads fail after 12 s of silence instead of hanging. This exceeds the 11 s poll in
        // the timeout test.
        peer.ReceiveTimeout = 12000;
    }

    public T control<T>(string name) where T : Control
    {
        // Controls[name] searches only top-level controls by Name.
        return (T)form.Controls[name];
    }

    public List<TreeNode> nodes()
    {
        List<TreeNode> all = new List<TreeNode>();
        // Flattens two levels, each root followed by its direct children, so the fixture tree
        // reads Group, A.xml, B.xml, C.xml.
        foreach (TreeNode node in control<TreeView>("treeViewTCs").Nodes)
            all.AddRange(new[] { node }.Concat(node.Nodes.Cast<TreeNode>()));
        return all;
    }

    public void ui(Action action)
    {
        // Invoke runs the action synchronously on the form's UI thread, where WinForms requires
        // control access.
        form.Invoke(action);
    }

    public void send(int code)
    {
        TestGwdCommand command = new TestGwdCommand(peer);
        command.setCommand(code);
        command.write();
    }

    internal TestGwdCommand receive()
    {
        // Reads exactly one command: the header first, then as many data bytes as its length field
        // at offset 4 gives. The pool then parses the joined bytes.
        byte[] header = read(new byte[TestGwdCommand.HEADER_SIZE]);
        byte[] data = read(new byte[BitConverter.ToInt32(header, 4)]);
        byte[] all = header.Concat(data).ToArray();
        return new TestGwdCommandPool(all, all.Length).getNextCommand();
    }

    byte[] read(byte[] buffer)
    {
        // Receive may return fewer bytes than asked, so the loop repeats until the buffer is full.
        for (int done = 0; done < buffer.Length; )
            done += peer.Receive(buffer, done, buffer.Length - done, SocketFlags.None);
        return buffer;
    }

    /// <summary>
    /// Receives count steps, answers each with success, and returns their XML.
    /// </summary>
    public List<string> answerSteps(int count)
    {
        List<string> steps = new List<string>();
        for (int i = 0; i < count; i++)
        {
            TestGwdCommand command = receive();
            Assert.Equal(TestGwdCommand.CMD_REQ_STEP, command.getCommand());
            steps.Add(Encoding.UTF8.GetString(command.getData()));
            // Each step is answered before the next is read, matching the one-reply-per-step
            // exchange the form is expected to keep.
            send(TestGwdCommand.CMD_RES_SUCCESS);
        }
        return steps;
    }

    public bool quiet()
    {
        // The timeout is in microseconds, 0.7 s. It returns true when nothing arrived, showing the
        // form sent no further command.
        return !peer.Poll(700000, SelectMode.SelectRead);
    }

    public void waitFor(Func<bool> condition)
    {
        // Retries every 100 ms for up to 100 tries, about 10 s, and then asserts so that a
        // condition still false fails the test.
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    /// <summary>
    /// The last case turning blue with its plain name ends a run.
    /// </summary>
    public void waitRunEnd()
    {
        TreeNode last = nodes().Last();
        // FromArgb is compared rather than Color.Blue, because Color equality also compares the
        // known-color name.
        waitFor(() => last.ForeColor == Color.FromArgb(0, 0, 255) && last.Text == "C.xml");
        Thread.Sleep(200);
    }

    public void Dispose()
    {
        // Closing through Invoke ends Application.Run on the UI thread before the socket is
        // closed.
        ui(() => form.Close());
        peer.Close();
    }
}

public class Form1Tests : IClassFixture<FormFixture>
{
    FormFixture f;

    public Form1Tests(FormFixture fixture)
    {
        f = fixture;
    }

    void start()
    {
        // PerformClick has to run on the UI thread, hence ui().
        f.ui(() => f.control<Button>("btnStart").PerformClick());
    }

    int count(string text)
    {
        string all = f.output.ToString();
        // Counts occurrences from the removed length. For example, two "Stop play : Cancel" (18
        // chars) remove 36 chars, giving 2. Tests compare counts before and after because output
        // accumulates.
        return (all.Length - all.Replace(text, "").Length) / text.Length;
    }

    [Fact]
    public void StartShowsEveryCaseTickedAndConnects()
    {
        Assert.Equal(new[] { "Group", "A.xml", "B.xml", "C.xml" }, f.nodes().Select(n => n.Text));
        // Both the tree check box and the item's own flag must be set, so view and model agree.
        Assert.All(f.nodes(), n => Assert.True(n.Checked && ((TestCaseItem)n.Tag).getSelect()));
        Assert.Contains("Connected to " + Program.serverPortNum, f.output.ToString());
    }

    [Fact]
    public void TickSpreadsDownAndUp()
    {
        List<TreeNode> n = f.nodes();
        // The private handler is called directly with ByMouse, to mimic a user's tick rather than
        // the Unknown action a Checked value set in code raises.
        MethodInfo afterCheck = typeof(Form1).GetMethod("treeViewTCs_AfterCheck", BindingFlags.NonPublic | BindingFlags.Instance);
        Action<int, bool> tick = (i, value) => f.ui(() =>
        {
            n[i].Checked = value;
            afterCheck.Invoke(f.form, new object[] { null, new TreeViewEventArgs(n[i], TreeViewAction.ByMouse) });
        });
        Func<int, bool> selected = i => n[i].Checked && ((TestCaseItem)n[i].Tag).getSelect();

        // Indexes 0 to 3 are Group, A, B, C. Unticking Group clears A and B. Ticking A alone ticks
        // Group but not B. Group stays ticked while B is, and clears once neither child is.
        // Re-ticking Group selects all.
        tick(0, false);
        Assert.False(selected(0) || selected(1) || selected(2));
        tick(1, true);
        Assert.True(selected(0) && selected(1));
        Assert.False(selected(2));
        tick(2, true);
        tick(1, false);
        Assert.True(selected(0));
        tick(2, false);
        Assert.False(selected(0));
        tick(0, true);
        Assert.True(n.All(node => selected(n.IndexOf(node))));
    }

    [Fact]
    public void RunSendsEveryStepInOrderAndTurnsCasesBlue()
    {
        Label progress = f.control<Label>("labelProgress");
        bool offUiThread = false;
        // Records whether any progress label change came from a thread other than the UI thread.
        EventHandler changed = (s, e) => offUiThread |= progress.InvokeRequired;
        // Colors are reset so the blue check proves this run set them.
        f.ui(() => f.nodes().ForEach(n => n.ForeColor = Color.Empty));
        progress.TextChanged += changed;
        start();
        // A second Start during the run is ignored.
        start();
        Assert.Equal(FormFixture.STEPS, f.answerSteps(4));
        f.waitRunEnd();
        progress.TextChanged -= changed;
        Assert.All(f.nodes(), n => Assert.Equal(Color.FromArgb(0, 0, 255), n.ForeColor));
        Assert.Equal("Progress : 100 %", progress.Text);
        Assert.False(offUiThread);
        // No fifth step follows, so the second click started no second run.
        Assert.True(f.quiet());
    }

    [Fact]
    public void StepWithoutReplyTimesOutAndLateRepliesAnswerNoLaterStep()
    {
        int timeouts = count("Stop play : Timeout");
        f.ui(() => f.nodes().ForEach(n => n.ForeColor = Color.Empty));
        start();
        Assert.Equal(TestGwdCommand.CMD_REQ_STEP, f.receive().getCommand());
        // Eleven seconds pass with nothing from the form: no next step is sent while the reply is
        // outstanding.
        Assert.False(f.peer.Poll(11000000, SelectMode.SelectRead));
        f.waitFor(() => count("Stop play : Timeout") == timeouts + 1);
        // A.xml, left unanswered, keeps its reset color.
        Assert.Equal(Color.Empty, f.nodes()[1].ForeColor);

        // Two late successes arrive for the timed-out step before the next run starts.
        f.send(TestGwdCommand.CMD_RES_SUCCESS);
        f.send(TestGwdCommand.CMD_RES_SUCCESS);
        Thread.Sleep(500);
        start();
        Assert.Equal(TestGwdCommand.CMD_REQ_STEP, f.receive().getCommand());
        // Only one step is sent, so the late replies were not taken as answers to the new run's
        // first step.
        Assert.True(f.quiet());
        f.send(TestGwdCommand.CMD_RES_SUCCESS);
        Assert.Equal(FormFixture.STEPS.Skip(1), f.answerSteps(3));
        f.waitRunEnd();
    }

    [Fact]
    public void ClosedConnectionEndsReceiving()
    {
        // Reflection reaches the private callback so the test can wrap it here and restore it in
        // finally.
        FieldInfo field = typeof(Form1).GetField("commandReceiveHandler", BindingFlags.NonPublic | BindingFlags.Instance);
        AsyncCallback handler = (AsyncCallback)field.GetValue(f.form);
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socket.Connect(listener.LocalEndpoint);
        // Accepting and at once closing the server side gives a connection whose read ends with 0
        // bytes.
        listener.AcceptSocket().Close();
        listener.Stop();
        AsyncObject work = new AsyncObject(1024);
        work.WorkingSocket = socket;
        int receives = 0;
        // Counts the form's receives on this connection; the form re-arms through the field.
        field.SetValue(f.form, new AsyncCallback(ar =>
        {
            if (ar.AsyncState == work)
                receives++;
            handler(ar);
        }));
        try
        {
            // The test arms this receive with its own AsyncObject as state, so only callbacks for
            // this socket match work.
            socket.BeginReceive(work.Buffer, 0, work.Buffer.Length, SocketFlags.None, (AsyncCallback)field.GetValue(f.form), work);
            f.waitFor(() => receives > 0);
            Thread.Sleep(500);
            // Exactly one call: after the 0-byte receive, no further receive may be armed on the
            // closed connection.
            Assert.Equal(1, receives);
        }
        finally
        {
            field.SetValue(f.form, handler);
            socket.Close();
        }
    }

    [Fact]
    public void FailReplyStopsTheRunAndTurnsTheCaseRed()
    {
        int cancels = count("Stop play : Cancel");
        start();
        f.answerSteps(1);
        Assert.Equal(TestGwdCommand.CMD_REQ_STEP, f.receive().getCommand());
        f.send(TestGwdCommand.CMD_RES_FAIL);
        Assert.True(f.quiet());
        f.waitFor(() => count("Stop play : Cancel") == cancels + 1);
        // A.xml, the case holding the failed step, must turn red.
        Assert.Equal(Color.FromArgb(255, 0, 0), f.nodes()[1].ForeColor);
        Assert.Contains("TC failed : Group - A.xml at line 4", f.output.ToString());
    }

    [Fact]
    public void LoopCountRepeatsTheSteps()
    {
        // A loop count of 2 runs all four steps twice. The finally block sets it back to 1 for the
        // other tests.
        f.ui(() => f.control<NumericUpDown>("comboLoop").Value = 2);
        try
        {
            start();
            Assert.Equal(FormFixture.STEPS.Concat(FormFixture.STEPS), f.answerSteps(8));
            f.waitRunEnd();
            Assert.True(f.quiet());
        }
        finally
        {
            f.ui(() => f.control<NumericUpDown>("comboLoop").Value = 1);
        }
    }

    [Fact]
    public void FastToggleSendsTheSpeed()
    {
        foreach (string speed in new[] { "normal", "fast" })
        {
            // Each toggle is expected to send one speed command whose data is the text normal or
            // fast.
            f.ui(() => f.control<CheckBox>("checkFast").Checked = speed == "fast");
            TestGwdCommand command = f.receive();
            Assert.Equal(TestGwdCommand.CMD_REQ_SPEED, command.getCommand());
            Assert.Equal(speed, Encoding.UTF8.GetString(command.getData()));
        }
    }

    [Fact]
    public void StopCancelsAfterTheCurrentStep()
    {
        int cancels = count("Stop play : Cancel");
        start();
        Assert.Equal(TestGwdCommand.CMD_REQ_STEP, f.receive().getCommand());
        // Stop is clicked while step a1 is pending. Its success reply then completes that step,
        // but no further step may be sent.
        f.ui(() => f.control<Button>("btnStop").PerformClick());
        f.send(TestGwdCommand.CMD_RES_SUCCESS);
        Assert.True(f.quiet());
        f.waitFor(() => count("Stop play : Cancel") == cancels + 1);
    }

    [Fact]
    public void PeerDrivenModeRunsMinimizedAndAsksToExit()
    {
        int minimized = count("minimized");
        try
        {
            // Throws on a control changed off the UI thread, while the minimize is handled.
            Control.CheckForIllegalCrossThreadCalls = true;
            // The minimize from the peer must be handled and print "minimized" while cross-thread
            // checks are on.
            f.send(TestGwdCommand.CMD_REQ_MINIMIZE);
            f.waitFor(() => count("minimized") == minimized + 1);
            Control.CheckForIllegalCrossThreadCalls = false;
            // A start from the peer must send all four steps and then ask the peer to exit.
            f.send(TestGwdCommand.CMD_REQ_START_TEST);
            // The window manager reports the minimized state a moment later.
            f.waitFor(() => f.form.WindowState == FormWindowState.Minimized);
            Assert.Equal(FormFixture.STEPS, f.answerSteps(4));
            Assert.Equal(TestGwdCommand.CMD_REQ_EXIT, f.receive().getCommand());
        }
        finally
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            // Restores the window so later tests see a normal form.
            f.ui(() => f.form.WindowState = FormWindowState.Normal);
        }
    }
}
