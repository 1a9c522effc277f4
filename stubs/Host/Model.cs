// Stand-in for the host engineering system: its in-memory project model (projects, folders,
// devices, screens, screen items, curves, navigation nodes) and the device interfaces. One object
// has one Guid; a value set through a member and read through IPropertyTable is the same value.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.Project;
using Siemens.Welrator.Hmi.Utah.ScreenNavigation;

namespace Siemens.Welrator.Hmi.Utah.Model
{
    /// <summary>A project object; it registers itself with its project and its parent.</summary>
    public class HmiObject : IHmiObject, ICachedObject, IPropertyTable, IHmiObjectState, IHmiObjectContainer
    {
        /// <summary>
        /// Each object's constructor adds it to its parent's Children and to its project's Guid
        /// registry, taking the project from the parent or being the project itself, so a project
        /// must be built before anything beneath it; Delete undoes both steps. Host events go out
        /// through the EventManager service found in the project's context, and a screen holds them
        /// back while its SuspendEvents count is above zero. A screen copies its device's type name
        /// and screen size into its property table when it is created, and its
        /// IHmiScreen.GetDeviceType turns that name back into a Type by searching the loaded
        /// assemblies. DeviceTypeService keys its catalog by device Type, splits each registered
        /// "Category:Name" string at its first colon, and answers IsHmiTypeValidOnDevice from the
        /// "Screens" components of the type it is given.
        /// </summary>
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly Dictionary<string, string> localizedNames = new Dictionary<string, string>();

        public HmiObject(HmiObject parent, string name, Type subType = null)
        {
            ParentObject = parent;
            Name = name;
            SubType = subType ?? GetType();
            Project = parent != null ? parent.Project : this as HmiProject;
            parent?.Children.Add(this);
            Project?.Register(this);
        }

        public HmiProject Project { get; }
        public HmiObject ParentObject { get; }
        public List<HmiObject> Children { get; } = new List<HmiObject>();
        public Guid Id { get; } = Guid.NewGuid();
        public Type HmiType => GetType();
        public Type SubType { get; }
        public string Name { get; private set; }
        public bool Internal { get; set; }
        public bool Undeletable { get; set; }
        public bool Deleted { get; private set; }
        public IHmiObject BaseHmiObject => this;
        public IContext Context => Project?.ProjectContext;
        public HmiObjectHandle Handle => new HmiObjectHandle(Id, HmiType);
        public HmiObjectHandle Parent => ParentObject == null ? HmiObjectHandle.Empty : ParentObject.Handle;
        public virtual object Proxy => Device;

        public string DisplayNameLocalized =>
            localizedNames.TryGetValue(CultureInfo.CurrentUICulture.Name, out string text) ? text : Name;

        public IHmiObject Device
        {
            get
            {
                HmiObject o = this;
                while (o != null && !(o is HmiDevice))
                    o = o.ParentObject;
                return o;
            }
        }

        /// <summary>The screen that holds this object, or the parent for objects outside a screen.</summary>
        public HmiObjectHandle Container
        {
            get
            {
                for (HmiObject o = ParentObject; o != null; o = o.ParentObject)
                    if (o is HmiScreen)
                        return o.Handle;
                return Parent;
            }
        }

        public object this[string name]
        {
            get { return properties.TryGetValue(name, out object value) ? value : null; }
            set { properties[name] = value; }
        }

        public virtual Type GetDeviceType() => (Device as HmiDevice)?.DeviceType;

        public void SetLocalizedName(string culture, string text) => localizedNames[culture] = text;

        public void Rename(string newName)
        {
            Name = newName;
            Raise("ObjectRenamed", new ObjectRenamedEventArgs(this));
        }

        public void Delete()
        {
            if (Undeletable)
                throw new InvalidOperationException(Name + " can't be deleted");
            Deleted = true;
            ParentObject?.Children.Remove(this);
            Project?.Unregister(this);
            Raise("ObjectDeleted", new HmiObjectEventArgs(this));
        }

        protected virtual bool EventsSuspended => false;

        /// <summary>Raises a host event with this object as sender.</summary>
        protected void Raise(string eventName, EventArgs e)
        {
            if (!EventsSuspended && Context?.GetService(typeof(IEventManager)) is EventManager events)
                events.Raise(eventName, this, e);
        }
    }

    public class HmiProject : HmiObject, IHmiProject
    {
        private readonly Dictionary<Guid, HmiObject> objects = new Dictionary<Guid, HmiObject>();

        public HmiProject(IContext context, string name) : base(null, name)
        {
            ProjectContext = context;
            if (context.GetService(typeof(IProjectManager)) is ProjectManager manager)
                manager.MainProject = this;
        }

        public IContext ProjectContext { get; }
        public bool Importing { get; set; }
        public IEnumerable<HmiObject> Objects => objects.Values;

        public HmiObject Find(Guid id) => objects.TryGetValue(id, out HmiObject o) ? o : null;
        internal void Register(HmiObject o) => objects[o.Id] = o;
        internal void Unregister(HmiObject o) => objects.Remove(o.Id);

        public void Close()
        {
            Raise("ProjectClosed", new HmiObjectEventArgs(this));
            if (ProjectContext.GetService(typeof(IProjectManager)) is ProjectManager manager && manager.MainProject == this)
                manager.MainProject = null;
        }
    }

    public class HmiFolder : HmiObject, IHmiFolder
    {
        public HmiFolder(HmiObject parent, string name, FolderTypes folderType) : base(parent, name)
        {
            FolderType = folderType;
        }

        public FolderTypes FolderType { get; }
    }

    /// <summary>A device; changing its type or screen size raises "DeviceSizeChanged". Its defaults
    /// (e.g. "ViewZoom") are its property table, which it hands out as the screens' device proxy.</summary>
    public class HmiDevice : HmiObject, IHmiDevice, IHmiDeviceProxy
    {
        private Type deviceType;
        private Size screenSize;

        public HmiDevice(HmiObject parent, string name, Type deviceType, Size screenSize) : base(parent, name)
        {
            this.deviceType = deviceType;
            this.screenSize = screenSize;
        }

        public Type DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; Raise("DeviceSizeChanged", new DeviceTypeChangeEventArgs()); }
        }

        public Size ScreenSize
        {
            get { return screenSize; }
            set { screenSize = value; Raise("DeviceSizeChanged", new DeviceTypeChangeEventArgs()); }
        }

        public IDeviceTypeInfo GetDeviceTypeInfo() =>
            (Context?.GetService(typeof(IDeviceTypeService)) as IDeviceTypeService)?.GetDeviceTypeInfo(DeviceType, false);

        public object GetDefaultValue(string propertyName, out PropertyResults result)
        {
            object value = this[propertyName];
            result = value != null ? PropertyResults.Ok : PropertyResults.Error;
            return value;
        }
    }

    public class Curve : HmiObject
    {
        public Curve(HmiObject parent, string name) : base(parent, name) { }
    }

    public class XYCurve : HmiObject
    {
        public XYCurve(HmiObject parent, string name) : base(parent, name) { }
    }

    public class YValueAxis : HmiObject
    {
        public YValueAxis(HmiObject parent, string name) : base(parent, name) { }
    }

    public class TableColumn : HmiObject
    {
        public TableColumn(HmiObject parent, string name) : base(parent, name) { }
    }
}

namespace Siemens.Welrator.Hmi.Utah.DeviceTypes
{
    /// <summary>Device types of the stand-in catalog; see HostContext.</summary>
    public class PanelPc { }
    public class PanelBasic { }
    public class AnyDevice { }
}

namespace Siemens.Welrator.Hmi.Utah.GraphX
{
    using Siemens.Welrator.Hmi.Utah.Model;

    public interface IHmiScreen
    {
        string DisplayNameLocalized { get; }
        void SuspendEvents();
        void ResumeEvents();
        Type GetDeviceType();
        bool IsOverView { get; }
        bool IsTemplate { get; }
        string ScreenDeviceType { get; set; }
        Size ScreenDeviceSize { get; set; }
    }

    public interface IScreenManager
    {
        void AdaptToDevice(IHmiScreen screen);
        IHmiScreen GetOverviewPicture(IHmiDevice device);
        IHmiScreen GetTemplate(IHmiObject device);
    }

    /// <summary>A screen; it takes its device's type and size when it is created.</summary>
    public class HmiScreen : HmiObject, IHmiScreen
    {
        private int suspended;

        public HmiScreen(HmiObject parent, string name, bool isTemplate = false, bool isOverView = false) : base(parent, name)
        {
            IsTemplate = isTemplate;
            IsOverView = isOverView;
            if (Device is HmiDevice device)
            {
                ScreenDeviceType = device.DeviceType.ToString();
                ScreenDeviceSize = device.ScreenSize;
            }
        }

        public bool IsTemplate { get; }
        public bool IsOverView { get; }

        public string ScreenDeviceType
        {
            get { return this["ScreenDeviceType"] as string; }
            set { this["ScreenDeviceType"] = value; }
        }

        public Size ScreenDeviceSize
        {
            get { return this["ScreenDeviceSize"] is Size size ? size : Size.Empty; }
            set { this["ScreenDeviceSize"] = value; }
        }

        protected override bool EventsSuspended => suspended > 0;

        public void SuspendEvents() => suspended++;
        public void ResumeEvents() => suspended--;

        /// <summary>The device type the screen was made for, named by ScreenDeviceType (as an
        /// IHmiObject it answers the type of the device it belongs to).</summary>
        Type IHmiScreen.GetDeviceType()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = ScreenDeviceType == null ? null : assembly.GetType(ScreenDeviceType, false);
                if (t != null)
                    return t;
            }
            return base.GetDeviceType();
        }
    }

    public class HmiPopupScreen : HmiScreen
    {
        public HmiPopupScreen(HmiObject parent, string name) : base(parent, name) { }
    }

    /// <summary>A screen item; its sub type is the component class that shows it, its texts and
    /// "Bounds" are in its property table.</summary>
    public class HmiScreenItem : HmiObject
    {
        public HmiScreenItem(HmiObject parent, string name, Type viewType, Rectangle bounds) : base(parent, name, viewType)
        {
            this["Bounds"] = bounds;
        }
    }
}

namespace Siemens.Welrator.Hmi.Utah.ScreenNavigation
{
    using Siemens.Welrator.Hmi.Utah.Model;

    public interface IScreenNavNode
    {
        HmiObjectHandle ScreenObjectHandle { get; }
    }

    /// <summary>The navigation node of a screen, which navigation buttons refer to.</summary>
    public class ScreenNavNode : HmiObject, IScreenNavNode
    {
        private readonly HmiScreen screen;

        public ScreenNavNode(HmiObject parent, string name, HmiScreen screen) : base(parent, name)
        {
            this.screen = screen;
        }

        public HmiObjectHandle ScreenObjectHandle => screen == null ? HmiObjectHandle.Empty : screen.Handle;
    }
}

namespace Siemens.Welrator.Hmi.Utah.Device
{
    public interface IHmiDevice : IHmiObject
    {
        Type DeviceType { get; }
        Size ScreenSize { get; }
        IDeviceTypeInfo GetDeviceTypeInfo();
    }

    public interface IDeviceTypeInfo
    {
        string InternalVersionAndName { get; }
    }

    public interface IDeviceTypeService
    {
        IDeviceTypeInfo GetDeviceTypeInfo(Type deviceType, bool flag);
    }

    public interface IDeviceProxyService
    {
        bool IsHmiTypeValidOnDevice(Type hmiType, string screenTypeFullName);
    }

    public interface IComponentInfo
    {
        string ComponentName { get; }
    }

    public interface IDeviceDescription
    {
        IComponentInfo[] FilterComponents(string category);
    }

    public enum PropertyResults
    {
        Error,
        Ok
    }

    public interface IHmiDeviceProxy
    {
        object GetDefaultValue(string propertyName, out PropertyResults result);
    }

    public class DeviceTypeChangeEventArgs : EventArgs
    {
    }

    public delegate void DeviceTypeChangeEventHandler(object sender, DeviceTypeChangeEventArgs e);

    /// <summary>The host's device catalog: for each device type its device assembly name and its
    /// components by category ("Graphics", "Template", and "Screens" for the screen classes it takes).</summary>
    public class DeviceTypeService : IDeviceTypeService, IDeviceProxyService, IComponentDeviceService
    {
        private class ComponentInfo : IComponentInfo
        {
            public string Category;
            public string ComponentName { get; set; }
        }

        private class Entry : IDeviceTypeInfo, IDeviceDescription
        {
            public string InternalVersionAndName { get; set; }
            public List<ComponentInfo> Components = new List<ComponentInfo>();

            public IComponentInfo[] FilterComponents(string category) =>
                Components.Where(c => c.Category == category).ToArray<IComponentInfo>();
        }

        private readonly Dictionary<Type, Entry> entries = new Dictionary<Type, Entry>();

        /// <summary>Registers a device type; each component is given as "Category:Name".</summary>
        public void Register(Type deviceType, string internalVersionAndName, params string[] components)
        {
            var entry = new Entry { InternalVersionAndName = internalVersionAndName };
            foreach (string component in components)
            {
                string[] parts = component.Split(new[] { ':' }, 2);
                entry.Components.Add(new ComponentInfo { Category = parts[0], ComponentName = parts[1] });
            }
            entries[deviceType] = entry;
        }

        private Entry Find(Type deviceType) => deviceType != null && entries.TryGetValue(deviceType, out Entry e) ? e : null;

        public IDeviceTypeInfo GetDeviceTypeInfo(Type deviceType, bool flag) => Find(deviceType);

        public IDeviceDescription GetDeviceDescription(Type deviceType) => Find(deviceType);

        public bool IsHmiTypeValidOnDevice(Type hmiType, string screenTypeFullName) =>
            Find(hmiType)?.FilterComponents("Screens").Any(c => c.ComponentName == screenTypeFullName) ?? false;
    }
}
