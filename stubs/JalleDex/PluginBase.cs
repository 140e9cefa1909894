// Stand-in for the host test platform's SDK, which can't be had here: the base class of a plug-in,
// with just the members that a plug-in overrides.
using System.Windows.Forms;

namespace JalleDex.Core
{
    public abstract class PluginBase
    {
        public abstract Control[] EmbededControls { get; }

        public abstract Form[] EmbededUIs { get; }

        public abstract string Name { get; }

        public abstract void AddInMenu(ToolStripMenuItem menu);

        public abstract void RegisterEvent();
    }
}
