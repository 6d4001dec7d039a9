/*
 * A borderless popup that shows either an HTML page in an embedded WebBrowser or a bitmap with a
 * version label. The HTML loaders apply key-to-value text replacements, copy the page's body
 * bgcolor into the form's BackColor and then reveal the browser. The Shown handler adds a DWM drop
 * shadow and extends the glass frame, and pressing the left button anywhere on the form drags it
 * like a title bar. When desktop composition is off, OnPaint draws a gray border instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Bootstrapper
{
    public class frmInfo : System.Windows.Forms.Form
    {
        public frmInfo()
        {
            InitializeComponent();
            webBrowser1.Visible = false;
            plHideScroller.Visible = false;
            lbVersion.Visible = false;
            // Navigating to about:blank gives the browser a document, which LoadText waits for
            // before it assigns DocumentText.
            webBrowser1.Navigate("about:blank");
        }

        private void frmInfo_Load(object sender, EventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!DwmApi.DwmIsCompositionEnabled())
            {
                ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, Color.Gray, ButtonBorderStyle.Solid);
            }
        }

        /// <summary>
        /// Replacements run one after another over the running result, so a later key can match
        /// text inserted by an earlier value. A null dictionary means no replacement.
        /// </summary>
        public void LoadText(string text, Dictionary<string, string> replace)
        {
            if (replace == null)
                replace = new Dictionary<string, string>();
            foreach (string k in replace.Keys)
                text = text.Replace(k, replace[k]);
            SetBGColourFromHTML(text);
            // Pumps the message loop until the browser's document and body exist; setting
            // DocumentText before that point is not done.
            while (webBrowser1.Document == null || webBrowser1.Document.Body == null)
            {
                Application.DoEvents();
            }
            webBrowser1.DocumentText = text;
            showWebBrowser();
        }

        private void showWebBrowser()
        {
            lbVersion.Visible = false;
            webBrowser1.Visible = plHideScroller.Visible = true;
            Application.DoEvents();
        }

        /// <summary>
        /// Writes the replaced content next to the source with "_tmp" added and navigates to that
        /// file. For example, C:\x\info.html becomes C:\x\info_tmp.html, so relative references in
        /// the page resolve from the same folder. An existing temp file is overwritten.
        /// </summary>
        public void LoadHTMLFile(string file, Dictionary<string, string> replace)
        {
            string temp = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_tmp" + Path.GetExtension(file));
            using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fileStream))
            {
                string content = sr.ReadToEnd();
                using (FileStream fileStream2 = new FileStream(temp, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                using (StreamWriter writer = new StreamWriter(fileStream2))
                {
                    if (replace != null)
                        foreach (string k in replace.Keys)
                            content = content.Replace(k, replace[k]);
                    SetBGColourFromHTML(content);
                    writer.Write(content);
                    // Closing the writer flushes the content to disk before the browser is sent to
                    // read the file.
                    writer.Close();
                    webBrowser1.Navigate(temp);
                }
            }
            showWebBrowser();
        }

        /// <summary>
        /// Reads the file and passes it to LoadText, so the page is set through DocumentText and no
        /// temp file is written.
        /// </summary>
        public void LoadHTMLFileDirect(string file, Dictionary<string, string> replace)
        {
            using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fileStream))
            {
                string content = sr.ReadToEnd();
                LoadText(content, replace);
            }
        }

        /// <summary>
        /// Finds the first "&lt;body " tag, the first "bgcolor=" after it and then the next "#",
        /// and parses the six characters after the "#" as hex. For example, "#336699" gives
        /// 0x336699, which is R 0x33, G 0x66, B 0x99. FromArgb(int) leaves alpha at 0, so the color
        /// is rebuilt opaque. Any parse failure is swallowed and keeps the current colour.
        /// </summary>
        private void SetBGColourFromHTML(string content)
        {
            try
            {
                string lowerContent = content.ToLower();
                int start = lowerContent.IndexOf("<body ");
                if (start >= 0)
                {
                    start = lowerContent.IndexOf("bgcolor=", start);
                    if (start >= 0)
                    {
                        Color c = Color.FromArgb(int.Parse(lowerContent.Substring(lowerContent.IndexOf("#", start) + 1, 6), System.Globalization.NumberStyles.HexNumber));
                        this.BackColor = Color.FromArgb(c.R, c.G, c.B);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sizes the form to the bitmap and shows the version over it. The browser is not hidden
        /// here, so it stays as it was.
        /// </summary>
        public void LoadPicture(Bitmap b, string version)
        {
            lbVersion.Text = version;
            lbVersion.Visible = true;
            BackgroundImage = b;
            Size = b.Size;
            Application.DoEvents();
        }


        private void frmInfo_Shown(object sender, EventArgs e)
        {
            using (Graphics g = CreateGraphics())
            using (SolidBrush brush = new SolidBrush(Color.Black))
            {
                g.FillRectangle(brush, new Rectangle(0, ClientSize.Height, ClientSize.Width, 0));
            }
            DwmApi.DropShadow(this);
            bool isGlassEnabled;
            DwmApi.Margins margins;
            // A 1 px bottom margin extends the DWM frame into the client area, and only when
            // composition is enabled.
            const int r = 0, l = 0, t = 0, b = 1;
            margins.Top = t; margins.Left = l; margins.Bottom = b; margins.Right = r;
            DwmApi.DwmIsCompositionEnabled(out isGlassEnabled);
            if (isGlassEnabled)
                DwmApi.DwmExtendFrameIntoClientArea(this.Handle, ref margins);
        }

        /// <summary>
        /// Releasing the capture and sending WM_NCLBUTTONDOWN with HTCAPTION makes Windows treat
        /// the press as a title-bar drag, which moves the borderless form.
        /// </summary>
        private void frmInfo_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                WinApi.ReleaseCapture();
                WinApi.SendMessage(this.Handle, WinApi.WM_NCLBUTTONDOWN, WinApi.HTCAPTION, 0);
            }
        }


        /// <summary>
        /// This button is also the form's AcceptButton and CancelButton, so Enter and Esc close the
        /// form as well.
        /// </summary>
        private void btProgressCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. plHideScroller is a transparent panel laid over the browser's
        /// right-hand strip (x 457 to 470, while the browser ends at 474), and it is anchored so
        /// that it follows the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.webBrowser1 = new WebBrowser();
            this.btProgressCancel = new Button();
            this.plHideScroller = new Panel();
            this.lbVersion = new Label();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.webBrowser1.Location = new Point(12, 12);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(462, 583);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.Url = new Uri("", UriKind.Relative);
            // 
            // btProgressCancel
            // 
            this.btProgressCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btProgressCancel.Location = new Point(375, 609);
            this.btProgressCancel.Name = "btProgressCancel";
            this.btProgressCancel.Size = new Size(83, 23);
            this.btProgressCancel.TabIndex = 6;
            this.btProgressCancel.Text = "Close";
            this.btProgressCancel.UseVisualStyleBackColor = true;
            this.btProgressCancel.Click += new EventHandler(this.btProgressCancel_Click);
            // 
            // plHideScroller
            // 
            this.plHideScroller.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Right)));
            this.plHideScroller.BackColor = Color.Transparent;
            this.plHideScroller.Location = new Point(457, 11);
            this.plHideScroller.Name = "plHideScroller";
            this.plHideScroller.Size = new Size(13, 587);
            this.plHideScroller.TabIndex = 7;
            // 
            // lbVersion
            // 
            this.lbVersion.AutoSize = true;
            this.lbVersion.BackColor = Color.Transparent;
            this.lbVersion.ForeColor = Color.White;
            this.lbVersion.Location = new Point(19, 57);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.Size = new Size(40, 13);
            this.lbVersion.TabIndex = 8;
            this.lbVersion.Text = "1.2.3.4";
            // 
            // frmInfo
            // 
            this.AcceptButton = this.btProgressCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(81)))), ((int)(((byte)(111)))));
            this.CancelButton = this.btProgressCancel;
            this.ClientSize = new Size(470, 636);
            this.Controls.Add(this.lbVersion);
            this.Controls.Add(this.plHideScroller);
            this.Controls.Add(this.btProgressCancel);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmInfo";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "frmInfo";
            this.Load += new EventHandler(this.frmInfo_Load);
            this.Shown += new EventHandler(this.frmInfo_Shown);
            this.MouseDown += new MouseEventHandler(this.frmInfo_MouseDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private WebBrowser webBrowser1;
        private Button btProgressCancel;
        private Panel plHideScroller;
        private Label lbVersion;
    }
}
