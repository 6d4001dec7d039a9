/*
 * A user control for one row in a product list. Each row has a name label, a version label
 * prefixed with "Build ", an optional update label, two optional description lines, a checkbox, an
 * info icon and a status icon. The constructors chain into one another: the base constructor docks
 * the row to the top, the named constructor fills the labels and selects the Select state, and the
 * longer ones then override the checkbox, update flag or state. Setting State decides whether the
 * checkbox or the status icon is shown. Clicks on the info icon and checkbox changes are raised
 * again as InfoClick and CheckBoxCheckedChanged, with the row itself as sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Bootstrapper
{
    public class ProductComponent : UserControl
    {
        private const string PRODUCT_VERSION_PREFIX = "Build ";
        private SOSProduct sosProduct;
        ComponentState _State;

        public enum ComponentState
        {
            Select,                 //no icon, checkbox
            ToBeInstalled,          //no icon, no checkbox
            Installing,             //progress icon
            InstalledSuccess,       //success icon
            InstalledError          //error icon
        };

        public ProductComponent()
        {
            InitializeComponent();
            // Top docking stacks several rows one under another in their parent.
            Dock = DockStyle.Top;
        }

        public ProductComponent(string solbetecProductName, string solbetecProductVersion, SOSProduct sosProduct)
            : this()
        {
            this.Name = solbetecProductName;
            this.sosProduct = sosProduct;

            this.SolbetecProductName = solbetecProductName;
            this.SolbetecProductVersion = solbetecProductVersion;
            // These replace the designer defaults (checkbox checked and disabled, update label
            // visible), so a new row starts unchecked but selectable.
            Update = false;
            Checked = false;
            CheckBoxEnabled = true;
            State = ComponentState.Select;
        }

        /// <summary>
        /// The chained constructor has already set Select and its own defaults; the values assigned
        /// here override them.
        /// </summary>
        public ProductComponent(string solbetecProductName, string solbetecProductVersion, SOSProduct sosProduct, bool checkBoxChecked, bool checkBoxEnabled, bool update)
            : this(solbetecProductName, solbetecProductVersion, sosProduct)
        {
            this.CheckBoxEnabled = checkBoxEnabled;
            this.Checked = checkBoxChecked;
            Update = update;
            State = ComponentState.Select;
        }

        /// <summary>
        /// Passes an empty version, so the build label stays blank whatever state is chosen.
        /// </summary>
        public ProductComponent(string solbetecProductName, SOSProduct sosProduct, ComponentState state)
            : this(solbetecProductName, "", sosProduct)
        {
            State = state;
        }

        /// <summary>
        /// A row with only a name has no SOSProduct, and ToBeInstalled hides both the checkbox and
        /// the status icon.
        /// </summary>
        public ProductComponent(string solbetecProductName):this(solbetecProductName, "", null)
        {
            State = ComponentState.ToBeInstalled;
        }

        /// <summary>
        /// The height reacts to desc2 only: "" gives 53 px for one description line, and any other
        /// value gives 74 px. A null desc2 is not equal to "", so it also gives 74. Changing Height
        /// fires Resize, which refits the group box.
        /// </summary>
        public void setDesc(string desc1, string desc2)
        {
            lbProduct2.Text = desc1;
            lbProduct3.Text = desc2;
            if (desc2 == "")
            {
                this.Height = 53;
            }
            else
            {
                this.Height = 74;
            }
        }

        /// <summary>
        /// The group box is moved 5 px above the control and made 5 px taller, so its bottom edge
        /// still meets the control's bottom. For a height of 53 it spans from -5 to 53.
        /// </summary>
        private void ProductComponent_Resize(object sender, System.EventArgs e)
        {
            gbComponent1.Top = -5;
            gbComponent1.Left = 0;
            gbComponent1.Width = this.Width;
            gbComponent1.Height = this.Height + 5;
        }

        public bool isChecked()
        {
            return checkBox.Checked;
        }

        public void uncheck()
        {
            checkBox.Checked = false;
        }

        #region Properties

        public SOSProduct SOSProduct
        {
            get { return sosProduct; }
            set { sosProduct = value; }
        }

        [Browsable(true)]
        [Category("Solbetec")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]        
        public string SolbetecProductName
        {
            get { return lbProduct.Text; }
            set { lbProduct.Text = value; }
        }

        [Browsable(true)]
        [Category("Solbetec")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public string SolbetecProductVersion
        {
            // Returns the label text without its prefix, so the setter and getter round-trip the
            // bare version.
            get 
            {
                if (lbBuild.Text == "")  //don´t throw exception when there is no version (the method .Substring will do it for you)
                {
                    return "";
                }
                return lbBuild.Text.Substring(PRODUCT_VERSION_PREFIX.Length); 
            }
            set 
            { 
                // Null and empty both clear the label, so the getter returns "" for them and no
                // "Build " appears on its own.
                if (value == null || value.Length == 0)
                {
                    lbBuild.Text = "";
                }
                else
                {
                    lbBuild.Text = PRODUCT_VERSION_PREFIX + value; 
                }
            }
        }

        [Browsable(true)]
        [Category("Solbetec")]
        public bool Update
        {
            // The update flag is held only as the label's visibility. Its wording is set
            // separately through setUpdateText.
            get { return lbUpdate.Visible; }
            set { lbUpdate.Visible = value; }
        }

        public void setUpdateText(String text)
        {
            lbUpdate.Text = text;
        }
        
        public void setInfoVisibility(bool visible)
        {
            pbInfo.Visible = visible;
        }

        [Browsable(true)]
        [Category("Solbetec")]
        public bool Checked
        {
            get { return checkBox.Checked; }
            set { checkBox.Checked = value; }
        }

        [Browsable(true)]
        [Category("Solbetec")]
        public bool CheckBoxEnabled
        {
            get { return checkBox.Enabled; }
            set { checkBox.Enabled = value; }
        }

        [Browsable(true)]
        [Category("Solbetec")]
        public ComponentState State
        {
            get { return _State; }
            // The checkbox and the status icon sit in the same corner, so at most one of them is
            // shown. Select shows only the checkbox, ToBeInstalled shows neither, and the three
            // install states show the icon with their own image.
            set
            { 
                _State = value;
                // Stays false for every state except Select, so the checkbox is hidden in all the
                // others.
                bool chkVisible = false;
                switch (_State)
                {
                    case ComponentState.Select:
                        chkVisible = true;
                        pbProgress.Visible = false;
                        break;
                    case ComponentState.ToBeInstalled:
                        pbProgress.Visible = false;
                        break;
                    case ComponentState.Installing:
                        pbProgress.Visible = true;
                        pbProgress.Image = Properties.Resources.Progress;
                        break;
                    case ComponentState.InstalledSuccess:
                        pbProgress.Visible = true;
                        pbProgress.Image = Properties.Resources.OK;
                        break;
                    case ComponentState.InstalledError:
                        pbProgress.Visible = true;
                        pbProgress.Image = Properties.Resources.Exclamation;
                        break;
                }
                checkBox.Visible = chkVisible;
            }
        }
        #endregion
        

        [Category("Solbetec")]
        public event EventHandler InfoClick;

        /// <summary>
        /// Raised again with this row as sender, so handlers get the ProductComponent and its
        /// SOSProduct, not the inner PictureBox.
        /// </summary>
        private void pbInfo_Click(object sender, EventArgs e)
        {
            if (InfoClick != null)
            {
                InfoClick(this, e);
            }
        }

        public event EventHandler CheckBoxCheckedChanged;

        /// <summary>
        /// Fires for changes made in code too, including the Checked and uncheck calls made by the
        /// constructors.
        /// </summary>
        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (CheckBoxCheckedChanged != null)
            {
                CheckBoxCheckedChanged(this, e);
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

        #region Component Designer generated code

        /// <summary>
        /// Designer layout. The sample texts and the checked, disabled checkbox set here are
        /// overwritten by every constructor except the parameterless one.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbComponent1 = new GroupBox();
            this.lbBuild = new Label();
            this.lbUpdate = new Label();
            this.lbProduct = new Label();
            this.pbInfo = new PictureBox();
            this.checkBox = new CheckBox();
            this.pbProgress = new PictureBox();
            this.lbProduct2 = new Label();
            this.lbProduct3 = new Label();
            this.gbComponent1.SuspendLayout();
            ((ISupportInitialize)(this.pbInfo)).BeginInit();
            ((ISupportInitialize)(this.pbProgress)).BeginInit();
            this.SuspendLayout();
            // 
            // gbComponent1
            // 
            this.gbComponent1.Controls.Add(this.lbProduct3);
            this.gbComponent1.Controls.Add(this.lbProduct2);
            this.gbComponent1.Controls.Add(this.lbBuild);
            this.gbComponent1.Controls.Add(this.lbUpdate);
            this.gbComponent1.Controls.Add(this.lbProduct);
            this.gbComponent1.Controls.Add(this.pbInfo);
            this.gbComponent1.Controls.Add(this.checkBox);
            this.gbComponent1.Controls.Add(this.pbProgress);
            this.gbComponent1.Location = new Point(0, -6);
            this.gbComponent1.Name = "gbComponent1";
            this.gbComponent1.Size = new Size(510, 137);
            this.gbComponent1.TabIndex = 3;
            this.gbComponent1.TabStop = false;
            // 
            // lbBuild
            // 
            this.lbBuild.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lbBuild.AutoSize = true;
            this.lbBuild.Location = new Point(322, 16);
            this.lbBuild.Name = "lbBuild";
            this.lbBuild.Size = new Size(75, 15);
            this.lbBuild.TabIndex = 7;
            this.lbBuild.Text = "Build 5.1.3.4";
            // 
            // lbUpdate
            // 
            this.lbUpdate.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lbUpdate.AutoSize = true;
            this.lbUpdate.Location = new Point(411, 16);
            this.lbUpdate.Name = "lbUpdate";
            this.lbUpdate.Size = new Size(47, 15);
            this.lbUpdate.TabIndex = 6;
            this.lbUpdate.Text = "Update";
            // 
            // lbProduct
            // 
            this.lbProduct.AutoSize = true;
            this.lbProduct.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbProduct.Location = new Point(30, 12);
            this.lbProduct.Name = "lbProduct";
            this.lbProduct.Size = new Size(134, 25);
            this.lbProduct.TabIndex = 5;
            this.lbProduct.Text = "SignOn Proxy";
            // 
            // pbInfo
            // 
            this.pbInfo.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.pbInfo.Image = Properties.Resources.Info;
            this.pbInfo.Location = new Point(481, 9);
            this.pbInfo.Name = "pbInfo";
            this.pbInfo.Size = new Size(24, 24);
            this.pbInfo.TabIndex = 4;
            this.pbInfo.TabStop = false;
            this.pbInfo.Click += new EventHandler(this.pbInfo_Click);
            // 
            // checkBox
            // 
            this.checkBox.AutoSize = true;
            this.checkBox.Checked = true;
            this.checkBox.CheckState = CheckState.Checked;
            this.checkBox.Enabled = false;
            this.checkBox.Location = new Point(9, 15);
            this.checkBox.Name = "checkBox";
            this.checkBox.Size = new Size(18, 17);
            this.checkBox.TabIndex = 0;
            this.checkBox.UseVisualStyleBackColor = true;
            this.checkBox.CheckedChanged += new EventHandler(this.checkBox_CheckedChanged);
            // 
            // pbProgress
            // 
            this.pbProgress.Image = Properties.Resources.Progress;
            this.pbProgress.Location = new Point(4, 9);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new Size(24, 24);
            this.pbProgress.TabIndex = 8;
            this.pbProgress.TabStop = false;
            this.pbProgress.Visible = false;
            // 
            // lbProduct2
            // 
            this.lbProduct2.AutoSize = true;
            this.lbProduct2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbProduct2.Location = new Point(30, 35);
            this.lbProduct2.Name = "lbProduct2";
            this.lbProduct2.Size = new Size(146, 25);
            this.lbProduct2.TabIndex = 9;
            this.lbProduct2.Text = "";
            // 
            // lbProduct3
            // 
            this.lbProduct3.AutoSize = true;
            this.lbProduct3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbProduct3.Location = new Point(30, 52);
            this.lbProduct3.Name = "lbProduct3";
            this.lbProduct3.Size = new Size(168, 25);
            this.lbProduct3.TabIndex = 10;
            this.lbProduct3.Text = "";
            // 
            // ProductComponent
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.gbComponent1);
            this.Name = "ProductComponent";
            this.Size = new Size(510, 33);
            this.Resize += new EventHandler(this.ProductComponent_Resize);
            this.gbComponent1.ResumeLayout(false);
            this.gbComponent1.PerformLayout();
            ((ISupportInitialize)(this.pbInfo)).EndInit();
            ((ISupportInitialize)(this.pbProgress)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private IContainer components = null;
        private GroupBox gbComponent1;
        private Label lbBuild;
        private Label lbUpdate;
        private Label lbProduct;
        private PictureBox pbInfo;
        private CheckBox checkBox;
        private PictureBox pbProgress;
        private Label lbProduct3;
        private Label lbProduct2;
    }
}
