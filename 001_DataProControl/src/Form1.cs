/*
 * Shows the settings held in StackRegistry on a small dialog and writes each user change back. It
 * also watches a registry key for outside edits and reloads the controls when one happens. A
 * background worker waits on an event that the registry signals and reports each change to the UI
 * thread. The UI thread then re-arms the watch and calls ReadRegistry. The initializing flag is
 * raised around every load, so the change handlers fired by setting controls write nothing back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Threading;

namespace DataProControl
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Starts true so that handlers fired by InitializeComponent and the first ReadRegistry do
        /// not write the loaded values back; Form1_Load clears it.
        /// </summary>
        bool initializing = true;

        public Form1()
        {
            InitializeComponent();

            // Cancellation lets closing stop the wait loop. Progress reports are how a change seen
            // on the worker thread reaches the UI thread.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Signal thread to end
            if (rkey != null)
                rkey.Close();
            // The worker is cancelled without waiting. Its loop notices within one wait timeout,
            // at most about a second.
            if (worker.IsBusy)
            {
                worker.CancelAsync();
                e.Cancel = false; // This could be true if we need to wait for thread to end
            }
        }

        // Registry constants
        const uint REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;
        const int ERROR_SUCCESS = 0x0;
        /// <summary>
        /// Stays open after Form1_Load returns, because worker_ProgressChanged re-arms the watch on
        /// its handle.
        /// </summary>
        RegistryKey rkey;

        // from winreg.h
        [DllImport("Advapi32.dll",
          EntryPoint = "RegNotifyChangeKeyValue")]
        private static extern int RegNotifyChangeKeyValue(
          [In] SafeRegistryHandle hKey,
          [In, MarshalAs(UnmanagedType.Bool)] bool bWatchSubtree,
          [In] uint dwNotifyFilter,
          [In] SafeWaitHandle hEvent,
          [In, MarshalAs(UnmanagedType.Bool)] bool fAsynchronous);
        /// <summary>
        /// Signalled by the registry when a watched value changes. Being auto-reset, each WaitOne
        /// consumes one signal.
        /// </summary>
        private AutoResetEvent evChange = new AutoResetEvent(false);
        BackgroundWorker worker = new BackgroundWorker();

        private void Form1_Load(object sender, EventArgs e)
        {
            ReadRegistry();
            initializing = false;
            uxDesigner.Enabled = false;
            // args[0] is the program path, so a first argument of "-e", in any case, is what
            // enables the Designer group.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                if (String.Compare(args[1], "-e", true) == 0)
                {
                    uxDesigner.Enabled = true;
                }
            }

            // Wait for registry changes
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Opened read-only. If the key is absent, rkey stays null and no watch or worker
                // is started. rkey is a key object of its own, so it outlives the using block.
                rkey = key.OpenSubKey(@"SOFTWARE\Stack Limited", false);
                // The change watch needs the Windows registry: elsewhere RegistryKey.Handle is not
                // implemented.
                if (rkey != null && Environment.OSVersion.Platform == PlatformID.Win32NT)
                    if (RegNotifyChangeKeyValue(rkey.Handle, true, REG_NOTIFY_CHANGE_LAST_SET, evChange.SafeWaitHandle, true) == ERROR_SUCCESS)
                        worker.RunWorkerAsync(this);
            }
        }

        /// <summary>
        /// If Protocol is neither ST800 nor ST900, neither radio button is changed. Drag and
        /// Commercial lock the protocol group.
        /// </summary>
        private void ReadRegistry()
        {
            if (StackRegistry.Protocol == CANprotocols.ST800)
            {
                uxProt800.Checked = true;
            }
            else if (StackRegistry.Protocol == CANprotocols.ST900)
            {
                uxProt900.Checked = true;
            }

            // Drag takes precedence over Landatro. If both are unset the variant is Standard.
            if (StackRegistry.Drag == true)
            {
                uxCustom.Text = "Drag";
                uxProtocol.Enabled = false;
            }
            else if (StackRegistry.Landatro != true)
            {
                uxCustom.Text = "Standard";
            }
            else
            {
                uxCustom.Text = "Commercial";
                uxProtocol.Enabled = false;
            }

            uxDebugMode.Checked = StackRegistry.DebugMode;
            uxDisableComms.Checked = StackRegistry.DisableComms;
        }

        /// <summary>
        /// Choosing Drag checks uxProt900, which runs uxProt900_CheckedChanged. For example, going
        /// from Standard on ST800 to Drag stores Protocol = ST900 through that handler. Commercial
        /// also stores ST900 directly.
        /// </summary>
        private void uxCustom_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (initializing)
                return;

            if (uxCustom.Text == "Standard")
            {
                StackRegistry.Drag = false;
                StackRegistry.Landatro = false;
                uxProtocol.Enabled = true;
            }
            else if (uxCustom.Text == "Drag")
            {
                StackRegistry.Drag = true;
                StackRegistry.Landatro = false;
                uxProt900.Checked = true;
                uxProtocol.Enabled = false;
            }
            else if (uxCustom.Text == "Commercial")
            {
                StackRegistry.Drag = false;
                StackRegistry.Landatro = true;
                StackRegistry.Protocol = CANprotocols.ST900;
                uxProt900.Checked = true;
                uxProtocol.Enabled = false;
            }
        }

        private void uxDebugMode_CheckedChanged(object sender, EventArgs e)
        {
            if (!initializing)
                StackRegistry.DebugMode = uxDebugMode.Checked;
        }

        private void uxDisableComms_CheckedChanged(object sender, EventArgs e)
        {
            if (!initializing)
                StackRegistry.DisableComms = uxDisableComms.Checked;
        }

        private void uxProt800_CheckedChanged(object sender, EventArgs e)
        {
            // Moving the selection fires CheckedChanged on both radio buttons. Only the one that
            // became checked writes, so each switch stores Protocol once.
            if ((!initializing) && (uxProt800.Checked == true))
            {
                StackRegistry.Protocol = CANprotocols.ST800;
            }
        }

        private void uxProt900_CheckedChanged(object sender, EventArgs e)
        {
            if ((!initializing) && (uxProt900.Checked == true))
            {
                StackRegistry.Protocol = CANprotocols.ST900;
            }
        }

        /// <summary>
        /// Runs on a pool thread with the form passed in by RunWorkerAsync. The one-second timeout
        /// makes the loop check CancellationPending even when nothing changes.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Form1 theForm = e.Argument as Form1;
            while (!theForm.worker.CancellationPending)
            {
                if (theForm.evChange.WaitOne(1000)) // 1 second timeout
                {
                    theForm.worker.ReportProgress(0, theForm);
                }
            }
        }

        /// <summary>
        /// The watch is re-armed before reading, so a change made while ReadRegistry runs still
        /// signals evChange.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A notification reports one change only: arm it again for the next one.
            RegNotifyChangeKeyValue(rkey.Handle, true, REG_NOTIFY_CHANGE_LAST_SET, evChange.SafeWaitHandle, true);
            // As at start, the change handlers fired by loading the controls write nothing back.
            initializing = true;
            (e.UserState as Form1).ReadRegistry();
            initializing = false;
        }

        /// <summary>
        /// Reached once the loop ends after CancelAsync.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
        }

    }
}
