/*
 * Runs selected test steps against a local server from a Windows form. Form1_Load loads a test
 * tree from a folder, shows it as a checkable tree, opens one TCP connection and starts an
 * asynchronous receive loop. Start, or a start request from the peer, launches a worker thread
 * that walks the selected items `loop` times and sends one step at a time. The worker and the
 * receive callback share the semaphore, isPlaying, currentTc and currentStep: a success reply
 * releases the worker, and a fail reply also clears isPlaying and marks the current case failed.
 * Status changes come back through EventManager and recolour the matching node found through map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace TestGwd
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Carries both the outgoing step requests and the incoming replies. It is still null while
        /// Form1_Load sets checkFast, so that first CheckedChanged sends nothing.
        /// </summary>
        Socket commandSock    = null;

        /// <summary>
        /// Shared by the worker thread, which waits on it, and the receive callback, which releases
        /// it.
        /// </summary>
        Semaphore sema;

        /// <summary>
        /// Kept in a field so each re-armed receive reuses the same delegate.
        /// </summary>
        AsyncCallback commandReceiveHandler;


        /// <summary>
        /// Read by the receive callback so a fail reply can name the case and the XML line of the
        /// step that failed.
        /// </summary>
        TestCaseItem        currentTc       = null;
        TestCaseRoot        rootTc          = new TestCaseRoot();
        XElement            currentStep     = null;
        /// <summary>
        /// stepsTotal and stepsCurrent count within one leaf case for its node label,
        /// stepsAccumulated counts across the whole pass, and stepsTotals is the step count of the
        /// whole tree.
        /// </summary>
        int                 stepsTotal      = 0;
        int                 stepsCurrent    = 0;
        int                 stepsAccumulated = 0;
        int                 stepsTotals     = 0;
        /// <summary>
        /// Set by the worker at the start of a run and cleared by stop(). play checks it after each
        /// reply.
        /// </summary>
        bool                isPlaying       = false;
        Thread              threadPlay      = null;
        /// <summary>
        /// Filled by createTree. It lets play and PropertyChangeListener reach the node of an item
        /// without searching the tree.
        /// </summary>
        Dictionary<TestCaseItem, TreeNode> map = new Dictionary<TestCaseItem, TreeNode>();
        /// <summary>
        /// Mirrors comboLoop. threadRunTc reads it on every pass check, so changing the spinner
        /// during a run changes how many passes remain.
        /// </summary>
        decimal                 loop = 1;

        public Form1()
        {
            InitializeComponent();
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // One run at a time: a Start, or the peer's start request, during a run does nothing.
            if (threadPlay != null && threadPlay.IsAlive)
                return;

            // Progress denominator: the step count of the whole tree, taken before the worker
            // starts.
            stepsTotals = rootTc.getSteps();
            threadPlay = new Thread(threadRunTc);
            threadPlay.Start();
        }

        /// <summary>
        /// Runs on the worker thread. An exception from play, such as a timeout or cancel, breaks
        /// out of every remaining pass, not just the current one.
        /// </summary>
        void threadRunTc()
        {
            isPlaying = true;
            for(int i = 0; i < loop; i++)
            {
                Console.Write(string.Format("Loop {0}/{1}\r\n", i + 1, loop));
                // The percentage restarts on each pass.
                stepsAccumulated = 0;
                try
                {
                    foreach (TestCaseItem item in rootTc.getItems())
                        play(item);
                }
                catch (Exception e)
                {
                    Console.Write("Stop play : " + e.Message + "\r\n");
                    break;
                }
            }
            stop();
            // When the window is minimized, which the peer requests with CMD_REQ_MINIMIZE, the end
            // of a run asks the peer to exit.
            if (WindowState == FormWindowState.Minimized)
            {
                TestGwdCommand command = new TestGwdCommand(commandSock);
                command.setCommand(TestGwdCommand.CMD_REQ_EXIT);
                command.write();
            }
        }

        /// <summary>
        /// Setting Checked in code raises AfterCheck with action Unknown. Ignoring that case stops
        /// the propagation methods from calling back into themselves.
        /// </summary>
        private void treeViewTCs_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown)
            {
                propagateCheckStateDown(e.Node, e.Node.Checked);
                propagateCheckStateUp(e.Node.Parent, e.Node.Checked);
            }
        }

        /// <summary>
        /// The tree is built and fully checked before the socket is opened, so every item starts
        /// selected.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            checkFast.Checked = true;
            comboLoop.Value = loop;

            commandReceiveHandler = new AsyncCallback(handleCommandDataReceive);

 
            // Starts empty. Each reply releases it once, and play waits on it once per step, after
            // dropping the releases of replies that came after their step timed out.
            sema = new Semaphore(0, int.MaxValue);

            // The test folder is two levels above the executable's directory.
            rootTc.load(System.AppDomain.CurrentDomain.BaseDirectory + "..\\..\\test");
            createTree(null, rootTc.getItems());

            foreach (TreeNode node in treeViewTCs.Nodes)
                propagateCheckStateDown(node, true);


            //creat command sock
            IPHostEntry ipHostInfo = Dns.GetHostEntry("localhost");
            // Uses the first IPv4 address of localhost, or the first listed address if there is
            // none.
            IPAddress ipAddress = ipHostInfo.AddressList[0];
            foreach (IPAddress ip in ipHostInfo.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddress = ip;
                    break;
                }
            }

            IPEndPoint remoteEP = new IPEndPoint(ipAddress, Program.serverPortNum);

            commandSock = new Socket(AddressFamily.InterNetwork,
                      SocketType.Stream, ProtocolType.Tcp);

            commandSock.Connect(remoteEP);
            Console.Write("Connected to " + Program.serverPortNum);
            // Each receive reads at most 1024 bytes into this buffer.
            AsyncObject commandObj = new AsyncObject(1024);
            commandObj.WorkingSocket = commandSock;

            commandSock.BeginReceive(commandObj.Buffer, 0, commandObj.Buffer.Length, SocketFlags.None,
                commandReceiveHandler, commandObj);


            EventManager.INSTANCE.addPropertyChangeListener(EventManager.TEST_CASE_STATUS_CHANGED,
                new EventManager.PropertyChangeListener(PropertyChangeListener));

        }

        /// <summary>
        /// Tags each node with its item and recurses into groups, so the tree's nesting matches the
        /// test tree.
        /// </summary>
        void createTree(TreeNode parent, List<TestCaseItem> list)
        {
            foreach (TestCaseItem item in list)
            {
                TreeNode node = new TreeNode(item.getName());
                node.Tag = item;

                if (parent == null)
                    treeViewTCs.Nodes.Add(node);
                else
                    parent.Nodes.Add(node);

                map.Add(item, node);

                var group = item as TestCaseGroup;
                if(group != null)
                    createTree(node, group.getItems());
            }

            // Each group's node is expanded after its children are added.
            if (parent!=null)
                parent.ExpandAll();
        }

        /// <summary>
        /// Sets both the node check and the item's selection for the node and all its descendants.
        /// play reads that selection.
        /// </summary>
        private void propagateCheckStateDown(TreeNode item, bool bChecked)
        {
            item.Checked = bChecked;

            var tcItem = item.Tag as TestCaseItem;
            tcItem.setSelect(bChecked);

            foreach (TreeNode childItem in item.Nodes)
            {
                childItem.Checked = bChecked;
                propagateCheckStateDown(childItem, bChecked);
            }
        }

        /// <summary>
        /// Checking a node checks every ancestor. Unchecking clears a parent only when all its
        /// children are unchecked. Example: a group holds A and B, both checked. Unchecking A
        /// leaves B checked, so isAllEqual is false and the group stays checked. The walk still
        /// climbs, and the grandparent also stays checked because the group is still checked.
        /// </summary>
        private void propagateCheckStateUp(TreeNode parent, bool bChecked)
        {
            if (parent == null)
                return;

            bool isAllEqual = true;
            foreach (TreeNode item in parent.Nodes)
            {
                if(item.Checked != bChecked)
                {
                    isAllEqual = false;
                    break;
                }
            }
            if (bChecked)
            {
                parent.Checked = bChecked;

                var tcItem = parent.Tag as TestCaseItem;
                tcItem.setSelect(bChecked);
            }
            else
            {
                if (isAllEqual)
                {
                    parent.Checked = bChecked;
                    
                    var tcItem = parent.Tag as TestCaseItem;
                    tcItem.setSelect(bChecked);
                }

            }

            propagateCheckStateUp(parent.Parent, bChecked);
        }

        /// <summary>
        /// An unselected item is skipped along with its whole subtree. A group plays its children
        /// in order, and a leaf sends its steps one by one and waits for each reply.
        /// </summary>
        private void play(TestCaseItem item)
        {
            if (!item.getSelect())
                return;

            if (item is TestCaseGroup)
            {
                foreach (TestCaseItem childItem in ((TestCaseGroup)item).getItems())
                {
                    play(childItem);
                }
            }
            else
            {
                Console.Write("TestCase : " + item.getParent().getName() + " - " + item.getName() + "\n");
                currentTc = item;

                TreeNode node = map[item];
                // Controls are changed on the UI thread; play runs on its own thread.
                Invoke((MethodInvoker)delegate
                {
                    node.EnsureVisible();
                });
                 // stepsTotal and stepsCurrent feed the node label. For example, a case with 4
                 // steps on its 2nd step shows "name (2/4)".
                 stepsTotal = item.getList().Count;
                 stepsCurrent = 0;
                foreach (XElement element in item.getList())
                {
                    stepsCurrent++;
                    stepsAccumulated++;

                    Invoke((MethodInvoker)delegate
                    {
                        // Gives one decimal, truncated. Example: 7 of 30 steps gives 7*1000/30 =
                        // 233 by integer division, then 233/10.0 = 23.3 %.
                        labelProgress.Text = "Progress : " + (stepsAccumulated * 1000 / stepsTotals / 10.0) + " %";
                    });

                    currentStep = element;
                    node = map[item];
                    Invoke((MethodInvoker)delegate
                    {
                        node.Text = string.Format("{0} ({1}/{2})", item.getName(), stepsCurrent, stepsTotal);
                    });

                    // Releases left by late replies must not answer this step.
                    while (sema.WaitOne(0))
                    {
                    }
                    // The step's XML element is sent as UTF-8 text in a step request.
                    TestGwdCommand command = new TestGwdCommand(commandSock);
                    command.setCommand(TestGwdCommand.CMD_REQ_STEP);
                    command.addData(System.Text.Encoding.UTF8.GetBytes(element.ToString()));
                    command.write();
                    // A step with no reply within 10 s ends the run. A fail reply clears isPlaying
                    // before releasing, so the check below sees it and cancels.
                    if (sema.WaitOne(10000) == false)
                    {
                        throw new Exception("Timeout");
                    }
                    if (isPlaying == false)
                    {
                        throw new Exception("Cancel");
                    }
                }
            }

            // Reached only when every selected child or step got a reply and isPlaying stayed set.
            // Any exception skips it.
            item.setStatus(TestCaseRoot.STATUS_SUCCESS);

        }

        /// <summary>
        /// Runs on a socket callback thread. It splits the received bytes into commands, handles
        /// each one in order, and then re-arms the receive.
        /// </summary>
        void handleCommandDataReceive(IAsyncResult ar) {

            AsyncObject workObject = (AsyncObject)ar.AsyncState;
            
            int bytesReceived;

            try
            {
                // Read data from the client socket. 
                bytesReceived = workObject.WorkingSocket.EndReceive(ar);
            }
            catch (SocketException e)
            {
                // After a socket error the method returns without calling BeginReceive again, so
                // no more replies are read.
                Console.Write(e.ToString());
                return;
            }
            // Zero bytes: the peer closed the connection, so receiving ends here too.
            if (bytesReceived == 0)
                return;
            
            TestGwdCommandPool commandPool = new TestGwdCommandPool(workObject.Buffer, bytesReceived);

            TestGwdCommand command = commandPool.getNextCommand();
            while (command != null)
            {
                if (command.getCommand() == TestGwdCommand.CMD_RES_SUCCESS)
                {
                    sema.Release();
                }
                else if (command.getCommand() == TestGwdCommand.CMD_RES_FAIL)
                {
                    stop();
                    sema.Release();
                    // The reported line is the step element's position in its source XML.
                    Console.Write(string.Format("TC failed : {0} - {1} at line {2}\r\n",
                        currentTc.getParent().getName(), currentTc.getName(), ((System.Xml.IXmlLineInfo)currentStep).LineNumber));
                    currentTc.setStatus(TestCaseRoot.STATUS_FAIL);

                    // When minimized, a failure ends the whole process with exit code -1.
                    if (WindowState == FormWindowState.Minimized)
                        Environment.Exit(-1);
                }

                else if (command.getCommand() == TestGwdCommand.CMD_REQ_MINIMIZE)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        this.WindowState = FormWindowState.Minimized;
                    });
                    Console.Write("minimized\r\n");
                }
                else if (command.getCommand() == TestGwdCommand.CMD_REQ_START_TEST)
                {
                    Console.Write("Start test\r\n");
                    // Called directly on the socket thread. The running-thread check in
                    // btnStart_Click keeps a second start from launching another run.
                    btnStart_Click(this, new EventArgs());
                }
                
                command = commandPool.getNextCommand();
            }

            // Re-armed only after every command in this chunk is handled, so replies are processed
            // in the order they arrived.
            workObject.WorkingSocket.BeginReceive(workObject.Buffer, 0, workObject.Buffer.Length, SocketFlags.None,
                    commandReceiveHandler, workObject);
        }
        
        /// <summary>
        /// Only clears the flag. play notices it after the current step's reply or its 10 s
        /// timeout.
        /// </summary>
        private void stop()
        {
            isPlaying = false;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            stop();
        }

        /// <summary>
        /// Tells the peer to run steps at "fast" or "normal" speed.
        /// </summary>
        private void checkFast_CheckedChanged(object sender, EventArgs e)
        {
            if (commandSock != null)
            {
                TestGwdCommand command = new TestGwdCommand(commandSock);
                command.setCommand(TestGwdCommand.CMD_REQ_SPEED);

                if(checkFast.Checked)
                    command.addData(System.Text.Encoding.UTF8.GetBytes("fast"));
                else
                    command.addData(System.Text.Encoding.UTF8.GetBytes("normal"));

                command.write();
            }
        }

        /// <summary>
        /// The item arrives in oldValue, and newValue is not used. Fail turns the node red. Success
        /// turns it blue and resets its text, dropping the "(n/m)" counter. Other statuses leave
        /// the node as it is.
        /// </summary>
        private void PropertyChangeListener(Object oldValue, Object newValue)
        {
            // Statuses are set on the play and socket threads; the node is changed on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new EventManager.PropertyChangeListener(PropertyChangeListener), oldValue, newValue);
                return;
            }
            TestCaseItem item = (TestCaseItem)oldValue;
            TreeNode node = map[item];
            switch (item.getStatus())
            {
             
                case TestCaseRoot.STATUS_FAIL:
                    node.ForeColor = Color.FromArgb(255, 0, 0);
                    break;
                case TestCaseRoot.STATUS_SUCCESS:
                    node.ForeColor = Color.FromArgb(0, 0, 255);
                    node.Text = item.getName();
                    break;
             
                default:
                    break;
            }
        }

        private void comboLoop_ValueChanged(object sender, EventArgs e)
        {
            loop = comboLoop.Value;
        }
    }
}
