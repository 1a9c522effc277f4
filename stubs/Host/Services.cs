// Stand-in for the host engineering system: its services (global selection and focus, options,
// help, find/replace interfaces, configuration, error output, clipboard serialization, helpers,
// project manager, library, theme). Each computes from what it is given; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXManager;
using Siemens.Welrator.Hmi.Utah.Model;

namespace Siemens.Welrator.Hmi.Utah.Common.Services
{
    public interface IGlobalSelectionService : ISelectionService
    {
    }

    /// <summary>The selection across all editors. SelectionChanging is raised when the new selection
    /// is already in place, so a handler may replace it; "GlobalSelectionChanged" follows.</summary>
    public class GlobalSelectionService : IGlobalSelectionService
    {
        private readonly EventManager events;
        private ArrayList selection = new ArrayList();
        private int version;

        public GlobalSelectionService(EventManager events)
        {
            this.events = events;
        }

        public event EventHandler SelectionChanging;
        public event EventHandler SelectionChanged;

        public object PrimarySelection => selection.Count > 0 ? selection[0] : null;
        public int SelectionCount => selection.Count;
        public bool GetComponentSelected(object component) => selection.Contains(component);
        public ICollection GetSelectedComponents() => selection.ToArray();
        public void SetSelectedComponents(ICollection components) => SetSelectedComponents(components, SelectionTypes.Replace);

        /// <summary>
        /// The selectionType argument is ignored in this stub, so every call replaces the whole
        /// selection. The ISelectionService contract has SelectionTypes.Add, Remove and Toggle
        /// change only the given components.
        /// </summary>
        public void SetSelectedComponents(ICollection components, SelectionTypes selectionType)
        {
            selection = new ArrayList(components ?? new object[0]);
            int current = ++version;
            SelectionChanging?.Invoke(this, EventArgs.Empty);
            if (current != version)
                return; // a handler set another selection, which has been announced already
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            events.Raise("GlobalSelectionChanged", this, EventArgs.Empty);
        }
    }

    public interface IGlobalFocusService
    {
        IView ActiveView { get; }
    }

    public class FocusService : IGlobalFocusService
    {
        public IView ActiveView { get; set; }
    }

    public interface IOptionsManager
    {
        void AddRoot(MultiLanguageString root, int position);
        void AddChild(string parentId, Type settingsType, Type optionsPageType, MultiLanguageString page, int position);
    }

    /// <summary>The tree of option pages, and the option values the editors read.</summary>
    public class OptionsManager : IOptionsManager
    {
        public class Page
        {
            public string Id;
            public int Position;
            public Type SettingsType;
            public Type PageType;
            public List<Page> Children = new List<Page>();
        }

        public List<Page> Roots { get; } = new List<Page>();
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void AddRoot(MultiLanguageString root, int position) =>
            Roots.Add(new Page { Id = root.ResourceID, Position = position });

        public void AddChild(string parentId, Type settingsType, Type optionsPageType, MultiLanguageString page, int position) =>
            Roots.First(r => r.Id == parentId).Children.Add(new Page { Id = page.ResourceID, Position = position, SettingsType = settingsType, PageType = optionsPageType });
    }

    public enum HelpKeyModes
    {
        Verbose
    }

    public interface IHmiHelp
    {
        void RegisterHelpInterface(object helpObject, object helpSupport, HelpKeyModes mode = HelpKeyModes.Verbose, bool flag = false);
        void UnregisterHelp(object helpObject);
    }

    /// <summary>Keeps help registrations and answers tooltips through IHmiHelpObjectSupport.</summary>
    public class HmiHelpService : IHmiHelp
    {
        private readonly Dictionary<object, object> registrations = new Dictionary<object, object>();

        public void RegisterHelpInterface(object helpObject, object helpSupport, HelpKeyModes mode = HelpKeyModes.Verbose, bool flag = false) =>
            registrations[helpObject] = helpSupport;

        public void UnregisterHelp(object helpObject) => registrations.Remove(helpObject);

        public bool IsRegistered(object helpObject) => registrations.ContainsKey(helpObject);

        public string GetToolTip(object helpObject, Point ptMouse)
        {
            registrations.TryGetValue(helpObject, out object support);
            var help = support as IHmiHelpObjectSupport;
            return help != null && help.GetSupportType() == HelpSupportType.ToolTip ? help.GetHelpString(helpObject, ptMouse) : null;
        }
    }

    public class HelpIDResolver
    {
        private static readonly HelpIDResolver instance = new HelpIDResolver();

        public static HelpIDResolver GetInstance() => instance;

        public IHmiHelp IHelp { get; } = new HmiHelpService();
    }

    public class SearchPosition
    {
        public SearchPosition(int objectIndex, int propertyIndex, int stringPosition)
        {
            CurrentObjectIndex = objectIndex;
            CurrentPropertyIndex = propertyIndex;
            CurrentStringPosition = stringPosition;
        }

        public int CurrentObjectIndex { get; }
        public int CurrentPropertyIndex { get; }
        public int CurrentStringPosition { get; }
    }

    public interface IFindReplaceGeneral
    {
        object[] GetKeyValues(Type type);
        string[] GetPropertyNames(Type type);
        object[] GetSearchObjects(int startIndex, bool next);
        int TotalObjectCount { get; }
    }

    public interface IFindReplaceBase
    {
        bool CanReplace(object obj, int propertyIndex);
        void HighLightString(SearchPosition position, int length);
        bool ReplaceString(SearchPosition position, int length, string newString);
        SearchPosition SearchStartPosition { get; }
    }

    public class StringSetEventArgs : EventArgs
    {
        public StringSetEventArgs(string text)
        {
        }
    }

    public delegate void StringSetEventHandler(object sender, StringSetEventArgs e);
}

namespace Siemens.Welrator.Hmi.Utah.Config
{
    public interface IConfiguration
    {
        string BaseDirectory { get; }
    }

    public class Configuration : IConfiguration
    {
        public Configuration(string baseDirectory)
        {
            BaseDirectory = baseDirectory;
        }

        public string BaseDirectory { get; }
    }
}

namespace Siemens.Welrator.Hmi.Utah.SystemDiagnosis
{
    public enum OutputChannels
    {
        Application
    }

    public enum MessageLevels
    {
        Information,
        Error
    }

    /// <summary>The host's output: every message is kept in Messages and written to stderr.</summary>
    public static class ErrorService
    {
        public static List<string> Messages { get; } = new List<string>();

        internal static void Write(string message)
        {
            Messages.Add(message);
            Console.Error.WriteLine(message);
        }

        public static void AddMessageToLogFile(object sender, Exception ex) =>
            Write("Log: " + sender?.GetType().Name + ": " + ex);

        public static void AddMessage(object sender, OutputChannels channel, int id, MessageLevels level, string message, string details, Exception ex, string helpKey, object a, object b) =>
            Write(level + " " + channel + ": " + message);
    }

    public static class ErrorMessages
    {
        public static void Error(string resourceKey, params object[] args) =>
            ErrorService.Write("Error " + resourceKey + ": " + string.Join(", ", args));
    }

    public static class ErrorLogger
    {
        public static void LogError(string message, Exception ex) => ErrorService.Write("Logged: " + message + ": " + ex.Message);
    }
}

namespace Siemens.Welrator.Hmi.Utah.Common.Utils.Win32
{
    /// <summary>The host's Win32 helpers; the snap-in imports the namespace and uses none of them.</summary>
    public static class NativeMethods
    {
    }
}

namespace Siemens.Welrator.Hmi.Utah.CrossReference.Interfaces
{
    /// <summary>The host's cross reference; the snap-in imports the namespace and uses none of it.</summary>
    public interface ICrossReference
    {
    }
}

namespace Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization
{
    /// <summary>Finds a type by its name relative to "Siemens.Welrator.Hmi.Utah" in the loaded assemblies.</summary>
    public static class UtahTypeResolver
    {
        public static Type Resolve(string relativeTypeName, string hint)
        {
            string name = "Siemens.Welrator.Hmi.Utah" + relativeTypeName;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name, false);
                if (t != null)
                    return t;
            }
            return null;
        }
    }

    public interface IProjectMerger
    {
        bool AttachToClipboard();
        IList GetRootObjects();
    }

    public interface IFormatterService
    {
        IProjectMerger GetProjectMerger(IContext context);
    }

    /// <summary>Copies project objects to the clipboard by their ids, and reads them back.</summary>
    public class FormatterService : IFormatterService
    {
        public const string ClipboardFormat = "Siemens.Welrator.Hmi.Utah.HmiObjects";

        public IProjectMerger GetProjectMerger(IContext context) => new ProjectMerger(context);

        public static void CopyToClipboard(params IHmiObject[] objects) =>
            Clipboard.SetData(ClipboardFormat, string.Join(";", objects.Select(o => o.Id.ToString())));
    }

    public class ProjectMerger : IProjectMerger
    {
        private readonly IContext context;
        private ArrayList roots;

        public ProjectMerger(IContext context)
        {
            this.context = context;
        }

        public bool AttachToClipboard()
        {
            string data = Clipboard.GetData(FormatterService.ClipboardFormat) as string;
            if (data == null)
                return false;
            roots = new ArrayList();
            foreach (string id in data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                IHmiObject o = new HmiObjectHandle(new Guid(id), null).GetHmiObject(context);
                if (o != null)
                    roots.Add(new HmiObjectHandle(o.Id, o.HmiType));
            }
            return true;
        }

        public IList GetRootObjects() => roots;
    }

    /// <summary>Handles "Edit.Replace": the screens on the clipboard replace those of the project,
    /// and the screen manager lists them as replaced.</summary>
    public class CopyPasteCommandTarget : ICommandTarget
    {
        private readonly IContext context;

        public CopyPasteCommandTarget(IContext context)
        {
            this.context = context;
        }

        public bool OnCommand(object sender, CommandArgs args)
        {
            IProjectMerger merger = (context.GetService(typeof(IFormatterService)) as IFormatterService)?.GetProjectMerger(context);
            ScreenManager screens = (context.GetService(typeof(IManagerHost)) as IManagerHost)?[TypeResolver.Screen] as ScreenManager;
            if (args.CommandID != "Edit.Replace" || merger == null || screens == null || !merger.AttachToClipboard())
                return false;
            bool replaced = false;
            foreach (HmiObjectHandle handle in merger.GetRootObjects())
            {
                if (handle.GetHmiObject(context) is HmiScreen)
                {
                    screens.ReplacedScreenHandles.Add(handle);
                    replaced = true;
                }
            }
            return replaced;
        }
    }
}

namespace Siemens.Welrator.Hmi.Utah.Common.Utils.Helpers
{
    public static class Validator
    {
        public static bool IsInteger(string text) => int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out _);
        public static bool IsNumber(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out _);
    }

    public static class GraphicsHelper
    {
        /// <summary>Keeps the components of sub-screens: drops the root and everything sited in the designer itself.</summary>
        public static ICollection FilterComponents(ICollection components, IComponent root, IDesignerHost designer)
        {
            var result = new ArrayList();
            foreach (object o in components)
            {
                var component = o as IComponent;
                if (component != null && component != root && component.Site?.Container != designer.Container)
                    result.Add(component);
            }
            return result;
        }
    }
}

namespace Siemens.Welrator.Hmi.Utah.Project
{
    public interface IHmiProject
    {
    }

    public interface IProjectManager
    {
        object GetMainProject();
    }

    public class ProjectManager : IProjectManager
    {
        public HmiProject MainProject { get; set; }
        public object GetMainProject() => MainProject;
    }
}

namespace Siemens.Welrator.Hmi.Utah.Library
{
    public interface ILibraryItemCallback
    {
        void CustomizeLibraryItem(ToolboxDataItem dataItem);
    }

    /// <summary>An entry of the toolbox, named after the component it creates.</summary>
    public class ToolboxDataItem : IToolboxItem
    {
        public ToolboxDataItem(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public ToolboxItemState State { get; set; }
    }
}

namespace Siemens.Welrator.Hmi.Utah.Common.UI.Theme
{
    public static class Colors
    {
        public static Color GridCellReadOnlyForeground => SystemColors.GrayText;
    }
}

namespace Siemens.Welrator.Hmi.Utah.Common.UI.ScrollControl
{
    /// <summary>The host's scroll control; its assembly holds the scroll button images.</summary>
    public class ScrollControl : UtahScrollableControl
    {
    }
}
