// Stand-in for Add-in Express (AddinExpress.MSO) and Office's command bars (Microsoft.Office.Core):
// only the members that the add-in calls, under their real names. There is no COM here: the host
// part (Program.cs) creates the module and raises AfterAddinInitialize itself.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public enum ADXOfficeHostApp { ohaOutlook }

    public static class ADXExceptions { }

    public class ADXAddinModule
    {
        public event EventHandler AfterAddinInitialize;

        public string AddinName { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public object HostApplication { get; private set; }

        public static ADXAddinModule CurrentInstance { get; private set; }

        public virtual IContainer GetContainer() { return null; }

        public virtual void UninstallControls() { }

        // No COM registration on this machine: the host finds the add-in by its ProgId.
        public static void ADXRegister(Type t) { }
        public static void ADXUnregister(Type t) { }

        internal void Connect(object hostApplication)
        {
            HostApplication = hostApplication;
            CurrentInstance = this;
            AfterAddinInitialize?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Office.Core
{
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : List<CommandBar>
    {
        public CommandBar this[object Index]
        {
            get { return Find(b => string.Equals(b.Name, (string)Index, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class CommandBar
    {
        public string Name { get; internal set; }
        public CommandBarControls Controls { get; } = new CommandBarControls();

        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            return Controls.Find(c => Equals(c.Tag, Tag));
        }
    }

    public class CommandBarControls : List<CommandBarControl>
    {
        // Type left missing gives a button, as in Office.
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarButton button = new CommandBarButton();
            Add(button);
            return button;
        }
    }

    public class CommandBarControl
    {
        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public void Execute()
        {
            bool cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }
}
