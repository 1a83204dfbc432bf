/*
 * Shows a small busy form on its own background thread while the calling thread works. Wait_Start
 * starts a thread that shows the form and polls every 100 ms, copying mContent into the label and
 * closing once waitExit is set. Wait_End sets that flag and blocks until the thread ends, so
 * Wait_Start must be called first.
 */
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DeviceTest
{
    public class WaitDlg : DevExpress.XtraEditors.XtraForm
    {
        public delegate bool waitingFunc(object obj);

        Thread waitThread = null;
        public bool waitExit = false;
        public string mContent;

        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Label label_gif;

        public WaitDlg(string showText = "加载配置...")
        {
            InitializeComponent();
            this.mContent = showText;
            this.label_gif.Text = showText;
        }
        public void Wait_End()
        {
            waitExit = true;
            // Blocks the caller, checking every 120 ms, until the polling loop has closed the form
            // and returned.
            while (waitThread.IsAlive)
            {
                Thread.Sleep(120);
            }
        }

        public void Wait_Start(WaitDlg obj)
        {
            // The form is shown from this thread, so its window belongs to this thread rather than
            // the caller's.
            waitThread = new Thread(obj.Wait_Thread);
            waitThread.IsBackground = true;
            waitThread.Start(obj);
        }
        public void Wait_UpdateContent(string Content)
        {
            // Picked up by the next poll, within about 100 ms.
            this.mContent = Content;
        }
        public bool Wait_Cartoon(object obj)
        {
            bool ret = false;
            WaitDlg wd = (WaitDlg)obj;
            if (wd.label_gif.InvokeRequired)
            {
                waitingFunc WaitForm_Cartoon = new waitingFunc(wd.Wait_Cartoon);

                wd.Invoke(WaitForm_Cartoon, new object[] { wd });
            }
            else
            {
                this.label_gif.Text = this.mContent;
                // Refresh repaints at once, since the polling loop runs no message loop of its
                // own.
                wd.label_gif.Refresh();
                if (wd.waitExit)
                {
                    wd.Close();
                    ret = true;
                }
            }
            return ret;
        }

        public void Wait_Thread(object obj)
        {
            WaitDlg wd = (WaitDlg)obj;
            wd.Show();
            while (true)
            {
                //执行等待动画  
                if (this.Wait_Cartoon(obj))
                    break;
                Thread.Sleep(100);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitDlg));
            this.label_gif = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_gif
            // 
            this.label_gif.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_gif.BackColor = System.Drawing.Color.White;
            this.label_gif.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.label_gif.Font = new System.Drawing.Font("Tahoma", 9F);
            this.label_gif.Image = global::DeviceTest.Properties.Resources.waiting;
            this.label_gif.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.label_gif.Location = new System.Drawing.Point(0, 1);
            this.label_gif.Margin = new System.Windows.Forms.Padding(0);
            this.label_gif.Name = "label_gif";
            this.label_gif.Size = new System.Drawing.Size(128, 98);
            this.label_gif.TabIndex = 3;
            this.label_gif.Text = "加载配置...";
            this.label_gif.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // WaitDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(128, 101);
            this.ControlBox = false;
            this.Controls.Add(this.label_gif);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(144, 159);
            this.MinimizeBox = false;
            this.Name = "WaitDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
