/*
 * Builds a two-page setup wizard from a component list file and installs the chosen packages one
 * after another. The constructor fills the selection page through loadComponents. It skips
 * sections for the other platform unless Program.installOnAllPlatforms is set, and asks the
 * installer whether a product with the package's UpgradeCode is already present. Checking rows
 * enables Install, which copies the checked rows onto the second page and installs them in list
 * order. exitCode holds the outcome: 0, 1 when the list can't be loaded, or the first failed
 * installer result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Solbetec.Data;
using WindowsInstaller;

namespace Bootstrapper
{
    /// <summary>
    /// Setup wizard: the first page lists the components of the list named by args[0], the second
    /// shows their installation. The list is a DataProviderTextFile: a section per component with
    /// Msi= (relative to the list), Info=, Desc1=, Desc2= and Platform= (x86 or x64).
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Public so the outcome can be read after the form closes; btInstall_Click keeps the first
        /// failure's code.
        /// </summary>
        public int exitCode = 0;
        private List<ProductComponent> rows = new List<ProductComponent>();

        public Form1(string[] args)
        {
            // Must run first, because loadComponents adds rows to plComponents, which is created
            // here.
            InitializeComponent();
            try
            {
                // A missing argument, an unreadable list and a package whose version can't be read
                // all end up here. Rows added before the failure stay on the page.
                loadComponents(args[0]);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error reading the component list! [" + e.Message + "]");
                exitCode = 1;
            }
        }

        private void loadComponents(string listFile)
        {
            // Msi and Info values are resolved against the list's own folder, not the working
            // directory.
            string dir = Path.GetDirectoryName(Path.GetFullPath(listFile));
            string platform = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            DataNode dnList = new DataProviderTextFile(listFile).search("", DataProvider.SearchScope.SubTree);
            foreach (DataNode dn in dnList.childs.Values)
            {
                SOSProduct product = new SOSProduct();
                product.Name = dn.getRdn();
                string msi = "", info = "", desc1 = null, desc2 = "";
                // Msi is mapped with no default value, unlike the other keys.
                dn.mapData("Msi", ref msi);
                dn.mapData("Info", ref info, "");
                // A null default, not "", marks a section without a description, so setDesc is
                // skipped below.
                dn.mapData("Desc1", ref desc1, null);
                dn.mapData("Desc2", ref desc2, "");
                dn.mapData("Platform", ref product.Platform, "");
                // Without "ioap" a component for another platform is left out.
                if (!Program.installOnAllPlatforms && product.Platform != "" && product.Platform != platform)
                {
                    continue;
                }
                product.MsiFile = Path.Combine(dir, msi);
                product.InfoFile = info == "" ? "" : Path.Combine(dir, info);
                // GetMSIProductVersion throws when the package can't be opened or has no
                // ProductVersion, which ends the whole load in the constructor.
                product.Version = MSIInfo.GetMSIProductVersion(product.MsiFile);
                // This is null when the package has no UpgradeCode property, and such a row is
                // never marked as an update.
                product.UpgradeCode = MSIInfo.GetPropertyFromMSI(product.MsiFile, "UpgradeCode");
                string installedProductCode = "";
                if (product.UpgradeCode != null)
                {
                    Msi.hasProductWithUpgradeCodeInstalled(product.UpgradeCode, out installedProductCode);
                }

                // The row starts unchecked with its checkbox enabled. The last argument marks it
                // as an update when a product with the same UpgradeCode was found.
                ProductComponent row = new ProductComponent(product.Name, product.Version, product, false, true, installedProductCode != "");
                if (desc1 != null)
                {
                    row.setDesc(desc1, desc2);
                }
                // With no Info entry, InfoFile stays empty, which hides the info control.
                row.setInfoVisibility(product.InfoFile != "");
                row.CheckBoxCheckedChanged += new EventHandler(row_CheckBoxCheckedChanged);
                row.InfoClick += new EventHandler(row_InfoClick);
                rows.Add(row);
                plComponents.Controls.Add(row);
                // Rows dock to the top in reverse order, so each new row goes to the front.
                row.BringToFront();
            }
        }

        private void row_CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // The button state is recomputed over all rows rather than from the sender, so
            // unchecking one row keeps Install enabled while another row is still checked.
            btInstall.Enabled = rows.Exists(row => row.isChecked());
        }

        private void row_InfoClick(object sender, EventArgs e)
        {
            SOSProduct product = ((ProductComponent)sender).SOSProduct;
            using (frmInfo info = new frmInfo())
            {
                // The extension check ignores case, so .HTM takes the HTML path. Any other
                // extension is loaded as an image.
                string extension = Path.GetExtension(product.InfoFile).ToLower();
                if (extension == ".html" || extension == ".htm")
                {
                    info.LoadHTMLFile(product.InfoFile, new Dictionary<string, string> { { "%VERSION%", product.Version } });
                }
                else
                {
                    info.LoadPicture(new Bitmap(product.InfoFile), product.Version);
                }
                info.ShowDialog(this);
            }
        }

        private void btInstall_Click(object sender, EventArgs e)
        {
            // From here the wizard can only be closed. Close stays disabled until every package
            // has been tried.
            tabControl.SelectedTab = tpInstall;
            btInstall.Visible = btCancel.Visible = false;
            btClose.Visible = true;
            List<ProductComponent> installRows = new List<ProductComponent>();
            foreach (ProductComponent row in rows)
            {
                if (row.isChecked())
                {
                    // These are new rows in the ToBeInstalled state, so the selection rows and
                    // their handlers stay on the first page.
                    ProductComponent installRow = new ProductComponent(row.SolbetecProductName, row.SOSProduct, ProductComponent.ComponentState.ToBeInstalled);
                    installRows.Add(installRow);
                    plInstall.Controls.Add(installRow);
                    installRow.BringToFront();
                }
            }
            foreach (ProductComponent row in installRows)
            {
                row.State = ProductComponent.ComponentState.Installing;
                // Lets the Installing state paint before MsiInstallProduct blocks the UI thread.
                Application.DoEvents();
                Msi.MsiError result = Msi.MsiInstallProduct(row.SOSProduct.MsiFile, "");
                if (result == Msi.MsiError.Success || result == Msi.MsiError.SucessRebootRequired)
                {
                    row.State = ProductComponent.ComponentState.InstalledSuccess;
                }
                else
                {
                    row.State = ProductComponent.ComponentState.InstalledError;
                    // Only the first failure's code is kept, and a failure doesn't stop the
                    // remaining packages.
                    if (exitCode == 0)
                    {
                        exitCode = (int)result;
                    }
                }
            }
            btClose.Enabled = true;
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The tab headers are flat buttons one pixel high, so the pages are switched from code.
        /// Close takes Cancel's place and starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new MyTabControl();
            this.tpSelect = new TabPage();
            this.tpInstall = new TabPage();
            this.lbSelect = new Label();
            this.lbInstall = new Label();
            this.plComponents = new Panel();
            this.plInstall = new Panel();
            this.btInstall = new Button();
            this.btCancel = new Button();
            this.btClose = new Button();
            this.tabControl.SuspendLayout();
            this.tpSelect.SuspendLayout();
            this.tpInstall.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.tabControl.Appearance = TabAppearance.FlatButtons;
            this.tabControl.Controls.Add(this.tpSelect);
            this.tabControl.Controls.Add(this.tpInstall);
            this.tabControl.ItemSize = new Size(0, 1);
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(544, 380);
            this.tabControl.SizeMode = TabSizeMode.Fixed;
            this.tabControl.TabIndex = 0;
            // 
            // tpSelect
            // 
            this.tpSelect.Controls.Add(this.plComponents);
            this.tpSelect.Controls.Add(this.lbSelect);
            this.tpSelect.Name = "tpSelect";
            this.tpSelect.Padding = new Padding(8);
            this.tpSelect.Text = "Select";
            // 
            // lbSelect
            // 
            this.lbSelect.Dock = DockStyle.Top;
            this.lbSelect.Name = "lbSelect";
            this.lbSelect.Size = new Size(520, 30);
            this.lbSelect.Text = "Select the components to install:";
            // 
            // plComponents
            // 
            this.plComponents.AutoScroll = true;
            this.plComponents.Dock = DockStyle.Fill;
            this.plComponents.Name = "plComponents";
            // 
            // tpInstall
            // 
            this.tpInstall.Controls.Add(this.plInstall);
            this.tpInstall.Controls.Add(this.lbInstall);
            this.tpInstall.Name = "tpInstall";
            this.tpInstall.Padding = new Padding(8);
            this.tpInstall.Text = "Install";
            // 
            // lbInstall
            // 
            this.lbInstall.Dock = DockStyle.Top;
            this.lbInstall.Name = "lbInstall";
            this.lbInstall.Size = new Size(520, 30);
            this.lbInstall.Text = "Installing the selected components:";
            // 
            // plInstall
            // 
            this.plInstall.AutoScroll = true;
            this.plInstall.Dock = DockStyle.Fill;
            this.plInstall.Name = "plInstall";
            // 
            // btInstall
            // 
            this.btInstall.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btInstall.Enabled = false;
            this.btInstall.Location = new Point(356, 388);
            this.btInstall.Name = "btInstall";
            this.btInstall.Size = new Size(83, 23);
            this.btInstall.TabIndex = 1;
            this.btInstall.Text = "Install";
            this.btInstall.UseVisualStyleBackColor = true;
            this.btInstall.Click += new EventHandler(this.btInstall_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btCancel.Location = new Point(449, 388);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(83, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new EventHandler(this.btClose_Click);
            // 
            // btClose
            // 
            this.btClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btClose.Enabled = false;
            this.btClose.Location = new Point(449, 388);
            this.btClose.Name = "btClose";
            this.btClose.Size = new Size(83, 23);
            this.btClose.TabIndex = 3;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Visible = false;
            this.btClose.Click += new EventHandler(this.btClose_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(544, 420);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btInstall);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Solbetec SignOn Solutions 7.0 Setup";
            this.tabControl.ResumeLayout(false);
            this.tpSelect.ResumeLayout(false);
            this.tpInstall.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private MyTabControl tabControl;
        private TabPage tpSelect;
        private TabPage tpInstall;
        private Label lbSelect;
        private Label lbInstall;
        private Panel plComponents;
        private Panel plInstall;
        private Button btInstall;
        private Button btCancel;
        private Button btClose;
    }
}
