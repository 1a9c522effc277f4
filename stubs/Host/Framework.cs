// Stand-in for the host engineering system: the snap-in framework (attach/detach, commands), its
// resource manager with the host window whose pages are the edit frames, and the host context
// that holds all services. It lets the snap-in run; see README.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Config;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.DeviceTypes;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXManager;
using Siemens.Welrator.Hmi.Utah.Project;

namespace Siemens.Welrator.Hmi.Utah.Framework
{
    public enum PreDetachResult
    {
        Detached,
        Cancelled
    }

    public enum VisibleCases
    {
        Creation,
        ContextMenu,
        Deletion
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class UtahSnapInAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class UtahLocalAttribute : Attribute { }

    public interface ISnapInHost
    {
        void Add(Type hmiType, ISnapIn snapIn);
    }

    /// <summary>Which snap-in edits which object type.</summary>
    public class SnapInHost : ISnapInHost
    {
        private readonly Dictionary<Type, ISnapIn> snapIns = new Dictionary<Type, ISnapIn>();

        public void Add(Type hmiType, ISnapIn snapIn) => snapIns[hmiType] = snapIn;

        public ISnapIn this[Type hmiType] => snapIns.TryGetValue(hmiType, out ISnapIn s) ? s : null;
    }

    /// <summary>What the host attaches: Attach runs the snap-in's steps in order, Detach asks it to go.</summary>
    public abstract class SnapInBase : ISnapIn
    {
        public IContext Context { get; private set; }
        protected IEventManager EventManager => Context?.GetService(typeof(IEventManager)) as IEventManager;
        protected IResourceManager ResourceManager => Context?.GetService(typeof(IResourceManager)) as IResourceManager;
        protected IManagerHost ManagerHost => Context?.GetService(typeof(IManagerHost)) as IManagerHost;
        protected ISnapInHost SnapInHost => Context?.GetService(typeof(ISnapInHost)) as ISnapInHost;

        public void Attach(IContext context)
        {
            Context = context;
            DoSetTypeResponsibility();
            DoRegisterEvents();
            DoCreateResources();
            DoHookEvents();
            DoPostAttach();
        }

        public PreDetachResult Detach(bool canCloseQuery) => DoPreDetach(canCloseQuery);

        protected virtual void DoSetTypeResponsibility() { }
        protected virtual void DoRegisterEvents() { }
        protected virtual void DoCreateResources() { }
        protected virtual void DoHookEvents() { }
        protected virtual PreDetachResult DoPreDetach(bool canCloseQuery) => PreDetachResult.Detached;
        protected virtual void DoPostAttach() { }
        public abstract bool IsVisible(Type hmiType, VisibleCases requestedCase);
        public abstract int GetTreeLevel(IHmiObject requestedHmiObject);
    }

    /// <summary>The host's project tree; it is its own view.</summary>
    public class ProjectSnapIn : SnapInBase, IView
    {
        private readonly TreeView tree = new TreeView();

        public override bool IsVisible(Type hmiType, VisibleCases requestedCase) => false;
        public override int GetTreeLevel(IHmiObject requestedHmiObject) => 0;
        Control IView.Control => tree;
        ISnapIn IView.SnapIn => this;
        IServiceProvider IView.ServiceProvider => Context;
        bool IView.CanClose() => true;
        bool IView.Close() => true;
    }

    public interface ICommandTarget
    {
        bool OnCommand(object sender, CommandArgs args);
    }

    public class CommandArgs
    {
        public CommandArgs(string commandId)
        {
            CommandID = commandId;
        }

        public string CommandID { get; }
    }

    public class ObjectEditCommandArgs : CommandArgs
    {
        public ObjectEditCommandArgs(IHmiObject objectToEdit) : base("Project.ObjectEdit")
        {
            ObjectToEdit = objectToEdit;
        }

        public IHmiObject ObjectToEdit { get; }
    }

    public class ViewSelectedEventArgs : EventArgs
    {
        public ViewSelectedEventArgs(object selectedView)
        {
            SelectedView = selectedView;
        }

        public object SelectedView { get; }
    }

    public delegate void ViewSelectedEventHandler(object sender, ViewSelectedEventArgs e);

    /// <summary>The host's service container with every service the snap-in asks for.</summary>
    public class HostContext : ServiceContainer, IContext
    {
        public HostContext()
        {
            AddService(typeof(IContext), this);
            AddService(typeof(IEventManager), Events);
            var managers = new ManagerHost();
            ScreenManager = new ScreenManager(this);
            managers[TypeResolver.Screen] = ScreenManager;
            managers[TypeResolver.Project] = Projects;
            AddService(typeof(IManagerHost), managers);
            AddService(typeof(IProjectManager), Projects);
            Window = new HostWindow(this);
            AddService(typeof(IResourceManager), Window);
            DesignSurfaces = new DesignSurfaceManager(this);
            AddService(typeof(DesignSurfaceManager), DesignSurfaces);
            AddService(typeof(IDesignerEventService), DesignSurfaces.GetService(typeof(IDesignerEventService)));
            AddService(typeof(IDeviceTypeService), DeviceTypes);
            AddService(typeof(IDeviceProxyService), DeviceTypes);
            AddService(typeof(IComponentDeviceService), DeviceTypes);
            AddService(typeof(IConfiguration), new Configuration(AppDomain.CurrentDomain.BaseDirectory));
            AddService(typeof(IHmiHelp), Help);
            Selection = new GlobalSelectionService(Events);
            AddService(typeof(IGlobalSelectionService), Selection);
            AddService(typeof(IGlobalFocusService), Focus);
            AddService(typeof(IOptionsManager), Options);
            AddService(typeof(ISnapInHost), SnapIns);
            AddService(typeof(IFormatterService), new FormatterService());
            AddService(TypeResolver.CopyPasteCommandTarget, new CopyPasteCommandTarget(this));

            const string screens = "Screens:Siemens.Welrator.Hmi.Utah.GraphX.HmiScreen";
            const string popups = "Screens:Siemens.Welrator.Hmi.Utah.GraphX.HmiPopupScreen";
            string[] graphics = { "Graphics:Button", "Graphics:TextField", "Graphics:SwitchButton", "Graphics:NavigationControl", "Template:Softkey" };
            DeviceTypes.Register(typeof(PanelPc), "Pclite_V1", Append(graphics, screens, popups));
            DeviceTypes.Register(typeof(PanelBasic), "Pclite_V1", Append(graphics, screens));
            DeviceTypes.Register(typeof(AnyDevice), "Pclite_V1", Append(graphics, screens, popups));
        }

        /// <summary>Switches the user interface language and tells the snap-ins.</summary>
        public void ChangeCulture(System.Globalization.CultureInfo culture)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            Events.Raise("CultureChanged", this, new HmiObjectEventArgs(null));
        }

        private static string[] Append(string[] list, params string[] more)
        {
            var all = new List<string>(list);
            all.AddRange(more);
            return all.ToArray();
        }

        public EventManager Events { get; } = new EventManager();
        public ProjectManager Projects { get; } = new ProjectManager();
        public ScreenManager ScreenManager { get; }
        public HostWindow Window { get; }
        public DesignSurfaceManager DesignSurfaces { get; }
        public DeviceTypeService DeviceTypes { get; } = new DeviceTypeService();
        public HmiHelpService Help { get; } = new HmiHelpService();
        public GlobalSelectionService Selection { get; }
        public FocusService Focus { get; } = new FocusService();
        public OptionsManager Options { get; } = new OptionsManager();
        public SnapInHost SnapIns { get; } = new SnapInHost();
    }
}

namespace Siemens.Welrator.Hmi.Utah.Framework.Resources
{
    using Siemens.Welrator.Hmi.Utah.Framework;

    public enum ResourceType
    {
        Design,
        Command
    }

    public interface IResource
    {
        void Release();
        bool Enabled { set; }
    }

    public interface IMenuItemResource : IResource
    {
        object MenuItemArgs { get; }
    }

    public interface IFrame
    {
        IHmiObject FolderFrame { set; }
    }

    public interface IEditFrame
    {
        bool Visible { get; set; }
        string Text { get; set; }
        void SetView(IView view);
        string ID { get; }
        IView AssociatedView { get; }
        void SelectTab();
        void CloseEditFrame(IView view);
    }

    public interface IResourceManager
    {
        IResource GetResource(string id, Type owner);
        IResource CreateResource(string id, ResourceType type, object arg, Type owner);
    }

    /// <summary>A command of a menu or tool bar; the host passes it as the sender of its commands.</summary>
    public class CommandResource : IMenuItemResource
    {
        private readonly HostWindow window;

        public CommandResource(HostWindow window, object menuItemArgs)
        {
            this.window = window;
            MenuItemArgs = menuItemArgs;
        }

        public bool Enabled { get; set; } = true;
        public object MenuItemArgs { get; }
        public void Release() => window?.Remove(this);
    }

    /// <summary>A page of the host window: the edit frame of one open editor.</summary>
    public class EditFrame : TabPage, IEditFrame, IResource, IFrame, IView
    {
        private readonly HostWindow window;
        private bool visible = true;

        public EditFrame(HostWindow window, string id)
        {
            this.window = window;
            ID = id;
        }

        public string ID { get; }
        public IView AssociatedView { get; private set; }
        public IHmiObject FolderFrame { get; set; }

        bool IEditFrame.Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public void SetView(IView view)
        {
            AssociatedView = view;
            view.Control.Dock = DockStyle.Fill;
            Controls.Add(view.Control);
        }

        public void SelectTab() => window.Pages.SelectedTab = this;

        public void CloseEditFrame(IView view)
        {
            AssociatedView?.Close();
            Release();
        }

        public void Release() => window.Remove(this);

        Control IView.Control => this;
        ISnapIn IView.SnapIn => AssociatedView?.SnapIn;
        IServiceProvider IView.ServiceProvider => AssociatedView?.ServiceProvider;
        bool IView.CanClose() => AssociatedView?.CanClose() ?? true;

        bool IView.Close()
        {
            CloseEditFrame(this);
            return true;
        }
    }

    /// <summary>The host window and its resource manager: each design resource is a page; selecting
    /// a page makes it the focused view and raises "ViewSelectedEvent".</summary>
    public class HostWindow : Form, IResourceManager
    {
        private readonly IContext context;
        private readonly Dictionary<string, IResource> resources = new Dictionary<string, IResource>();

        public HostWindow(IContext context)
        {
            this.context = context;
            Text = "Screens";
            Size = new Size(800, 600);
            Pages = new TabControl { Dock = DockStyle.Fill };
            Controls.Add(Pages);
            Pages.SelectedIndexChanged += (s, e) => OnPageSelected();
            // Under Mono a page whose handle is made while the tab control has none never shows.
            _ = Pages.Handle;
        }

        public TabControl Pages { get; }

        /// <summary>The pages get the focus first; under Mono focusing a hidden zero-size control
        /// (such as a panning button) on show is an X error that stops painting.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ActiveControl = Pages;
        }

        private static string Key(string id, Type owner) => id + "|" + owner?.FullName;

        public IResource CreateResource(string id, ResourceType type, object arg, Type owner)
        {
            IResource resource = type == ResourceType.Design ? new EditFrame(this, id) : (IResource)new CommandResource(this, arg);
            resources[Key(id, owner)] = resource;
            if (resource is EditFrame page)
            {
                Pages.TabPages.Add(page);
                Pages.SelectedTab = page;
            }
            return resource;
        }

        public IResource GetResource(string id, Type owner) => resources.TryGetValue(Key(id, owner), out IResource r) ? r : null;

        internal void Remove(IResource resource)
        {
            foreach (var entry in new List<KeyValuePair<string, IResource>>(resources))
                if (entry.Value == resource)
                    resources.Remove(entry.Key);
            if (resource is EditFrame page && Pages.TabPages.Contains(page))
            {
                // Under Mono removing the page that holds the focus makes the tab control fail.
                if (ActiveControl != null && page.Contains(ActiveControl))
                    ActiveControl = Pages;
                Pages.TabPages.Remove(page);
                if (Pages.TabCount == 0)
                    OnPageSelected();
            }
        }

        private void OnPageSelected()
        {
            EditFrame page = Pages.SelectedTab as EditFrame;
            (context.GetService(typeof(IGlobalFocusService)) as FocusService).ActiveView = page;
            (context.GetService(typeof(IEventManager)) as EventManager)?.Raise("ViewSelectedEvent", this, new ViewSelectedEventArgs(page));
        }
    }
}
