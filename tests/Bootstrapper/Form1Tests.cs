/*
 * Drives Form1 against package files made by Packages. The tests cover loading a list, enabling
 * Install from the checkboxes, installing, reporting failures through exitCode and filtering by
 * platform. Rows are found by control name and sorted by their position on screen.
 * Program.installOnAllPlatforms is static, so each test's Dispose clears it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bootstrapper;
using Xunit;
using State = Bootstrapper.ProductComponent.ComponentState;

namespace Tests.Bootstrapper
{
    public class Form1Tests : IDisposable
    {
        readonly Packages packages = new Packages();
        /// <summary>
        /// There are two sections, and only the first has Info and Desc1, so only it gets an info
        /// file and a description.
        /// </summary>
        const string TwoComponents = "[SignOn Proxy]\nMsi=Proxy.msi\nInfo=info.html\nDesc1=one\n[SignOn Client]\nMsi=Client.msi\n";

        public void Dispose()
        {
            Program.installOnAllPlatforms = false;
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            // Single makes the lookup fail when the name matches no control or more than one.
            return (T)parent.Controls.Find(name, true).Single();
        }

        static ProductComponent[] Rows(Form1 form, string panel)
        {
            // Sorting by Top gives the on-screen order, which the asserts below expect to match
            // the list order.
            return Find<Panel>(form, panel).Controls.OfType<ProductComponent>().OrderBy(row => row.Top).ToArray();
        }

        [Fact]
        public void ListsComponentsAndInstallsTheCheckedOnes()
        {
            string list = packages.List(TwoComponents);
            using (Form1 form = new Form1(new[] { list }))
            {
                form.Show();
                Assert.Equal(0, form.exitCode);
                ProductComponent[] rows = Rows(form, "plComponents");
                Assert.Equal(new[] { "SignOn Proxy", "SignOn Client" }, rows.Select(row => row.SolbetecProductName));
                // The versions come from the package files, not from the list.
                Assert.Equal(new[] { "7.0.1.5", "7.0.2.9" }, rows.Select(row => row.SolbetecProductVersion));
                Assert.False(rows[0].Update);
                Assert.Equal(Path.Combine(packages.Dir, "info.html"), rows[0].SOSProduct.InfoFile);

                Button install = Find<Button>(form, "btInstall");
                Assert.False(install.Enabled);
                rows[0].Checked = true;
                Assert.True(install.Enabled);
                rows[1].Checked = true;
                // Checking and then unchecking the second row must not disable Install while the
                // first row is still checked.
                rows[1].Checked = false;
                Assert.True(install.Enabled);
                install.PerformClick();

                ProductComponent installed = Assert.Single(Rows(form, "plInstall"));
                Assert.Equal("SignOn Proxy", installed.SolbetecProductName);
                Assert.Equal(State.InstalledSuccess, installed.State);
                Assert.True(Find<Button>(form, "btClose").Enabled);
                Assert.Equal(0, form.exitCode);
            }
            // A second form sees the installed Proxy through its UpgradeCode and marks only that
            // row as an update.
            using (Form1 again = new Form1(new[] { list }))
            {
                again.Show();
                ProductComponent[] rows = Rows(again, "plComponents");
                Assert.True(rows[0].Update);
                Assert.False(rows[1].Update);
            }
        }

        [Fact]
        public void AFailingPackageGivesItsCodeAndTheOthersStillInstall()
        {
            using (Form1 form = new Form1(new[] { packages.List(TwoComponents) }))
            {
                form.Show();
                foreach (ProductComponent row in Rows(form, "plComponents"))
                {
                    row.Checked = true;
                }
                // Overwriting the package after loading lets the list load but makes the
                // installation fail.
                File.WriteAllText(packages.File("Proxy.msi"), "not a package");
                Find<Button>(form, "btInstall").PerformClick();

                Assert.Equal(new[] { State.InstalledError, State.InstalledSuccess }, Rows(form, "plInstall").Select(row => row.State).ToArray());
                // The installer's result for the broken package becomes the exit code, and Client
                // still installs.
                Assert.Equal(1619, form.exitCode);
            }
        }

        [Fact]
        public void AnUnreadableListIsShownAndGivesANonZeroExitCode()
        {
            string shown = null;
            // The message box blocks the constructor, so a timer running in its message loop
            // closes any open form and records that one was shown.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    shown = open.GetType().Name;
                    open.Close();
                }
            };
            closer.Start();
            // The section has no Msi, so loading fails.
            using (Form1 form = new Form1(new[] { packages.List("[A]\nInfo=a.html\n") }))
            {
                closer.Stop();
                Assert.Equal(1, form.exitCode);
            }
            Assert.NotNull(shown);
        }

        [Fact]
        public void ComponentsForAnotherPlatformNeedIoap()
        {
            string other = Environment.Is64BitOperatingSystem ? "x86" : "x64";
            string mine = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            string list = packages.List("[A]\nMsi=Proxy.msi\nPlatform=" + other + "\n[B]\nMsi=Client.msi\nPlatform=" + mine + "\n");
            using (Form1 form = new Form1(new[] { list }))
            {
                Assert.Equal(new[] { "B" }, Rows(form, "plComponents").Select(row => row.Name));
            }
            // Set here and cleared in Dispose, so later tests see the default.
            Program.installOnAllPlatforms = true;
            using (Form1 form = new Form1(new[] { list }))
            {
                Assert.Equal(new[] { "A", "B" }, Rows(form, "plComponents").Select(row => row.Name));
            }
        }
    }
}
