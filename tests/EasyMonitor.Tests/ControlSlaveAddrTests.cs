/*
 * Checks that ControlSlaveAddr's Selection, Count and GroupKey follow its ticked check boxes.
 */
using System.Windows.Forms;
using Xunit;

namespace EasyMonitor.Tests
{
    public class ControlSlaveAddrTests
    {
        [Fact]
        public void SelectionGroupKeyAndCountFollowTickedBoxes()
        {
            Ui.Run(() =>
            {
                using (ControlSlaveAddr c = new ControlSlaveAddr())
                {
                    c.Selection = 3;
                    Assert.Equal((3, 1, (ushort)0x0008), (c.Selection, c.Count, c.GroupKey));
                    ((CheckBox)c.Controls["check15"]).Checked = true;
                    // GroupKey sets bit n for each ticked box n: slave 3 gives 0x0008, adding 15
                    // gives 0x8008; with two boxes ticked, Selection reads -1.
                    Assert.Equal((-1, 2, (ushort)0x8008), (c.Selection, c.Count, c.GroupKey));
                    c.Selection = 0;
                    Assert.Equal((0, 1, (ushort)0x0001), (c.Selection, c.Count, c.GroupKey));
                    c.Selection = -1;
                    Assert.Equal((-1, 0, (ushort)0), (c.Selection, c.Count, c.GroupKey));
                }
            });
        }
    }
}
