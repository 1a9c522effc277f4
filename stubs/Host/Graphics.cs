// Stand-in for the host's graphics framework: device views with two real designer hosts made by
// the context's DesignSurfaceManager, screen views and item components with IUtahSite sites,
// screen manager, template cache, screen shots, panning overlay, context menu service. See README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXManager;
using Siemens.Welrator.Hmi.Utah.Library;
using Siemens.Welrator.Hmi.Utah.Model;
using Siemens.Welrator.Hmi.Utah.Project;
using Siemens.Welrator.Hmi.Utah.ScreenNavigation;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Design.Services
{
    public interface IScreenItemView { }

    public interface IGrabHandleService { }

    public interface IUpdateScreenOptions
    {
        void UpdateOptions();
    }

    public enum ToolboxItemState
    {
        Disable,
        Enable
    }

    public interface IToolboxItem
    {
        string Name { get; }
        ToolboxItemState State { set; }
    }

    public interface IToolboxUserDynamic
    {
        void SetToolboxItemsState(ICollection toolboxDataItems, IView currentView);
    }

    public interface IComponentDeviceService
    {
        IDeviceDescription GetDeviceDescription(Type deviceType);
    }

    public interface IZooming
    {
        Component ZoomRoot { get; }
        bool Zooming { get; }
        float ZoomFactor { get; set; }
        void StartAreaZooming();
        void StopAreaZooming();
        float AreaZooming_ScaleFactor(Rectangle r);
        void AreaZooming_ZoomWithScrolling(Rectangle r, float zf);
    }

    public interface IPanning
    {
        IContext Context { get; }
        UtahScrollableControl Content { get; }
    }

    public interface IScreenView
    {
        ICollection Components { get; }
        bool Focused { get; }
        bool Focus();
        string Name { get; }
        void ActivateFrame();
        void UpdateOptions();
    }

    public interface IScreenSnapin
    {
        void AddMenuCommandService(IServiceContainer designerHost);
        void AskUserWhenDragDroppingOnScreen();
        IEditFrame GetTopFrameWithScreen();
        Point GetPositionOfContextMenu();
        List<IScreenView> GetAllScreenViewsInOpenedFrames();
    }
}

namespace Siemens.Welrator.Hmi.Utah.GraphX.Design
{
    public interface IUtahSite : ISite
    {
        IHmiObject HmiObject { get; }
    }

    public interface IProvideSubScreen
    {
        IDesignerHost SubScreenHost { get; }
    }

    public interface IGraphicComponent
    {
        Rectangle Bounds { get; }
        IComponent Parent { get; }
    }

    public interface IScalable
    {
        PointF Scale { set; }
    }

    /// <summary>Wraps the designer host's site of a component and adds its project object. Once the
    /// host starts removing the component the wrapper is released, because the host's container
    /// finds a site by reference.</summary>
    public class UtahSite : IUtahSite
    {
        private readonly ISite inner;
        private readonly Func<IHmiObject> hmiObject;

        public UtahSite(ISite inner, Func<IHmiObject> hmiObject)
        {
            this.inner = inner;
            this.hmiObject = hmiObject;
        }

        public bool Released { get; set; }
        public IHmiObject HmiObject => hmiObject();
        public IComponent Component => inner.Component;
        public IContainer Container => inner.Container;
        public bool DesignMode => inner.DesignMode;
        public string Name { get { return inner.Name; } set { inner.Name = value; } }
        public object GetService(Type serviceType) => inner.GetService(serviceType);

        public static ISite Of(UtahSite site, ISite inner) => site != null && !site.Released ? site : inner;
    }

    public class ScreenViewDesigner : ComponentDesigner, IRootDesigner
    {
        public ViewTechnology[] SupportedTechnologies => new[] { ViewTechnology.Default };
        public object GetView(ViewTechnology technology) => Component;
    }

    /// <summary>The root component of a designer host: one screen.</summary>
    [Designer(typeof(ScreenViewDesigner), typeof(IRootDesigner))]
    public class ScreenView : UserControl, IScreenView, IScalable
    {
        private UtahSite site;

        public ScreenView()
        {
            BackColor = Color.White;
        }

        public IHmiObject HmiObject { get; set; }
        public PointF ScaleFactor { get; private set; } = new PointF(1, 1);
        public int GridSize { get; private set; }

        public override ISite Site
        {
            get { return UtahSite.Of(site, base.Site); }
            set { base.Site = value; site = value == null ? null : new UtahSite(value, () => HmiObject); }
        }

        PointF IScalable.Scale { set { ScaleFactor = value; } }

        public ICollection Components =>
            base.Site?.Container.Components.Cast<IComponent>().Where(c => c != this).ToArray() ?? new IComponent[0];

        public void ActivateFrame() => (base.Site?.GetService(typeof(IDesignerHost)) as IDesignerHost)?.Activate();

        /// <summary>Reads the editor options ("GridSize") from the options manager.</summary>
        public void UpdateOptions()
        {
            var options = base.Site?.GetService(typeof(IOptionsManager)) as OptionsManager;
            GridSize = options != null && options.Values.TryGetValue("GridSize", out object size) ? (int)size : 0;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int x = GridSize; GridSize > 0 && x < Width; x += GridSize)
                e.Graphics.DrawLine(Pens.Gainsboro, x, 0, x, Height);
        }
    }

    /// <summary>A screen item shown on a screen; its texts live in the project object.</summary>
    [Designer(typeof(ComponentDesigner))]
    public class ScreenItemView : Control, IGraphicComponent, IScreenItemView
    {
        private UtahSite site;

        public HmiObject HmiObject { get; set; }

        public override ISite Site
        {
            get { return UtahSite.Of(site, base.Site); }
            set { base.Site = value; site = value == null ? null : new UtahSite(value, () => HmiObject); }
        }

        IComponent IGraphicComponent.Parent => Parent;

        protected string GetText(string name) => HmiObject?[name] as string;

        protected void SetText(string name, string value)
        {
            if (HmiObject != null)
                HmiObject[name] = value;
            Invalidate();
        }

        public override string Text
        {
            get { return GetText("Text") ?? string.Empty; }
            set { SetText("Text", value); }
        }

        public string HelpText
        {
            get { return GetText("HelpText"); }
            set { SetText("HelpText", value); }
        }

        protected virtual string Shown => Text;

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.LightSteelBlue);
            e.Graphics.DrawRectangle(Pens.SteelBlue, 0, 0, Width - 1, Height - 1);
            TextRenderer.DrawText(e.Graphics, Shown, Font, ClientRectangle, Color.Black);
        }
    }

    public class ButtonView : ScreenItemView
    {
        public string ObjectName
        {
            get { return GetText("ObjectName"); }
            set { SetText("ObjectName", value); }
        }
    }

    public class TextFieldView : ScreenItemView { }

    public class SwitchButtonView : ScreenItemView
    {
        public string TextOn
        {
            get { return GetText("TextOn"); }
            set { SetText("TextOn", value); }
        }

        public string TextOff
        {
            get { return GetText("TextOff"); }
            set { SetText("TextOff", value); }
        }

        protected override string Shown => TextOn + " / " + TextOff;
    }

    public class SoftkeyView : ScreenItemView { }
}

namespace Siemens.Welrator.Hmi.Utah.Modules.ScreenModules
{
    /// <summary>A screen module: the items inside it are its child controls.</summary>
    public class ScreenModuleView : ScreenItemView { }
}

namespace Siemens.Welrator.Hmi.Utah.ScreenNavigation
{
    public class NavigationButton : ScreenItemView { }

    /// <summary>Shows its navigation buttons in a sub-screen with a designer host of its own.</summary>
    public class NavigationControl : ScreenItemView, IProvideSubScreen
    {
        private GraphX.GraphXDevices.DesignerHostCtl subScreen;

        public IDesignerHost SubScreenHost => subScreen?.DesignerHost;

        internal void LoadSubScreen(IContext context)
        {
            subScreen = new GraphX.GraphXDevices.DesignerHostCtl(context) { Dock = DockStyle.Fill };
            Controls.Add(subScreen);
            subScreen.ShowItems(HmiObject);
        }
    }
}

namespace Siemens.Welrator.Hmi.Utah.GraphX.GraphXManager
{
    public class ScreenManager : IScreenManager
    {
        private readonly IContext context;

        public ScreenManager(IContext context)
        {
            this.context = context;
        }

        private IEnumerable<HmiScreen> Screens(IHmiObject device) =>
            ((context.GetService(typeof(IProjectManager)) as IProjectManager)?.GetMainProject() as HmiProject)?.Objects
                .OfType<HmiScreen>().Where(s => s.Device == device) ?? Enumerable.Empty<HmiScreen>();

        public void AdaptToDevice(IHmiScreen screen)
        {
            if (((IHmiObject)screen).Device is HmiDevice device)
            {
                screen.ScreenDeviceType = device.DeviceType.ToString();
                screen.ScreenDeviceSize = device.ScreenSize;
            }
        }

        public IHmiScreen GetOverviewPicture(IHmiDevice device) => Screens(device).FirstOrDefault(s => s.IsOverView);

        public IHmiScreen GetTemplate(IHmiObject device) => Screens(device).FirstOrDefault(s => s.IsTemplate);

        public IList ReplacedScreenHandles { get; } = new ArrayList();

        public IHmiObject GetHmiObject(Guid id, bool flag) => new HmiObjectHandle(id, null).GetHmiObject(context);

        public void ClearReplacedScreenHandleList() => ReplacedScreenHandles.Clear();
    }

    /// <summary>The templates the device views have loaded, by device.</summary>
    public static class ScreenTemplateCacheManager
    {
        private static readonly Dictionary<IHmiObject, IHmiScreen> cache = new Dictionary<IHmiObject, IHmiScreen>();

        public static int Count => cache.Count;

        internal static void Add(IHmiObject device, IHmiScreen template) => cache[device] = template;

        public static void ClearCache() => cache.Clear();
    }

    public class ScreenShot
    {
        public ScreenShot(IContext ctx)
        {
        }

        /// <summary>Draws the control with its children into an image of the given size.</summary>
        public Image GetZoomedImage(Control content, Size size)
        {
            using (var full = new Bitmap(Math.Max(1, content.Width), Math.Max(1, content.Height)))
            {
                using (Graphics g = Graphics.FromImage(full))
                    Draw(content, g, Point.Empty);
                var image = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
                using (Graphics g = Graphics.FromImage(image))
                    g.DrawImage(full, new Rectangle(Point.Empty, image.Size));
                return image;
            }
        }

        // Mono's DrawToBitmap leaves the children out, so each one is drawn at its place.
        private static void Draw(Control control, Graphics g, Point at)
        {
            if (control.Width <= 0 || control.Height <= 0)
                return;
            using (var part = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(part, new Rectangle(Point.Empty, part.Size));
                g.DrawImage(part, at);
            }
            for (int i = control.Controls.Count - 1; i >= 0; i--)
            {
                Control child = control.Controls[i];
                if (child.Visible)
                    Draw(child, g, new Point(at.X + child.Left, at.Y + child.Top));
            }
        }
    }
}

namespace Siemens.Welrator.Hmi.Utah.GraphX.GraphXEditor
{
    /// <summary>The editor's context menu and designer verbs.</summary>
    public class UtahContextMenuService : MenuCommandService
    {
        private readonly IContext context;

        public UtahContextMenuService(IContext context) : base(context)
        {
            this.context = context;
        }

        public Point Loc { get; private set; }

        public override void ShowContextMenu(CommandID menuID, int x, int y)
        {
            Loc = new Point(x, y);
            base.ShowContextMenu(menuID, x, y);
        }

        /// <summary>True when the clipboard holds screen items.</summary>
        public bool PastingToGraphicEditorPossible()
        {
            IProjectMerger merger = (context.GetService(typeof(IFormatterService)) as IFormatterService)?.GetProjectMerger(context);
            return merger != null && merger.AttachToClipboard() && merger.GetRootObjects().Cast<HmiObjectHandle>().Any(h => TypeResolver.IsScreenItem(h.HmiType));
        }

        public bool GlobalInvokeForUtahDesignerVerbs(Guid owner, int commandId)
        {
            foreach (DesignerVerb verb in Verbs)
            {
                if (verb.CommandID.ID == commandId)
                {
                    verb.Invoke(owner);
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>The editor's commands and menus.</summary>
    public class CommandUI
    {
        public CommandUI(IContext context, bool flag)
        {
            ContextMenuService = new UtahContextMenuService(context);
        }

        public UtahContextMenuService ContextMenuService { get; private set; }
        public List<Type> InterestedSubsystems { get; } = new List<Type>();
        public bool AskUserOnDragDrop { get; private set; }

        public bool IsInterestedSubsystem(Type snapInType) => InterestedSubsystems.Contains(snapInType);

        /// <summary>The stand-in has no menu or tool bar resources to refresh.</summary>
        public void UpdateResources(IResourceManager resourceManager, bool flag)
        {
        }

        public void AskUserWhenDragDroppingOnScreen() => AskUserOnDragDrop = true;

        public void Dispose()
        {
            ContextMenuService?.Dispose();
            ContextMenuService = null;
        }
    }

    public static class ToolBoxUser
    {
        public static List<ToolboxDataItem> UpdatedItems { get; } = new List<ToolboxDataItem>();

        public static void UpdateToolboxDataItem(ToolboxDataItem dataItem) => UpdatedItems.Add(dataItem);
    }
}

namespace Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices
{
    public struct DisplayDeviceInfo
    {
        public Size devSize;
    }

    /// <summary>A real designer host made by the context's DesignSurfaceManager, with a ScreenView
    /// root. Activating the host makes its surface the active one; its selection goes to the
    /// host's global selection.</summary>
    public class DesignerHostCtl : UserControl
    {
        private readonly IContext context;

        public DesignerHostCtl(IContext context)
        {
            this.context = context;
            var manager = (DesignSurfaceManager)context.GetService(typeof(DesignSurfaceManager));
            DesignSurface surface = manager.CreateDesignSurface();
            surface.BeginLoad(typeof(ScreenView));
            DesignerHost = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            View = (ScreenView)DesignerHost.RootComponent;
            View.Dock = DockStyle.Fill;
            Controls.Add(View);
            DesignerHost.Activated += (s, e) => manager.ActiveDesignSurface = surface;
            var changes = (IComponentChangeService)DesignerHost.GetService(typeof(IComponentChangeService));
            changes.ComponentRemoving += (s, e) => { if (e.Component.Site is UtahSite site) site.Released = true; };
            var selection = (ISelectionService)DesignerHost.GetService(typeof(ISelectionService));
            selection.SelectionChanged += (s, e) =>
                (context.GetService(typeof(IGlobalSelectionService)) as ISelectionService)?.SetSelectedComponents(selection.GetSelectedComponents(), SelectionTypes.Replace);
        }

        public IDesignerHost DesignerHost { get; }
        public ScreenView View { get; }

        /// <summary>Shows the object's items as components created through the designer host.</summary>
        public void ShowItems(HmiObject owner)
        {
            View.HmiObject = owner;
            View.Name = owner.Name;
            LoadItems(owner, View);
        }

        private void LoadItems(HmiObject owner, Control parent)
        {
            foreach (HmiScreenItem item in owner.Children.OfType<HmiScreenItem>())
            {
                var view = (ScreenItemView)DesignerHost.CreateComponent(item.SubType, item.Name);
                view.HmiObject = item;
                view.Bounds = (Rectangle)item["Bounds"];
                parent.Controls.Add(view);
                if (view is NavigationControl navigation)
                    navigation.LoadSubScreen(context);
                else
                    LoadItems(item, view);
            }
        }
    }

    /// <summary>The device view: the screen's designer host and the device's overview picture
    /// side by side at device size, scrolling when larger than the view.</summary>
    public class DeviceBase : UtahScrollableControl
    {
        private const int Gap = 10;
        private Size deviceSize;
        private Control zoomOverlay;

        public DeviceBase()
        {
            AutoScroll = true;
            BackColor = Color.DimGray;
            hBar.Scroll += (s, e) => ScrollFromBars();
            vBar.Scroll += (s, e) => ScrollFromBars();
        }

        public static IDesignerHost OverviewUndoContext { get; private set; }
        public Control DesHostCtrl { get; private set; }
        public Control DesHostCtrlOverview { get; private set; }
        public Size oldSizeBeforeDeviceChg;
        public Size ParentPanelSize => Parent?.ClientSize ?? Size.Empty;
        public float ZoomFactor { get; private set; } = 1f;
        public object ViewObject { get; private set; }
        public bool ZoomOverlayActive => zoomOverlay != null;

        public IDesignerHost Init(IContext context, Guid screenId, bool reinit = false)
        {
            HmiProject project = (context.GetService(typeof(IProjectManager)) as IProjectManager)?.GetMainProject() as HmiProject;
            if (!(project?.Find(screenId) is HmiScreen screen))
                return null;
            deviceSize = screen.ScreenDeviceSize;
            var screens = (context.GetService(typeof(IManagerHost)) as IManagerHost)?[TypeResolver.Screen] as IScreenManager;
            IHmiScreen overviewPicture = screens?.GetOverviewPicture(screen.Device as IHmiDevice);
            IHmiScreen template = screens?.GetTemplate(screen.Device);
            if (template != null)
                ScreenTemplateCacheManager.Add(screen.Device, template);

            var main = new DesignerHostCtl(context) { Bounds = new Rectangle(Gap, Gap, deviceSize.Width, deviceSize.Height) };
            main.ShowItems(screen);
            var overview = new DesignerHostCtl(context) { Bounds = new Rectangle(2 * Gap + deviceSize.Width, Gap, deviceSize.Width / 4, deviceSize.Height / 4) };
            if (overviewPicture is HmiScreen picture)
                overview.ShowItems(picture);
            OverviewUndoContext = overview.DesignerHost;
            Controls.Add(main);
            Controls.Add(overview);
            DesHostCtrl = main;
            DesHostCtrlOverview = overview;
            return main.DesignerHost;
        }

        public void SetViewObject(object view) => ViewObject = view;

        public DisplayDeviceInfo GetInfoStruct() => new DisplayDeviceInfo { devSize = deviceSize };

        /// <summary>Scales the device's controls; ZoomFactor follows.</summary>
        public new void Scale(float dx, float dy)
        {
            foreach (Control c in Controls)
                if (c != zoomOverlay)
                    c.Scale(new SizeF(dx, dy));
            ZoomFactor *= dx;
        }

        public void ScrollComponentIntoView(IComponent c)
        {
            if (c is Control control)
                ScrollControlIntoView(control);
        }

        public void PushZoomOverlay()
        {
            if (zoomOverlay != null)
                return;
            zoomOverlay = new Panel { Bounds = ClientRectangle, BackColor = Color.FromArgb(40, Color.Blue) };
            Controls.Add(zoomOverlay);
            zoomOverlay.BringToFront();
        }

        public void RemoveZoomOverlay()
        {
            if (zoomOverlay == null)
                return;
            Controls.Remove(zoomOverlay);
            zoomOverlay.Dispose();
            zoomOverlay = null;
        }

        /// <summary>The factor at which r, in screen pixels, fills the view.</summary>
        public float AreaZooming_ScaleFactor(Rectangle r) =>
            Math.Min(ClientSize.Width / (float)Math.Max(1, r.Width), ClientSize.Height / (float)Math.Max(1, r.Height));

        public void AreaZooming_ZoomWithScrolling(Rectangle r, float zf) =>
            AutoScrollPosition = new Point((int)((r.X + Gap) * zf), (int)((r.Y + Gap) * zf));

        /// <summary>Deletes the selected softkeys of the screen that have no text.</summary>
        public void DeleteEmptySelectedSoftkey()
        {
            IDesignerHost host = ((DesignerHostCtl)DesHostCtrl).DesignerHost;
            var selection = (ISelectionService)host.GetService(typeof(ISelectionService));
            foreach (SoftkeyView key in selection.GetSelectedComponents().OfType<SoftkeyView>().ToList())
            {
                if (string.IsNullOrEmpty(key.Text))
                {
                    HmiObject item = key.HmiObject;
                    host.DestroyComponent(key);
                    item?.Delete();
                }
            }
        }

        public static void FreeUndoContextForOverview() => OverviewUndoContext = null;

        private const int WM_NCCALCSIZE = 0x83;
        private static readonly bool mono = Type.GetType("Mono.Runtime") != null;
        private readonly HScrollBar hBar = new HScrollBar { Visible = false };
        private readonly VScrollBar vBar = new VScrollBar { Visible = false };
        private bool barsReserved;
        private Size lastClientSize;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        /// <summary>Win32 keeps the scroll bars outside the client area, so the client area shrinks
        /// while they show. Mono draws them inside it; under Mono this reserves their room the Win32
        /// way and shows scroll bars of its own there, beside the view in its parent.</summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (mono && m.Msg == WM_NCCALCSIZE && barsReserved)
            {
                var rc = (RECT)Marshal.PtrToStructure(m.LParam, typeof(RECT));
                if (VerticalScroll.Visible)
                    rc.Right -= SystemInformation.VerticalScrollBarWidth;
                if (HorizontalScroll.Visible)
                    rc.Bottom -= SystemInformation.HorizontalScrollBarHeight;
                Marshal.StructureToPtr(rc, m.LParam, false);
            }
            if (mono && ClientSize != lastClientSize)
            {
                // Under Win32 a client area that changes with the scroll bars comes with WM_SIZE.
                lastClientSize = ClientSize;
                OnResize(EventArgs.Empty);
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            bool bars = HorizontalScroll.Visible || VerticalScroll.Visible;
            if (mono && bars != barsReserved && IsHandleCreated)
            {
                barsReserved = bars;
                UpdateStyles();
            }
            PlaceBars();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            PlaceBars();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            hBar.Parent = vBar.Parent = mono ? Parent : null;
            PlaceBars();
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            PlaceBars();
        }

        private void PlaceBars()
        {
            hBar.Visible = barsReserved && HorizontalScroll.Visible && Parent != null;
            vBar.Visible = barsReserved && VerticalScroll.Visible && Parent != null;
            int w = vBar.Visible ? SystemInformation.VerticalScrollBarWidth : 0;
            int h = hBar.Visible ? SystemInformation.HorizontalScrollBarHeight : 0;
            Place(hBar, new Rectangle(Left, Bottom - h, Width - w, h), DisplayRectangle.Width, Width - w, -AutoScrollPosition.X);
            Place(vBar, new Rectangle(Right - w, Top, w, Height - h), DisplayRectangle.Height, Height - h, -AutoScrollPosition.Y);
        }

        private static void Place(ScrollBar bar, Rectangle bounds, int maximum, int page, int value)
        {
            if (!bar.Visible)
                return;
            bar.Bounds = bounds;
            bar.Maximum = Math.Max(0, maximum - 1);
            bar.LargeChange = Math.Max(1, page);
            bar.Value = Math.Max(0, Math.Min(value, bar.Maximum - bar.LargeChange + 1));
            bar.BringToFront();
        }

        private void ScrollFromBars()
        {
            AutoScrollPosition = new Point(hBar.Visible ? hBar.Value : 0, vBar.Visible ? vBar.Value : 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                hBar.Dispose();
                vBar.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Watches the application's mouse messages while panning: a button released outside
    /// the watched control finishes panning.</summary>
    public class PanningOverlay : IMessageFilter, IDisposable
    {
        private const int WM_LBUTTONUP = 0x0202;
        private Control watched;

        public event EventHandler PanningFinished;

        public void ActivateOnControl(Control control)
        {
            watched = control;
            Application.AddMessageFilter(this);
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_LBUTTONUP && watched != null && Control.FromHandle(m.HWnd) != watched)
                PanningFinished?.Invoke(this, EventArgs.Empty);
            return false;
        }

        public void Dispose()
        {
            Application.RemoveMessageFilter(this);
            watched = null;
        }
    }
}
