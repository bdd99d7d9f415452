/*
 * Shows a single connection-lost notice on its own background STA thread with its own message
 * loop. DoShow creates the form on first use and marshals showing and hiding onto that thread. The
 * Terminate button sets the session flag that stops reconnecting. Closing only hides the form, so
 * the one instance is reused.
 */
namespace RalviRio.Client
{
  using RalviRio.Common;
  using System;
  using System.Drawing;
  using System.Threading;
  using System.Windows.Forms;

  public class ConnectionLostForm : Form
  {
    private static ConnectionLostForm Current;
    private static object CurrentInitLock = new object();
    private static object CurrentWait = new object();

    private System.ComponentModel.IContainer components;
    private ResourceLocalizer localizer;
    private RalviRio.Controls.MSLabel label1;
    private System.Windows.Forms.Button btnTerminate;

    public ConnectionLostForm()
    {
      this.InitializeComponent();
      this.SetPosition();
      this.localizer.Execute(base.GetType().Assembly);
    }

    private void btnTerminate_Click(object sender, EventArgs e)
    {
      ClientContext.Current.TerminateReconnect = true;
      this.Close();
    }

    /// <summary>
    /// The caller blocks until the new thread has built the form and its handle, so Current is
    /// ready for marshalled calls when this returns.
    /// </summary>
    private static void CurrentNeeded()
    {
      if (Current == null)
      {
        lock (CurrentInitLock)
        {
          if (Current == null)
          {
            Thread thread = ThreadFactory.CreateSafeThread(new ThreadStart(ConnectionLostForm.ConnectionLostFormThread));
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            // Taking the lock before Start means the pulse cannot arrive before Wait begins.
            lock (CurrentWait)
            {
              thread.Start();
              Monitor.Wait(CurrentWait);
            }
          }
        }
      }
    }

    private static void ConnectionLostFormThread()
    {
      Current = new ConnectionLostForm();
      // Reading Handle creates the window on this thread before the waiting caller is released.
      IntPtr handle = Current.Handle;
      lock (CurrentWait)
      {
        Monitor.Pulse(CurrentWait);
      }
      Application.Run(Current);
    }

    public static void DoShow()
    {
      CurrentNeeded();
      ThreadFactory.SynchronizeInvoke(Current, new ThreadFactory.UiInvokeHandler(delegate {
        if (!Current.Visible)
        {
          Current.SetPosition();
          Current.Show();
        }
      }));
    }

    private void SetPosition()
    {
      // The form sits 16 pixels in from the working area's bottom-right corner; for example, a
      // right edge of 1920 and a width of 280 give Left 1624.
      int margin = 0x10;
      Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
      base.Left = (workingArea.Right - margin) - base.Width;
      base.Top = (workingArea.Bottom - margin) - base.Height;
    }

    public static void DoHide()
    {
      if (Current != null)
      {
        CurrentNeeded();
        ThreadFactory.SynchronizeInvoke(Current, new ThreadFactory.UiInvokeHandler(delegate {
          if (Current.Visible)
          {
            Current.Hide();
          }
        }));
      }
    }

    private void ConnectionLostForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Cancelling keeps the single instance and its thread alive and only hides the form.
      e.Cancel = true;
      this.Hide();
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.localizer = new ResourceLocalizer(this.components);
      this.label1 = new RalviRio.Controls.MSLabel();
        this.btnTerminate = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
        this.SuspendLayout();
        // 
        // localizer
        // 
        this.localizer.ResourcePrefix = "ConnectionLostForm_";
        this.localizer.ResourceSource = "RalviRio.Client.UI";
        // 
        // label1
        // 
        this.label1.ForeColor = System.Drawing.Color.Black;
        this.label1.Location = new System.Drawing.Point(12, 9);
        this.label1.Name = "label1";
        this.localizer.SetPropertyName(this.label1, "");
        this.localizer.SetResourceName(this.label1, "ConnectionLost");
        this.label1.Size = new System.Drawing.Size(240, 42);
        this.label1.TabIndex = 6;
        // 
        // btnTerminate
        // 
        this.btnTerminate.Location = new System.Drawing.Point(109, 54);
        this.btnTerminate.Name = "btnTerminate";
        this.localizer.SetPropertyName(this.btnTerminate, "");
        this.localizer.SetResourceName(this.btnTerminate, "Terminate");
        this.btnTerminate.Size = new System.Drawing.Size(143, 22);
        this.btnTerminate.TabIndex = 0;
        this.btnTerminate.UseVisualStyleBackColor = true;
        this.btnTerminate.Click += new System.EventHandler(this.btnTerminate_Click);
        // 
        // ConnectionLostForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.ClientSize = new System.Drawing.Size(264, 88);
        this.ControlBox = false;
        this.Controls.Add(this.btnTerminate);
        this.Controls.Add(this.label1);
        this.Font = new System.Drawing.Font("Tahoma", 8.25F);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ConnectionLostForm";
        this.localizer.SetPropertyName(this, "");
        this.localizer.SetResourceName(this, "Title");
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.TopMost = true;
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConnectionLostForm_FormClosing);
        ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
        this.ResumeLayout(false);

    }

          protected override void Dispose(bool disposing)
      {
        if (disposing && (this.components != null))
        {
          this.components.Dispose();
        }
        base.Dispose(disposing);
      }
    }
}
