// Stand-in for the host engineering system: the base types of its object model and event system
// (namespaces Common and Common.Base). It does the host's work in memory; see README.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.Model;
using Siemens.Welrator.Hmi.Utah.Project;

namespace Siemens.Welrator.Hmi.Utah.Common
{
    public interface ICachedObject
    {
        Guid Id { get; }
    }
}

namespace Siemens.Welrator.Hmi.Utah.Common.Base
{
    /// <summary>The host's service container handed to every snap-in.</summary>
    public interface IContext : IServiceProvider
    {
    }

    public interface ISnapIn
    {
        IContext Context { get; }
    }

    public interface IView
    {
        Control Control { get; }
        ISnapIn SnapIn { get; }
        IServiceProvider ServiceProvider { get; }
        bool CanClose();
        bool Close();
    }

    [Flags]
    public enum EventPromoteFlags
    {
        EventPromoteQueueable = 1,
        Global = 2
    }

    /// <summary>The handlers of one host event; delegates of any type are added and removed.</summary>
    public class EventTargets
    {
        private readonly List<Delegate> handlers = new List<Delegate>();

        public int Count => handlers.Count;

        public static EventTargets operator +(EventTargets targets, Delegate handler)
        {
            targets = targets ?? new EventTargets();
            if (handler != null)
                targets.handlers.Add(handler);
            return targets;
        }

        public static EventTargets operator -(EventTargets targets, Delegate handler)
        {
            if (targets != null && handler != null)
            {
                int index = targets.handlers.LastIndexOf(handler);
                if (index >= 0)
                    targets.handlers.RemoveAt(index);
            }
            return targets;
        }

        public void Raise(object sender, EventArgs e)
        {
            foreach (Delegate handler in handlers.ToArray())
            {
                try
                {
                    handler.DynamicInvoke(sender, e);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }

    public interface IEvent
    {
        EventTargets Targets { get; set; }
    }

    public interface IEventManager
    {
        IEvent GetEvent(string name, bool create, EventPromoteFlags flags);
        IEvent this[string name] { get; }
    }

    /// <summary>The host's events by name.</summary>
    public class EventManager : IEventManager
    {
        private class HostEvent : IEvent
        {
            public EventTargets Targets { get; set; } = new EventTargets();
        }

        private readonly Dictionary<string, IEvent> events = new Dictionary<string, IEvent>();

        public IEvent GetEvent(string name, bool create, EventPromoteFlags flags)
        {
            if (!events.TryGetValue(name, out IEvent ev) && create)
                events[name] = ev = new HostEvent();
            return ev;
        }

        public IEvent this[string name] => GetEvent(name, true, EventPromoteFlags.Global);

        public void Raise(string name, object sender, EventArgs e)
        {
            GetEvent(name, false, EventPromoteFlags.Global)?.Targets?.Raise(sender, e);
        }
    }

    public class HmiObjectEventArgs : EventArgs
    {
        public HmiObjectEventArgs(IHmiObject hmiObject)
        {
            Object = hmiObject;
        }

        public IHmiObject Object { get; }
    }

    public delegate void HmiObjectEventHandler(object sender, HmiObjectEventArgs e);

    public class ObjectRenamedEventArgs : HmiObjectEventArgs
    {
        public ObjectRenamedEventArgs(IHmiObject hmiObject) : base(hmiObject)
        {
            Handle = new HmiObjectHandle(hmiObject.Id, hmiObject.HmiType);
        }

        public HmiObjectHandle Handle { get; }
    }

    public delegate void ObjectRenamedEventHandler(object sender, ObjectRenamedEventArgs e);

    public interface IHmiObject
    {
        Guid Id { get; }
        Type HmiType { get; }
        Type SubType { get; }
        string Name { get; }
        string DisplayNameLocalized { get; }
        bool Internal { get; }
        bool Undeletable { set; }
        void Delete();
        IHmiObject BaseHmiObject { get; }
        IHmiObject Device { get; }
        IContext Context { get; }
        HmiObjectHandle Parent { get; }
        object Proxy { get; }
        Type GetDeviceType();
    }

    public interface IPropertyTable
    {
        object this[string name] { get; }
    }

    public interface IHmiObjectContainer
    {
        HmiObjectHandle Container { get; }
    }

    public interface IHmiObjectState
    {
        bool Deleted { get; }
    }

    public enum FolderTypes
    {
        TopLevel,
        Sub
    }

    public interface IHmiFolder
    {
        FolderTypes FolderType { get; }
    }

    public interface IHmiObjectManagerEvents
    {
    }

    public interface IManagerHost
    {
        object this[Type hmiType] { get; }
    }

    /// <summary>The host's object managers, one for each object type.</summary>
    public class ManagerHost : IManagerHost
    {
        private readonly Dictionary<Type, object> managers = new Dictionary<Type, object>();

        public object this[Type hmiType]
        {
            get { return hmiType != null && managers.TryGetValue(hmiType, out object m) ? m : null; }
            set { managers[hmiType] = value; }
        }
    }

    /// <summary>Refers to a project object by its id; resolved through the context's main project.</summary>
    public struct HmiObjectHandle
    {
        public static readonly HmiObjectHandle Empty = new HmiObjectHandle();

        public HmiObjectHandle(Guid id, Type hmiType)
        {
            Id = id;
            HmiType = hmiType;
        }

        public Guid Id { get; }
        public Type HmiType { get; }

        public IHmiObject GetHmiObject(IContext context)
        {
            HmiProject project = (context?.GetService(typeof(IProjectManager)) as IProjectManager)?.GetMainProject() as HmiProject;
            return project?.Find(Id);
        }

        public IHmiObject GetHmiBaseObject(IContext context) => GetHmiObject(context)?.BaseHmiObject;

        public static bool operator ==(HmiObjectHandle a, HmiObjectHandle b) => a.Id == b.Id;
        public static bool operator !=(HmiObjectHandle a, HmiObjectHandle b) => a.Id != b.Id;
        public override bool Equals(object obj) => obj is HmiObjectHandle h && h.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    public static class HmiObjectConstants
    {
        public static bool IsImportProject(IContext context)
        {
            HmiProject project = (context?.GetService(typeof(IProjectManager)) as IProjectManager)?.GetMainProject() as HmiProject;
            return project != null && project.Importing;
        }
    }

    /// <summary>The object types of the host's model.</summary>
    public static class TypeResolver
    {
        public static Type Screen => typeof(HmiScreen);
        public static Type ScreenItem => typeof(HmiScreenItem);
        public static Type Curve => typeof(Model.Curve);
        public static Type XYCurve => typeof(Model.XYCurve);
        public static Type YValueAxis => typeof(Model.YValueAxis);
        public static Type TableColumn => typeof(Model.TableColumn);
        public static Type Device => typeof(HmiDevice);
        public static Type Folder => typeof(HmiFolder);
        public static Type Project => typeof(HmiProject);
        public static Type CopyPasteCommandTarget => typeof(Utils.Serialization.CopyPasteCommandTarget);

        public static bool IsScreen(Type t) => t == typeof(HmiScreen);
        public static bool IsPopupScreen(Type t) => t == typeof(HmiPopupScreen);
        public static bool IsScreenItem(Type t) => t == typeof(HmiScreenItem);
    }

    /// <summary>A text of the host's resources, named by its id.</summary>
    public class MultiLanguageString
    {
        public MultiLanguageString(string resourceId, Type owner)
        {
            ResourceID = resourceId;
        }

        public string ResourceID { get; }
    }

    public class UtahScrollableControl : ScrollableControl
    {
    }

    /// <summary>Holds the layout of a control while it is changed.</summary>
    public class Freezer : IDisposable
    {
        private Control control;

        public Freezer(Control control)
        {
            this.control = control;
            control?.SuspendLayout();
        }

        public void Dispose()
        {
            control?.ResumeLayout();
            control = null;
        }
    }

    public enum HelpSupportType
    {
        None,
        ToolTip
    }

    public interface IHmiHelpObjectSupport
    {
        string GetActualValue(object sender, string key);
        string GetHelpKey(object sender, Point ptMouse);
        string GetHelpString(object sender, Point ptMouse);
        HelpSupportType GetSupportType();
        string HelpFile(object sender);
        Rectangle GetHelpObjectRectangle(object sender);
    }
}
