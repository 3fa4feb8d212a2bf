/*
 * Shows whether two Windows services are installed and running, and lets the user change that with
 * two buttons per service. On load, two Win32Service objects are built from the install directory,
 * and ToggleStatus fills the labels and captions from their IsInstalled and IsRunning values. Each
 * click handler reads its own button's caption to choose an action, calls the service, refreshes
 * both rows through ToggleStatus and writes the outcome to the status line. Any exception is
 * caught and shown on that line instead. The tripd handlers also call static Win32Service helpers
 * that act on further services.
 */
using Mivomex.Trip.TripSystem.Install;
using System;
using System.Windows.Forms;

namespace ValroDex.Trip.TripSystem.ServiceControl
{
    /// <summary>
    /// Lets the user install, uninstall, start and stop the tripd and tripnetd services. Each
    /// button's caption records which action its next click performs.
    /// </summary>
    public class ServiceControlForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Kept from the constructor and read only in the Load handler, where both service paths
        /// are built from it.
        /// </summary>
        private string installdir;
        /// <summary>
        /// Null until ServiceControlForm_Load runs. ToggleStatus and every click handler
        /// dereference this field and svcTripnetd without a check.
        /// </summary>
        private Win32Service svcTripd;
        private Win32Service svcTripnetd;
        /// <summary>
        /// Dispose releases this container only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTripd;
        private System.Windows.Forms.Label lblTripnetd;
        private System.Windows.Forms.Button btnTripdStartStop;
        private System.Windows.Forms.Button btnTripnetdStartStop;
        private System.Windows.Forms.Button btnTripdInstall;
        private System.Windows.Forms.Button btnTripnetdInstall;
        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// The single status line. It reads "Ready..." at first, and each click overwrites it with
        /// a SUCCESS or ERROR text.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel lblStatusMessage;

        /// <summary>
        /// installdir is joined to "bin\\..." with no separator, so it must end in a backslash:
        /// C:\Trip\ gives C:\Trip\bin\tripd.exe.
        /// </summary>
        public ServiceControlForm(string installdir)
        {
            this.installdir = installdir;
            // Creates the controls and hooks the Load event. The services are built in the Load
            // handler, not here, so ToggleStatus first runs once the form loads.
            InitializeComponent();
        }

        private void ServiceControlForm_Load(object sender, EventArgs e)
        {

            // Each service carries its executable path, display name and description, so the
            // Install button can create it, also after an Uninstall in the same session.
            svcTripd = new Win32Service("Tripd", installdir + "bin\\tripd.exe", "Trip Daemon", "TRIPsystem service that controls batch job execution, locks and user concurrency");
            svcTripnetd = new Win32Service("tripnetd", installdir + "bin\\tripnetd.exe", "Tripnet Daemon", "TRIPsystem network service");
            // Replaces the "Start" and "Install" captions that InitializeComponent sets with ones
            // that match the real state of the services.
            ToggleStatus();
        }

        /// <summary>
        /// Rewrites both rows from the services' current state. The captions "Start", "Stop",
        /// "Install" and "Uninstall" must match the literals the click handlers compare against, or
        /// a click does nothing.
        /// </summary>
        private void ToggleStatus()
        {
            // The two blocks are independent, and both rows are rewritten on every call. A click
            // on one service's button therefore also picks up outside changes to the other.
            // Example: tripd installed but stopped gives "stopped" and the captions Start and
            // Uninstall, with the start button enabled.
            if (svcTripd.IsInstalled)
            {
                if (svcTripd.IsRunning)
                {
                    lblTripd.Text = "The tripd service is running";
                    this.btnTripdStartStop.Text = "Stop";
                }
                else
                {
                    lblTripd.Text = "The tripd service is stopped";
                    this.btnTripdStartStop.Text = "Start";
                }

                btnTripdInstall.Text = "Uninstall";
                btnTripdStartStop.Enabled = true;
            }
            else
            {
                lblTripd.Text = "The tripd service is not installed";
                btnTripdInstall.Text = "Install";
                // Reset so that, after an uninstall, a later install shows Start until
                // ToggleStatus finds the service running.
                btnTripdStartStop.Text = "Start";
                // Disabled while not installed, so the start/stop handler only acts on an
                // installed service.
                btnTripdStartStop.Enabled = false;
            }

            if (svcTripnetd.IsInstalled)
            {
                if (svcTripnetd.IsRunning)
                {
                    lblTripnetd.Text = "The tripnetd service is running";
                    this.btnTripnetdStartStop.Text = "Stop";
                }
                else
                {
                    lblTripnetd.Text = "The tripnetd service is stopped";
                    this.btnTripnetdStartStop.Text = "Start";
                }

                btnTripnetdInstall.Text = "Uninstall";
                btnTripnetdStartStop.Enabled = true;
            }
            else
            {
                lblTripnetd.Text = "The tripnetd service is not installed";
                btnTripnetdInstall.Text = "Install";
                btnTripnetdStartStop.Text = "Start";
                btnTripnetdStartStop.Enabled = false;
            }
        }

        /// <summary>
        /// Any caption other than "Start" or "Stop" makes the click do nothing and leaves the
        /// status line unchanged.
        /// </summary>
        private void btnTripd_Click(object sender, EventArgs e)
        {
            try
            {
                // ToggleStatus runs only after the service call returns. If the call throws,
                // labels and captions keep their previous state and only the status line changes.
                if (btnTripdStartStop.Text.Equals("Start"))
                {
                    svcTripd.Start();
                    ToggleStatus();
                    this.lblStatusMessage.Text = "SUCCESS: Service tripd started.";

                    // Runs after tripd has started and after the success message is set. If it
                    // throws, the catch replaces that message with the error, although tripd did
                    // start.
                    Win32Service.StartCofServices();

                }
                else if (btnTripdStartStop.Text.Equals("Stop"))
                {
                    svcTripd.Stop();
                    ToggleStatus();
                    this.lblStatusMessage.Text = "SUCCESS: Service tripd stopped.";
                }
            }
            catch (Exception ex)
            {
                // If the message is empty, the type name is shown so the status line never reads
                // just "ERROR: ".
                if (ex.Message.Length > 0)
                {
                    this.lblStatusMessage.Text = "ERROR: " + ex.Message;
                }
                else
                {
                    this.lblStatusMessage.Text = "ERROR: " + ex.GetType().FullName;
                }
            }
        }

        /// <summary>
        /// The caption alternates between the two actions. A click on "Install" installs tripd, and
        /// ToggleStatus then sets the caption to "Uninstall", so the next click removes it.
        /// </summary>
        private void btnTripdInstall_Click(object sender, EventArgs e)
        {
            try
            {
                if (btnTripdInstall.Text.Equals("Install"))
                {
                    svcTripd.Install();
                    ToggleStatus();
                    this.lblStatusMessage.Text = "SUCCESS: Service tripd installed.";
                    // Dependents are configured only after tripd itself is installed.
                    Win32Service.ConfigureTripdDependents();
                }
                else if (btnTripdInstall.Text.Equals("Uninstall"))
                {
                    // Dependent services are stopped before tripd is removed. If this throws,
                    // tripd stays installed.
                    Win32Service.StopCofServices();

                    svcTripd.Uninstall();
                    ToggleStatus();
                    this.lblStatusMessage.Text = "SUCCESS: Service tripd uinstalled.";
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                {
                    this.lblStatusMessage.Text = "ERROR: " + ex.Message;
                }
                else
                {
                    this.lblStatusMessage.Text = "ERROR: " + ex.GetType().FullName;
                }
            }
        }

        /// <summary>
        /// Same caption-driven pattern as the tripd start/stop handler, but with no static helper
        /// call after a start.
        /// </summary>
        private void btnTripnetd_Click(object sender, EventArgs e)
        {
            try
            {
                if (btnTripnetdStartStop.Text.Equals("Start"))
                {
                    svcTripnetd.Start();
                    ToggleStatus();
                    this.lblStatusMessage.Text = "SUCCESS: Service tripnetd started.";
                }
                else if (btnTripnetdStartStop.Text.Equals("Stop"))
                {
                    svcTripnetd.Stop();
                    ToggleStatus();
                    this.lblStatusMessage.Text = "SUCCESS: Service tripnetd stopped.";
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                {
                    this.lblStatusMessage.Text = "ERROR: " + ex.Message;
                }
                else
                {
                    this.lblStatusMessage.Text = "ERROR: " + ex.GetType().FullName;
                }
            }
        }

        /// <summary>
        /// Unlike the tripd install handler, this one calls no static Win32Service helper, neither
        /// after installing nor before uninstalling.
        /// </summary>
        private void btnTripnetdInstall_Click(object sender, EventArgs e)
        {
            try
            {
                if (btnTripnetdInstall.Text.Equals("Install"))
                {
                    svcTripnetd.Install();
                    ToggleStatus();
                    this.lblStatusMessage.Text = "SUCCESS: Service tripnetd installed.";
                }
                else if (btnTripnetdInstall.Text.Equals("Uninstall"))
                {
                    svcTripnetd.Uninstall();
                    ToggleStatus();
                    this.lblStatusMessage.Text = "SUCCESS: Service tripnetd uninstalled.";
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                {
                    this.lblStatusMessage.Text = "ERROR: " + ex.Message;
                }
                else
                {
                    this.lblStatusMessage.Text = "ERROR: " + ex.GetType().FullName;
                }
            }
        }

        /// <summary>
        /// Only the components container is released here explicitly. Controls added to the form
        /// are left to base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control, sets its position and size, and wires each button's Click event to
        /// its handler and the form's Load event to ServiceControlForm_Load. Layout is suspended
        /// while the controls are added and resumed at the end. The icon is read from this type's
        /// resources under "$this.Icon".
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceControlForm));
            this.lblTripd = new System.Windows.Forms.Label();
            this.lblTripnetd = new System.Windows.Forms.Label();
            this.btnTripdStartStop = new System.Windows.Forms.Button();
            this.btnTripnetdStartStop = new System.Windows.Forms.Button();
            this.btnTripdInstall = new System.Windows.Forms.Button();
            this.btnTripnetdInstall = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTripd
            // 
            this.lblTripd.AutoSize = true;
            this.lblTripd.Location = new System.Drawing.Point(16, 23);
            this.lblTripd.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTripd.Name = "lblTripd";
            this.lblTripd.Size = new System.Drawing.Size(144, 17);
            this.lblTripd.TabIndex = 0;
            this.lblTripd.Text = "Trip Daemon ( tripd ):";
            // 
            // lblTripnetd
            // 
            this.lblTripnetd.AutoSize = true;
            this.lblTripnetd.Location = new System.Drawing.Point(16, 63);
            this.lblTripnetd.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTripnetd.Name = "lblTripnetd";
            this.lblTripnetd.Size = new System.Drawing.Size(184, 17);
            this.lblTripnetd.TabIndex = 1;
            this.lblTripnetd.Text = "Tripnet Daemon ( tripnetd ):";
            // 
            // btnTripdStartStop
            // 
            this.btnTripdStartStop.Location = new System.Drawing.Point(312, 17);
            this.btnTripdStartStop.Margin = new System.Windows.Forms.Padding(4);
            this.btnTripdStartStop.Name = "btnTripdStartStop";
            this.btnTripdStartStop.Size = new System.Drawing.Size(100, 28);
            this.btnTripdStartStop.TabIndex = 2;
            this.btnTripdStartStop.Text = "Start";
            this.btnTripdStartStop.UseVisualStyleBackColor = true;
            this.btnTripdStartStop.Click += new System.EventHandler(this.btnTripd_Click);
            // 
            // btnTripnetdStartStop
            // 
            this.btnTripnetdStartStop.Location = new System.Drawing.Point(312, 57);
            this.btnTripnetdStartStop.Margin = new System.Windows.Forms.Padding(4);
            this.btnTripnetdStartStop.Name = "btnTripnetdStartStop";
            this.btnTripnetdStartStop.Size = new System.Drawing.Size(100, 28);
            this.btnTripnetdStartStop.TabIndex = 3;
            this.btnTripnetdStartStop.Text = "Start";
            this.btnTripnetdStartStop.UseVisualStyleBackColor = true;
            this.btnTripnetdStartStop.Click += new System.EventHandler(this.btnTripnetd_Click);
            // 
            // btnTripdInstall
            // 
            this.btnTripdInstall.Location = new System.Drawing.Point(420, 17);
            this.btnTripdInstall.Margin = new System.Windows.Forms.Padding(4);
            this.btnTripdInstall.Name = "btnTripdInstall";
            this.btnTripdInstall.Size = new System.Drawing.Size(100, 28);
            this.btnTripdInstall.TabIndex = 4;
            this.btnTripdInstall.Text = "Install";
            this.btnTripdInstall.UseVisualStyleBackColor = true;
            this.btnTripdInstall.Click += new System.EventHandler(this.btnTripdInstall_Click);
            // 
            // btnTripnetdInstall
            // 
            this.btnTripnetdInstall.Location = new System.Drawing.Point(420, 57);
            this.btnTripnetdInstall.Margin = new System.Windows.Forms.Padding(4);
            this.btnTripnetdInstall.Name = "btnTripnetdInstall";
            this.btnTripnetdInstall.Size = new System.Drawing.Size(100, 28);
            this.btnTripnetdInstall.TabIndex = 5;
            this.btnTripnetdInstall.Text = "Install";
            this.btnTripnetdInstall.UseVisualStyleBackColor = true;
            this.btnTripnetdInstall.Click += new System.EventHandler(this.btnTripnetdInstall_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatusMessage});
            this.statusStrip1.Location = new System.Drawing.Point(0, 110);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(544, 25);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 6;
            this.statusStrip1.Text = "statusMessage";
            // 
            // lblStatusMessage
            // 
            this.lblStatusMessage.Name = "lblStatusMessage";
            this.lblStatusMessage.Size = new System.Drawing.Size(59, 20);
            this.lblStatusMessage.Text = "Ready...";
            // 
            // ServiceControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 135);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.btnTripnetdInstall);
            this.Controls.Add(this.btnTripdInstall);
            this.Controls.Add(this.btnTripnetdStartStop);
            this.Controls.Add(this.btnTripdStartStop);
            this.Controls.Add(this.lblTripnetd);
            this.Controls.Add(this.lblTripd);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServiceControlForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "TRIPsystem Service Control";
            this.Load += new System.EventHandler(this.ServiceControlForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
