/*
 * Checks MSIInfo against a package made by Packages, including the exceptions it throws. Also
 * checks frmInfo's two ways of showing component information: an HTML file copied with
 * replacements, and a picture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Bootstrapper;
using Xunit;

namespace Tests.Bootstrapper
{
    public class MsiInfoTests
    {
        [Fact]
        public void ReadsPropertiesOfAPackage()
        {
            Packages packages = new Packages();
            string msi = packages.File("Proxy.msi");
            Assert.Equal("{5B6F3C1A-0D2E-4F7A-9C11-2A3B4C5D6EF1}", MSIInfo.GetPropertyFromMSI(msi, "UpgradeCode"));
            Assert.Null(MSIInfo.GetPropertyFromMSI(msi, "NoSuchProperty"));
            // GetMSIProductVersion strips the braces around the stored version.
            packages.Sql("Proxy.msi", "UPDATE `Property` SET `Value`='{1.2.3.4}' WHERE `Property`='ProductVersion'");
            Assert.Equal("1.2.3.4", MSIInfo.GetMSIProductVersion(msi));
            packages.Sql("Proxy.msi", "DELETE FROM `Property` WHERE `Property`='ProductVersion'");
            // Each failure message names the installer call that failed and its error number. The
            // version read fails both when ProductVersion is missing and when the file doesn't
            // exist.
            Assert.Equal("MsiViewFetch failed: 259", Assert.Throws<Exception>(() => MSIInfo.GetMSIProductVersion(msi)).Message);
            Assert.Equal("MsiOpenDatabase failed: 110", Assert.Throws<Exception>(() => MSIInfo.GetMSIProductVersion(msi + ".none")).Message);
        }
    }

    public class FrmInfoTests
    {
        [Fact]
        public void HtmlIsCopiedWithReplacementsAndSetsTheBackground()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string html = Path.Combine(dir, "info.html");
            File.WriteAllText(html, "<html><BODY text=white BGCOLOR=\"#10204A\">Version %VERSION%</body></html>");
            using (frmInfo info = new frmInfo())
            {
                Color before = info.BackColor;
                info.LoadHTMLFile(html, new Dictionary<string, string> { { "%VERSION%", "7.0.1.5" } });
                // The copy is written as info_tmp.html beside the source, with %VERSION% replaced.
                Assert.Equal("<html><BODY text=white BGCOLOR=\"#10204A\">Version 7.0.1.5</body></html>", File.ReadAllText(Path.Combine(dir, "info_tmp.html")));
                // The body's BGCOLOR sets the form's color, regardless of the case of the tag and
                // attribute.
                Assert.Equal(Color.FromArgb(0x10, 0x20, 0x4A), info.BackColor);

                File.WriteAllText(html, "<body bgcolor=\"#zz\">");
                // A null replacement table is accepted, and a color that can't be parsed leaves
                // the previous one.
                info.LoadHTMLFile(html, null);
                Assert.Equal(Color.FromArgb(0x10, 0x20, 0x4A), info.BackColor);
                // Without whitespace between body and bgcolor the attribute isn't found, so the
                // color again stays the same.
                File.WriteAllText(html, "<bodybgcolor=\"#000000\">");
                info.LoadHTMLFile(html, null);
                Assert.Equal(Color.FromArgb(0x10, 0x20, 0x4A), info.BackColor);
            }
        }

        [Fact]
        public void APictureSizesTheWindow()
        {
            using (frmInfo info = new frmInfo())
            using (Bitmap b = new Bitmap(240, 120))
            {
                info.LoadPicture(b, "7.0.2.9");
                // The window takes the picture's size and shows the same Bitmap object as its
                // background.
                Assert.Equal(new Size(240, 120), info.Size);
                Assert.Same(b, info.BackgroundImage);
            }
        }
    }
}
