/*
 * Checks that the plug-in adds one Flash item to the host's menu, and that its single window
 * starts hidden and shows on each click. Close only hides the window and does not dispose it, so a
 * second click can show it again.
 */
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flash.Tests
{
    public class PluginTests
    {
        [Fact]
        public void MenuItemShowsTheFlashWindowOnEveryClick()
        {
            var plugin = new Flash();
            var menu = new ToolStripMenuItem("Plug-ins");
            plugin.AddInMenu(menu);
            plugin.RegisterEvent();

            Assert.Single(menu.DropDownItems);
            ToolStripItem item = menu.DropDownItems[0];
            Assert.Equal("Flash", item.Text);
            Form window = Assert.Single(plugin.EmbededUIs);
            Assert.False(window.Visible);

            item.PerformClick();
            Assert.True(window.Visible);
            window.Close();
            Assert.False(window.Visible);
            Assert.False(window.IsDisposed);

            item.PerformClick();
            Assert.True(window.Visible);
            window.Close();
        }
    }
}
