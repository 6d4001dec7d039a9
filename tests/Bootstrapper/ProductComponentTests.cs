/*
 * Checks ProductComponent's constructor flags, what each ComponentState shows, how descriptions
 * set the row height, and which object raises the checkbox event.
 */
using System.Linq;
using System.Windows.Forms;
using Bootstrapper;
using Xunit;
using State = Bootstrapper.ProductComponent.ComponentState;

namespace Tests.Bootstrapper
{
    public class ProductComponentTests
    {
        [Fact]
        public void StateShowsTheCheckboxOnlyWhileSelectingAndAnIconWhileInstalling()
        {
            using (Form form = new Form())
            {
                // The arguments after the product are: checked, checkbox enabled, and update.
                ProductComponent row = new ProductComponent("P", "1.2.3.4", new SOSProduct(), true, false, true);
                form.Controls.Add(row);
                form.Show();
                CheckBox checkBox = Form1Tests.Find<CheckBox>(row, "checkBox");
                PictureBox progress = Form1Tests.Find<PictureBox>(row, "pbProgress");
                Assert.True(row.Checked);
                Assert.False(row.CheckBoxEnabled);
                Assert.True(row.Update);
                Assert.Equal("1.2.3.4", row.SolbetecProductVersion);
                Assert.True(checkBox.Visible);
                Assert.False(progress.Visible);

                // Every installing state hides the checkbox and shows the progress picture with an
                // image.
                foreach (State state in new[] { State.Installing, State.InstalledSuccess, State.InstalledError })
                {
                    row.State = state;
                    Assert.False(checkBox.Visible);
                    Assert.True(progress.Visible);
                    Assert.NotNull(progress.Image);
                }
                // ToBeInstalled, the state used on the install page, shows neither control.
                row.State = State.ToBeInstalled;
                Assert.False(progress.Visible);
                Assert.False(checkBox.Visible);

                ProductComponent plain = new ProductComponent("Q");
                form.Controls.Add(plain);
                Assert.Equal(State.ToBeInstalled, plain.State);
                // The one-argument constructor gives no version and starts in ToBeInstalled.
                Assert.Equal("", plain.SolbetecProductVersion);
                plain.setDesc("a", "");
                Assert.Equal(53, plain.Height);
                plain.setDesc("a", "b");
                // A second description line adds 21 pixels: 53 with one line, 74 with two.
                Assert.Equal(74, plain.Height);
            }
        }

        [Fact]
        public void EventsComeFromTheRow()
        {
            ProductComponent row = new ProductComponent("P", "1", new SOSProduct());
            object sender = null;
            row.CheckBoxCheckedChanged += (s, e) => sender = s;
            // Unchecking a row that is already unchecked raises no event.
            row.uncheck();
            Assert.Null(sender);
            Form1Tests.Find<CheckBox>(row, "checkBox").Checked = true;
            // Handlers get the row as sender, not the CheckBox, which lets Form1 cast it to
            // ProductComponent.
            Assert.Same(row, sender);
            Assert.True(row.isChecked());
        }
    }
}
