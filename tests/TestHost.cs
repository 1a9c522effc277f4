/*
 * Sets up and tears down one test: the HostContext, the sample project, an attached ScreenSnapIn
 * and a shown window. It also offers helpers that send commands, open screens, pump messages and
 * reach private members by reflection. Tests call Open or Edit, which send the object-edit command
 * and pump, and read the result from SnapIn.Documents. Dispose detaches the snap-in and disposes
 * the window.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Example;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    /// <summary>The host's part for one test: the stand-in context with the sample project, the
    /// snap-in attached as the host attaches it, and the host window shown.</summary>
    public sealed class TestHost : IDisposable
    {
        public TestHost()
        {
            // Context and SnapIn are created by their initializers before this body runs, so the
            // sample project is built on the context before the snap-in attaches to it.
            Sample = new SampleProject(Context);
            SnapIn.Attach(Context);
            Context.Window.Show();
            Pump();
        }

        public HostContext Context { get; } = new HostContext();
        public SampleProject Sample { get; }
        public ScreenSnapIn SnapIn { get; } = new ScreenSnapIn();
        public TabControl Pages => Context.Window.Pages;

        /// <summary>
        /// Returns whether the snap-in handled the command with this id.
        /// </summary>
        public bool Command(string id, object sender = null) => ((ICommandTarget)SnapIn).OnCommand(sender, new CommandArgs(id));

        public bool Edit(IHmiObject hmiObject)
        {
            // The window messages caused by the command are pumped before the result is returned.
            bool eaten = ((ICommandTarget)SnapIn).OnCommand(null, new ObjectEditCommandArgs(hmiObject));
            Pump();
            return eaten;
        }

        public DocumentView Open(IHmiObject screen)
        {
            Edit(screen);
            // Only a screen the snap-in actually opened has an entry under its Id.
            return (DocumentView)SnapIn.Documents[screen.Id];
        }

        /// <summary>
        /// The view's Control is taken as the device view.
        /// </summary>
        public static DeviceBase DeviceView(DocumentView view) => (DeviceBase)((IView)view).Control;

        /// <summary>
        /// Looks up a private instance field on the runtime type; fields declared only in a base
        /// class are not found, and an unknown name fails with a null reference.
        /// </summary>
        public static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Invokes the first method with the given name and argument count, public or not, which
        /// lets tests call protected mouse and focus handlers directly.
        /// </summary>
        public static void Call(object owner, string name, params object[] args) =>
            owner.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(owner, args);

        public static void Pump()
        {
            // Ten rounds of DoEvents with a 5 ms pause give queued messages and their follow-ups
            // at least about 50 ms to be handled.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            // The snap-in is detached before the window it shows its pages in is disposed.
            SnapIn.Detach(false);
            Context.Window.Dispose();
        }
    }
}
