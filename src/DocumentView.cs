/*
 * Hosts one graphics screen in an editor frame. It loads a device-specific designer control by
 * reflection, initialises that control's two designer hosts (main and overview), and exposes them
 * to the editor through the view, find/replace, zoom and panning interfaces. The constructor
 * builds the designer view, adapts the screen to the device, wires the frame, the selection and
 * culture events, help, panning and an initial zoom. Cleanup tears these down, and
 * DeviceTypeChangedCore tears them down and rebuilds them for a new device. Find/replace walks
 * searchObjectsList, which holds the components that have text properties, sorted by Compare and
 * rebuilt after each committed designer transaction. The current hit is kept in three index
 * fields.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Globalization;

using Siemens.Welrator.Hmi.Utah.Common;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Common.Utils;
using Siemens.Welrator.Hmi.Utah.Config;
using Siemens.Welrator.Hmi.Utah.CrossReference;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;
using Siemens.Welrator.Hmi.Utah.SystemDiagnosis;

namespace Siemens.Welrator.Hmi.Utah.GraphX
{
    /// <summary>
    /// Summary description for Graphics Document views
    /// 
    /// </summary>
    public class DocumentView : IView, IFindReplaceGeneral, IFindReplaceBase, IComparer, IZooming, IPanning
    {
        /// <summary>
        /// Floating control shown when the designer view loses client area to scroll bars or
        /// borders. StartPanning creates it, StopPanning disposes it, and Zoom re-evaluates its
        /// visibility after each rescale.
        /// </summary>
        private PanningStarter panningStarter;
        /// <summary>
        /// Tolerance around the zoom range bounds in Zoom, so a factor of 6.005 is still accepted
        /// while 6.02 throws.
        /// </summary>
        private const float zoomAccuracy = 0.01f;
        /// <summary>
        /// Find/replace cursor into searchObjectsList. A value of -1 means no object is current
        /// yet. HighLightString sets it, and OnSelectionChanged resets it when the whole screen is
        /// selected.
        /// </summary>
        private int currentObjectIndex;
        /// <summary>
        /// Index into the property name list that searchProperties stores for the current object's
        /// type. A value of -1 means no property is current.
        /// </summary>
        private int currentPropertyIndex;
        /// <summary>
        /// Character offset of the last highlighted match within the current property value.
        /// ReplaceString uses the offset carried by its position argument to splice the new text.
        /// </summary>
        private int currentStringPosition;
        /// <summary>
        /// Components that carry at least one searchable text property, sorted by position. It is
        /// null until UpdateSearchReplace first runs, and it is nulled again by Cleanup and by a
        /// device rebuild.
        /// </summary>
        private ArrayList searchObjectsList;
        /// <summary>
        /// Maps each component Type to an ArrayList of its searchable property names in the fixed
        /// order HelpText, ObjectName, TextOff, TextOn, Text. Property indices in a SearchPosition
        /// refer to this list.
        /// </summary>
        private Hashtable searchProperties;
        /// <summary>
        /// Service provider built over both designer hosts and returned by IView.ServiceProvider.
        /// InitializeDeviceBase disposes and replaces it each time it runs.
        /// </summary>
        private SpecialServiceProvider internalServiceProvider;
        /// <summary>
        /// Editor frame that shows this view. It is set in the constructor, and its title follows
        /// the screen's localized display name.
        /// </summary>
        private IEditFrame frame;
        private IHmiScreen screen;
        /// <summary>
        /// Device-specific control loaded by CreateDesignerView. It owns the main and overview
        /// designer host controls, and it is swapped for a new instance when the device type
        /// changes.
        /// </summary>
        private DeviceBase designerView;
        /// <summary>
        /// Whichever of this view's two designer hosts (main or overview) is currently active.
        /// GetService, help registration and find/replace selection all go through it.
        /// </summary>
        private IDesignerHost activeDesignerHost;
        private ISnapIn snapIn;
        /// <summary>
        /// Set when a device type change arrives with forceUpdate false. UpdateDeviceIfNeeded later
        /// performs the postponed rebuild and clears the flag.
        /// </summary>
        private bool deviceChanged;
        /// <summary>
        /// Guards Cleanup, so that a second call through Dispose, CloseView or IView.Close returns
        /// immediately.
        /// </summary>
        private bool bInClosing;
        private IEventManager eventManager;
        /// <summary>
        /// True only while the IZooming.ZoomFactor setter runs. It is reported through
        /// IZooming.Zooming, and it stays false for direct Zoom calls.
        /// </summary>
        private bool zooming;
        /// <summary>
        /// Designer event service, looked up once and kept. CreateDesignerView subscribes
        /// ActiveDesignerChanged; Cleanup and DeviceTypeChangedCore remove that subscription.
        /// </summary>
        private IDesignerEventService des;
        /// <summary>
        /// Factor last applied by Zoom, where 1 means unscaled. Zoom divides the requested factor
        /// by this value to scale the child controls relative to their current size.
        /// </summary>
        private float currentZoomFactor = 1f;

        /// <summary>
        /// The order of steps matters. The screen must be stored before CreateDesignerView, which
        /// reads this.screen for the device type. Init must create the designer hosts before
        /// InitializeDeviceBase, help, panning and zoom, all of which dereference them. The
        /// constructor throws when neither the device-specific control nor the fallback can be
        /// created.
        /// </summary>
        public DocumentView(ISnapIn snapIn, IHmiScreen screen, IEditFrame editFrame)
        {
            if (this.StringSet != null)
            {
                this.StringSet(this, new StringSetEventArgs(string.Empty));
            }
            this.snapIn = snapIn;
            this.screen = screen;

            this.designerView = CreateDesignerView();
            if (null == this.designerView)
            {
                throw new Exception("Cannot create an instance of the device");
            }
            else
            {
                this.designerView.Dock = DockStyle.Fill;
            }

            // check out the underlying screen for the device associated.
            IScreenManager screenManager = null;
            // The screen manager adapts the screen data to the device before the designer loads
            // the screen. Screen events are suspended during the adaptation and resumed in the
            // finally block, even if AdaptToDevice throws.
            IManagerHost manHost = this.snapIn.Context.GetService(typeof(IManagerHost)) as IManagerHost;
            if (null != manHost && null != manHost[TypeResolver.Screen])
            {
                screenManager = manHost[TypeResolver.Screen] as IScreenManager;
                if (null != screenManager)
                {
                    Screen.SuspendEvents();
                    try
                    {
                        screenManager.AdaptToDevice(Screen);
                    }
                    finally
                    {
                        Screen.ResumeEvents();
                    }
                }
            }

            // Init loads the screen, identified by its cache Id, into the designer view and
            // returns the host that becomes active. InitializeDeviceBase then needs both hosts of
            // this designer view.
            this.activeDesignerHost = designerView.Init(this.snapIn.Context, ((ICachedObject)(screen as IHmiObject)).Id);
            InitializeDeviceBase();

            // Gives the device control a back reference to this view, which is only possible once
            // the hosts exist.
            designerView.SetViewObject(this);

            //create the View frame for this view.
            this.frame = editFrame;

            ((IFrame)this.frame).FolderFrame = screen as IHmiObject;

            this.frame.Visible           = false;
            this.frame.Text              = screen.DisplayNameLocalized;
            this.frame.SetView           (this);
            this.frame.Visible           = true;

            // Starts with no search hit. SearchStartPosition then reports (-1, -1, 0), and
            // GetSearchObjects treats an index of -1 as starting at 0.
            this.currentObjectIndex      = -1;
            this.currentPropertyIndex    = -1;
            this.currentStringPosition   = 0;
            this.searchObjectsList       = null;
            this.searchProperties        = new Hashtable();

            // Builds the first search list. This needs activeDesignerHost, which was set by Init
            // above.
            UpdateSearchReplace();

            // Selection changes reset the find/replace cursor, and culture changes retitle the
            // frame. Cleanup removes both handlers using the same event lookups.
            eventManager = snapIn.Context.GetService(typeof(IEventManager)) as IEventManager;
            if (null != eventManager)
            {
                // Watch the global selection changed events.
                eventManager.GetEvent("GlobalSelectionChanged", true, EventPromoteFlags.EventPromoteQueueable).Targets += new EventHandler(OnSelectionChanged);
                IEvent cultureChangedEvent = eventManager.GetEvent("CultureChanged", true, EventPromoteFlags.EventPromoteQueueable);
                if (null != cultureChangedEvent)
                {
                    cultureChangedEvent.Targets += new HmiObjectEventHandler(OnLanguageChanged);
                }
            }

            // Registering help
            StartHelp();
            this.designerView.Dock = DockStyle.Fill;

            // Panning reads the designer view's sizes, so it starts only after the control has
            // been docked.
            StartPanning();

            //372300 [PCP]:Scale function doesn't work in Classic HMI Wizard
            IHmiDeviceProxy deviceProxy = ((IHmiObject)screen).Proxy as IHmiDeviceProxy;
            if (null != deviceProxy)
            {
                PropertyResults pr = PropertyResults.Error;
                object o = deviceProxy.GetDefaultValue("ViewZoom", out pr);
                if (pr == PropertyResults.Ok && o is float && (float)o > 0 && (float)o != 1.0f)
                {
                    Zoom((float)o);
                }
            }
        }

        /// <summary>
        /// cleanup the View's resources
        /// </summary>
        public void Dispose()
        {
            // Same effect as CloseView, since both go through Cleanup, which runs only once.
            Cleanup();
        }

        /// <summary>
        /// Tears down in dependency order. Help and panning go first while the designer hosts still
        /// exist, then event subscriptions, the service provider, the designer view, the frame's
        /// resource, and finally this screen's entry in the snap-in's Documents table. bInClosing
        /// is set first, so repeated or re-entrant calls return immediately.
        /// </summary>
        private void Cleanup()
        {
            if (!bInClosing)
            {
                bInClosing = true;

                // De-registering help
                StopHelp();

                if (searchObjectsList != null)
                {
                    searchObjectsList.Clear();
                    searchObjectsList = null;
                }

                if (searchProperties != null)
                {
                    searchProperties.Clear();
                    searchProperties = null;
                }

                if (null != eventManager)
                {
                    // Removing a newly created delegate works because delegates for the same
                    // method and target compare equal.
                    eventManager.GetEvent("GlobalSelectionChanged", true, EventPromoteFlags.EventPromoteQueueable).Targets -= new EventHandler(OnSelectionChanged);
                    IEvent cultureChangedEvent = eventManager.GetEvent("CultureChanged", true, EventPromoteFlags.EventPromoteQueueable);
                    if (null != cultureChangedEvent)
                    {
                        cultureChangedEvent.Targets -= new HmiObjectEventHandler(OnLanguageChanged);
                    }
                    eventManager = null;
                }

                StopPanning();

                // Must run before designerView is disposed and nulled below, because it reads both
                // designer hosts from designerView.
                UnRegisterDeviceBaseEvents();
                IDisposable disp = this.internalServiceProvider;
                if (null != disp)
                {
                    disp.Dispose();
                }
                this.internalServiceProvider = null;          

                if (null != des)
                {
                    des.ActiveDesignerChanged -= new ActiveDesignerEventHandler(OnActiveDesignerChanged);
                    des = null;
                }
                this.activeDesignerHost     = null;

                if (null != this.designerView)
                {
                    this.designerView.Dispose();
                    this.designerView = null;
                }

                if (null != this.frame)
                {
                    // activeDesignerHost was nulled above, so GetService falls back to the snap-in
                    // context here. The frame field is cleared only when a resource manager is
                    // found.
                    IResourceManager resMan = this.GetService(typeof(IResourceManager)) as IResourceManager;
                    if (null != resMan)
                    {
                        IResource resource = resMan.GetResource(this.frame.ID, this.snapIn.GetType());
                        if (null != resource)
                        {
                            resource.Release();
                        }
                        this.frame = null;
                    }
                }

                if (null != this.screen && null != this.snapIn)
                {
                    // Only a ScreenSnapIn keeps a Documents table. The entry keyed by this
                    // screen's cache Id is removed from it.
                    ScreenSnapIn screenSnapIn = this.snapIn as ScreenSnapIn;
                    if (null != screenSnapIn)
                    {
                        if (screenSnapIn.Documents != null)
                        {
                            screenSnapIn.Documents.Remove(((ICachedObject)(screen as IHmiObject)).Id);
                        }
                    }
                    this.screen = null;
                    this.snapIn = null;
                }
            }
        }

        /// <summary>
        /// The two designer hosts handed to the service provider in InitializeDeviceBase, or null
        /// once the provider has been released.
        /// </summary>
        public IList DesignerHosts
        {
            get
            {
                return this.internalServiceProvider != null ? 
                            this.internalServiceProvider.DesignerHosts : null; 
            }
        }

        #region IEditorView Members

        public string Text
        {
            get
            {
                // Never returns null: a missing frame or a frame without text both yield an empty
                // string.
                return this.frame == null ? string.Empty : (this.frame.Text ?? string.Empty);
            }
            set
            {
                if (this.frame != null)
                {
                    this.frame.Text = value;
                }
            }
        }

        public IHmiScreen Screen
        {
            get
            {
                return screen;
            }
        }

        public IDesignerHost DesignerHost
        {
            get
            {
                return this.activeDesignerHost;            
            }
        }

        public IEditFrame Frame
        {
            get
            {
                return this.frame;
            }
            set
            {
                this.frame = value;
            }
        }

        public bool Visible
        {
            get
            {
                return this.frame == null ? false : this.frame.Visible;
            }
            set
            {
                if (this.frame != null)
                {
                    this.frame.Visible = value;
                }
            }
        }

        #endregion

        #region IView Members
        /// <summary>
        /// Closing and disposing share Cleanup, so closing the view also releases all of its
        /// resources.
        /// </summary>
        public void CloseView()
        {
            Cleanup();
        }
        #endregion

        /// <summary>
        /// Hooks OnTransactionClosed on each designer host that exists, so a committed edit in
        /// either host rebuilds the search list. UnRegisterDeviceBaseEvents mirrors these checks
        /// exactly, and the two must stay in step so that every handler added is also removed.
        /// </summary>
        void RegisterDeviceBaseEvents()
        {
            if ((null != this.designerView.DesHostCtrl) && (null != ((DesignerHostCtl)(this.designerView.DesHostCtrl)).DesignerHost))
            {
                ((DesignerHostCtl)(this.designerView.DesHostCtrl)).DesignerHost.TransactionClosed += new DesignerTransactionCloseEventHandler(this.OnTransactionClosed);
            }

            if ((null != this.designerView.DesHostCtrlOverview) && (null != ((DesignerHostCtl)(this.designerView.DesHostCtrlOverview)).DesignerHost))
            {
                ((DesignerHostCtl)(this.designerView.DesHostCtrlOverview)).DesignerHost.TransactionClosed += new DesignerTransactionCloseEventHandler(this.OnTransactionClosed);
            }
        }

        void UnRegisterDeviceBaseEvents()
        {
            if ((null != this.designerView.DesHostCtrl) && (null != ((DesignerHostCtl)(this.designerView.DesHostCtrl)).DesignerHost))
            {
                ((DesignerHostCtl)(this.designerView.DesHostCtrl)).DesignerHost.TransactionClosed -= new DesignerTransactionCloseEventHandler(this.OnTransactionClosed);
            }

            if ((null != this.designerView.DesHostCtrlOverview) && (null != ((DesignerHostCtl)(this.designerView.DesHostCtrlOverview)).DesignerHost))
            {
                ((DesignerHostCtl)(this.designerView.DesHostCtrlOverview)).DesignerHost.TransactionClosed -= new DesignerTransactionCloseEventHandler(this.OnTransactionClosed);
            }
        }

        /// <summary>
        /// Binds this view to a freshly initialised designer view. It hooks transaction events,
        /// makes sure des is set and replaces the service provider with one over both hosts. It is
        /// called from the constructor and after every device rebuild. The casts assume that both
        /// DesHostCtrl and DesHostCtrlOverview exist at this point.
        /// </summary>
        void InitializeDeviceBase()
        {
            // Section for DeviceBase settting i.e. for DocumentView.

            RegisterDeviceBaseEvents();

            des = des ?? (IDesignerEventService)snapIn.Context.GetService(typeof(IDesignerEventService));

            // The main host comes first and the overview host second. The capacity of 2 matches
            // these two entries.
            IList designerHosts = new ArrayList(2) { ((DesignerHostCtl)this.designerView.DesHostCtrl).DesignerHost, 
                                       ((DesignerHostCtl)this.designerView.DesHostCtrlOverview).DesignerHost };
            // A provider left over from a previous device is disposed before it is replaced.
            if (null != this.internalServiceProvider)
            {
                IDisposable disp = this.internalServiceProvider;
                if (null != disp)
                {
                    disp.Dispose();
                }
            }

            this.internalServiceProvider = new SpecialServiceProvider(des, activeDesignerHost, designerHosts);

        }

        /// <summary> 
        ///      GetService from current designer
        /// </summary>
        protected object GetService(Type t)
        {
            // Prefers the active designer host, so designer services such as selection come from
            // the host being edited. Before Init, or after Cleanup has nulled the host, the lookup
            // falls back to the snap-in context.
            if (null != activeDesignerHost)
            {
                return activeDesignerHost.GetService(t);
            }
            else
            {
                return snapIn.Context.GetService(t);
            }
        }

        /// <summary>
        /// Return the designer view for this editor
        /// </summary>
        protected DeviceBase CreateDesignerView()
        {
            //-----------------------------------------------------------
            //   Creating the corresponding device based on screen type
            //-----------------------------------------------------------
            DeviceBase deviceBase = null;
            // The screen's device type is mapped to an internal name that selects both the file
            // and the class. For example, Pclite_V1 loads type Pclite_V1 in the Device namespace
            // from BaseDirectory\DeviceProxies\Device.Pclite_V1.dll.
            Type screenType = this.screen.GetDeviceType();
            string devicename = string.Empty;

            // get Device type service , cast and query for 
            // for information about the device type associated with this device type
            IDeviceTypeService dts = snapIn.Context.GetService(typeof(IDeviceTypeService)) as IDeviceTypeService;
            if (null != dts)
            {
                // Without the device type service devicename stays empty, which yields the file
                // name Device..dll.
                devicename = dts.GetDeviceTypeInfo(screenType, false).InternalVersionAndName;
            }

            // obtain the corresponding IHmiDeviceProxy class for the minor Type
            IConfiguration config = (IConfiguration)snapIn.Context.GetService(typeof(IConfiguration));
            if (null != config)
            {
                StringBuilder proxyPath = new StringBuilder(config.BaseDirectory);
                if (null != proxyPath)
                {
                    proxyPath.Append(@"\DeviceProxies\");
                    proxyPath.Append(CreateAssemblyNameFromDevice(devicename));

                    StringBuilder typeName = new StringBuilder("Siemens.Welrator.Hmi.Utah.Device.");
                    if (null != typeName)
                    {
                        typeName.Append(devicename);
                        try
                        {
                            // CreateInstanceFrom loads the assembly from the given file path and
                            // creates the named type through its parameterless constructor. Unwrap
                            // returns the created object itself, which is cast to DeviceBase.
                            deviceBase = (DeviceBase)Activator.CreateInstanceFrom(proxyPath.ToString(), typeName.ToString()).Unwrap();
                        }
                        catch (Exception e)
                        {
                            // Every failure other than out-of-memory is logged and swallowed.
                            // deviceBase then stays null, so the fallback device below is tried.
                            if (e is OutOfMemoryException)
                            {
                                /*Not possible to handle OOM. Let application bail out.*/
                                throw;
                            }

                            ErrorService.AddMessageToLogFile(this, e);
                        }
                    }
                }
            }

            // no need to create a special device, use pclite  device.
            if (null == deviceBase)
            {
                // default to pclite
                devicename = "Pclite_V1";
                // The fallback passes a bare file name with no directory part, unlike the
                // DeviceProxies path used above.
                string proxyPath = CreateAssemblyNameFromDevice(devicename);
                StringBuilder typeName = new StringBuilder("Siemens.Welrator.Hmi.Utah.Device.");
                if (null != typeName)
                {
                    typeName.Append(devicename);
                    try
                    {
                        deviceBase = (DeviceBase)Activator.CreateInstanceFrom(proxyPath, typeName.ToString()).Unwrap();
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            /*Not possible to handle OOM. Let application bail out.*/
                            throw;
                        }

                        ErrorService.AddMessageToLogFile(this, e);
                    }
                }
            }

            // get current designer event service, change if current designer host changed.
            des = des ?? (IDesignerEventService)snapIn.Context.GetService(typeof(IDesignerEventService));
            // A handler is added on every call, so DeviceTypeChangedCore removes the old
            // subscription before it calls this method again.
            if (null != des)
            {
                des.ActiveDesignerChanged += new ActiveDesignerEventHandler(OnActiveDesignerChanged);
            }

            // May return null when both loads fail. Both callers throw in that case.
            return deviceBase;
        }

        /// <summary>
        /// Unregisters help for the root screen view of the active host and of the overview host.
        /// It uses the context's help service, or else the resolver's shared instance. It must run
        /// while designerView and its hosts still exist, so it runs before they are disposed.
        /// </summary>
        void StopHelp()
        {
            IHmiHelp ihelp = this.snapIn.Context.GetService(typeof(IHmiHelp)) as IHmiHelp;
            if (null == ihelp)
            {
                ihelp = HelpIDResolver.GetInstance().IHelp;
            }
            if (null != ihelp)
            {
                if (null != this.DesignerHost)
                {
                    IScreenView screenView = this.DesignerHost.RootComponent as IScreenView;
                    if (null != screenView)
                    {
                        ihelp.UnregisterHelp(screenView);
                    }
                }

                if ((null != this.designerView) && (null != this.designerView.DesHostCtrlOverview) &&
                    (null != ((DesignerHostCtl)(this.designerView.DesHostCtrlOverview)).DesignerHost))
                {
                    IScreenView screenView = ((DesignerHostCtl)(this.designerView.DesHostCtrlOverview)).DesignerHost.RootComponent as IScreenView;

                    if (null != screenView)
                    {
                        ihelp.UnregisterHelp(screenView);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of StopHelp. Each root IScreenView is registered as its own help provider in
        /// verbose mode.
        /// </summary>
        void StartHelp()
        {
            IHmiHelp ihelp = this.snapIn.Context.GetService(typeof(IHmiHelp)) as IHmiHelp;
            if (null == ihelp)
            {
                ihelp = HelpIDResolver.GetInstance().IHelp;
            }
            if (null != ihelp)
            {
                if (null != this.DesignerHost)
                {
                    IScreenView screenView = this.DesignerHost.RootComponent as IScreenView;

                    if (null != screenView)
                    {
                        ihelp.RegisterHelpInterface(screenView, screenView, HelpKeyModes.Verbose, true);
                    }
                }

                if ((null != this.designerView) && (null != this.designerView.DesHostCtrlOverview) &&
                    (null != ((DesignerHostCtl)(this.designerView.DesHostCtrlOverview)).DesignerHost))
                {
                    IScreenView screenView = ((DesignerHostCtl)(this.designerView.DesHostCtrlOverview)).DesignerHost.RootComponent as IScreenView;

                    if (null != screenView)
                    {
                        ihelp.RegisterHelpInterface(screenView, screenView, HelpKeyModes.Verbose, true);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the assembly name from a device.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <returns></returns>
        private string CreateAssemblyNameFromDevice(string deviceName)
        {
            // For example, Pclite_V1 becomes Device.Pclite_V1.dll.
            StringBuilder devicePath = new StringBuilder("Device.");
            devicePath.Append(deviceName);
            devicePath.Append(".dll");
            return devicePath.ToString();
        }

        /// <summary>
        /// Is raised if the language changes
        /// </summary> 
        private void OnLanguageChanged(object sender, HmiObjectEventArgs args)
        {
            // Keeps the frame title in the current UI language after a culture change.
            this.frame.Text = screen.DisplayNameLocalized;
        }

        /// <summary>
        /// Selecting exactly the screen itself (one item that is an IScreenView) restarts
        /// find/replace from the first object. Any other selection leaves the cursor where it is.
        /// </summary>
        public void OnSelectionChanged(object sender, EventArgs e)
        {
            // Reset Find/Replace position after selection changed.
            if (null != this.DesignerHost)
            {
                ISelectionService selectSvr = this.DesignerHost.GetService(typeof(ISelectionService)) as ISelectionService;
                if (null != selectSvr)
                {
                    if ((selectSvr.SelectionCount == 1) && (selectSvr.PrimarySelection is IScreenView))
                    {
                        this.currentObjectIndex  = -1;
                        this.currentPropertyIndex = -1;
                    }
                }
            }
        }
 
        /// <summary>
        /// Only a committed transaction rebuilds the search list; a transaction that is closed
        /// without committing does not trigger a rebuild.
        /// </summary>
        private void OnTransactionClosed(object sender, DesignerTransactionCloseEventArgs e)
        {
            if (e.TransactionCommitted)
            {
                // rebuild the search list
                UpdateSearchReplace();
            }
        }

        /// <summary>
        /// Update the search/replace from get all the screen object and sort it by from top to down, from left to rihgt
        /// </summary>
        private void UpdateSearchReplace()
        {
            // Skipped while the host is inside a transaction. OnTransactionClosed triggers the
            // rebuild again once the transaction is committed.
            if (null != this.DesignerHost && !this.DesignerHost.InTransaction)
            {
                IScreenView screenView = this.DesignerHost.RootComponent as IScreenView;

                if (null == this.searchObjectsList)
                {
                    this.searchObjectsList = new ArrayList();
                }

                // Both the list and the per-type property map are rebuilt from scratch on each
                // call.
                this.searchObjectsList.Clear();
                if (null != this.searchProperties)
                {
                    this.searchProperties.Clear();
                }

                if (null != screenView)
                {
                    ArrayList textProperties = new ArrayList();
                    // Each component that has at least one of the five text properties is added.
                    // Its property names are stored once per type, taken from the first component
                    // of that type.
                    foreach (IComponent component in screenView.Components)
                    {
                        if (null != component)
                        {
                            // The probe order HelpText, ObjectName, TextOff, TextOn, Text defines
                            // the property indices, and GetPropertyNames uses the same order so
                            // the indices match. For example, a type with only ObjectName and Text
                            // gets [ObjectName, Text], so index 1 means Text.
                            if (component.GetType().GetProperty("HelpText") != null)
                            {
                                textProperties.Add("HelpText");
                            }

                            if (component.GetType().GetProperty("ObjectName") != null)
                            {
                                textProperties.Add("ObjectName");
                            }

                            if (component.GetType().GetProperty("TextOff") != null)
                            {
                                textProperties.Add("TextOff");
                            }

                            if (component.GetType().GetProperty("TextOn") != null)
                            {
                                textProperties.Add("TextOn");
                            }

                            if (component.GetType().GetProperty("Text") != null)
                            {
                                textProperties.Add("Text");
                            }
                            if (textProperties.Count > 0)
                            {
                                if ((null != this.searchProperties) && (!this.searchProperties.ContainsKey(component.GetType())))
                                {
                                    this.searchProperties.Add(component.GetType(), textProperties);
                                }
                                this.searchObjectsList.Add(component);
                            }
                            // A fresh list is needed for each component, because the previous list
                            // may now be stored in searchProperties.
                            textProperties = new ArrayList();
                            textProperties.Clear();
                        }
                    }
                    try
                    {
                        // Sorts with Compare, since this class is its own IComparer. If the sort
                        // fails, the failure is logged as information and the list keeps whatever
                        // order it has.
                        this.searchObjectsList.Sort(this);
                    }
                    catch (Exception e)
                    {
                        ErrorService.AddMessage(this, OutputChannels.Application, 0, MessageLevels.Information, "\nThe sorting failed because of below exception, but it doesn't affect system operation.Ignore it:\n" + e.Message + ".", string.Empty, e, string.Empty, null, null);
                    }
                }

                // DataChanged is raised after every rebuild, including one that found no root
                // screen view and left the list empty.
                if (this.DataChanged != null)
                {
                    this.DataChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Follows activation only between this view's own two hosts. Activation of any other
        /// designer, a change where the old and new hosts are the same, or a change after teardown
        /// leaves activeDesignerHost unchanged.
        /// </summary>
        private void OnActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
        {
            IDesignerHost oldDesigner = e.OldDesigner;
            IDesignerHost newDesigner = e.NewDesigner;
            if ((newDesigner == oldDesigner) || (null == this.designerView))
            {
                return;
            }

            if ((newDesigner == ((DesignerHostCtl)this.designerView.DesHostCtrl).DesignerHost) ||
                (newDesigner == ((DesignerHostCtl)this.designerView.DesHostCtrlOverview).DesignerHost))
            {
                this.activeDesignerHost = newDesigner;
            }
        }

        /// <summary>
        /// Performs the rebuild that DeviceTypeChangedCore(false) postponed, then invalidates the
        /// frame's view control so it repaints.
        /// </summary>
        public void UpdateDeviceIfNeeded()
        {
            if (this.deviceChanged)
            {
                DeviceTypeChangedCore(true);

                // 372190 [Connection]:Monitor problem after changing connection type.
                if (null != this.frame)
                {
                    IView frameView = this.frame.AssociatedView;
                    if (null != frameView)
                    {
                        Control control = frameView.Control;
                        if (null != control)
                        {
                            control.Invalidate();
                        }
                    }
                }
            }
        }

        /// <summary> This method is called by the <see cref="GraphXEditor.JobManager"></see> after
        /// a devicetype changed service. It recreates the designerview if one is needed.
        /// </summary>  
        public void DeviceTypeChangedCore(bool forceUpdate)
        {
            //358396 [PnP]:when change device type, some dynamic data lost.
            // when changes are not persisted, forceUpdate ist false, once saved it ist true
            // cause of refresh it's not necessary.
            if (!forceUpdate)
            {
                // With forceUpdate false only the flag is set, and the rebuild waits for
                // UpdateDeviceIfNeeded.
                this.deviceChanged = true;
                return;
            }

            this.deviceChanged = false;

            // The current factor is saved and the zoom reset to 1 before the old designer view is
            // removed. The saved factor is restored later when the device proxy supplies no
            // ViewZoom.
            float zoomFactor            = this.currentZoomFactor;

            // above, try zoomFactor must be saved. Zoomfactor must stay 1 here,
            // otherwise designer host crashes, cause there are inverse 
            // dependeciens between change the zoomfactor an the containing
            // screen.
            ((IZooming)this).ZoomFactor = 1;
            StopPanning();

            // 330217 [PCP]GraphX Writing Window Open Order is not Right.
            StopHelp(); 

            // The search list is dropped and the property map only cleared. UpdateSearchReplace at
            // the end recreates the list.
            if (null != this.searchObjectsList)
            {
                this.searchObjectsList.Clear();
                this.searchObjectsList = null;
            }

            if (null != this.searchProperties)
            {
                this.searchProperties.Clear();
            }

            DeviceBase delDevBase = this.designerView;

            // The new designer view takes over the old one's parent, so parentCtrl must not be
            // null. The parent's layout is suspended during the swap and resumed in the finally
            // block.
            Control parentCtrl = this.designerView.Parent;
            try
            {
                parentCtrl.SuspendLayout();

                // Removes the subscription made by the previous CreateDesignerView, because the
                // call below adds a new one.
                if (null != des)
                {
                    des.ActiveDesignerChanged -= new ActiveDesignerEventHandler(OnActiveDesignerChanged);
                }


                DeviceBase newDesView = CreateDesignerView();
                // if device could not be changed => exception
                if (null == newDesView)
                {
                    throw new Exception("Cannot create an instance of the device");
                }
                // Detaches the transaction handlers while designerView still points at the old
                // control and its hosts.
                UnRegisterDeviceBaseEvents();
                this.designerView = newDesView;
                this.designerView.Dock = DockStyle.Fill;

                //Add for Snapshot Performance Issue--------------Begin
                this.designerView.oldSizeBeforeDeviceChg = delDevBase.ParentPanelSize;
                this.designerView.SuspendLayout();
                //-------Ended
                
                this.designerView.Parent = parentCtrl;

                new Freezer(delDevBase);

                // The old control is disposed only after the new one has been parented.
                delDevBase.Dispose();
                delDevBase = null;

                // check out the underlying screen for the device associated.
                IManagerHost manHost = this.snapIn.Context.GetService(typeof(IManagerHost)) as IManagerHost;
                // Performs the same screen adaptation as the constructor, this time for the new
                // device.
                if (null != manHost && null != manHost[TypeResolver.Screen])
                {
                    IScreenManager screenManager = manHost[TypeResolver.Screen] as IScreenManager;
                    if (null != screenManager)
                    {
                        Screen.SuspendEvents();
                        try
                        {
                            screenManager.AdaptToDevice(Screen);
                        }
                        finally
                        {
                            Screen.ResumeEvents();
                        }
                    }
                }

                // Reinitialises the screen in the new control. InitializeDeviceBase then builds a
                // new service provider over the new hosts and disposes the old provider.
                this.activeDesignerHost = this.designerView.Init(this.snapIn.Context, ((ICachedObject)(screen as IHmiObject)).Id, true);
                InitializeDeviceBase();

                this.designerView.SetViewObject(this);

                // 287590 [PCP]GraphX/ChangingScreenResolution at Classic HMI
                //we have to take the zoomFactor from HmiDeviceProxy, because this function gets called after the measurement ist changed,+
                // and IHmiDeviceProxy.Measure suports only one measure
                float newZoom = zoomFactor;
                // A positive ViewZoom from the proxy takes precedence, including 1; otherwise the
                // factor saved before the rebuild is restored. For example, saved 1.5 with
                // ViewZoom 1.0 gives 1.0, and saved 1.5 with no ViewZoom gives 1.5.
                IHmiDeviceProxy deviceProxy = ((IHmiObject)Screen).Proxy as IHmiDeviceProxy;
                if (null != deviceProxy)
                {
                    PropertyResults pr = PropertyResults.Error;
                    object o = deviceProxy.GetDefaultValue("ViewZoom", out pr);
                    if (pr == PropertyResults.Ok && o is float && (float)o > 0f)
                    {
                        newZoom = (float)o;
                    }
                }

                ((IZooming)this).ZoomFactor = newZoom; 

                // When the snap-in implements IScreenSnapin, it adds a menu command service to
                // each new host.
                if ((null != this.designerView.DesHostCtrl) && 
                    (null != ((DesignerHostCtl)this.designerView.DesHostCtrl).DesignerHost))
                {
                    if (snapIn is IScreenSnapin)
                    {     
                        ((IScreenSnapin)snapIn).AddMenuCommandService(
                                    ((DesignerHostCtl)this.designerView.DesHostCtrl).DesignerHost);
                    }
                }

                if ((null != this.designerView.DesHostCtrlOverview) && 
                    (null != ((DesignerHostCtl)this.designerView.DesHostCtrlOverview).DesignerHost))
                {
                    if (snapIn is IScreenSnapin)
                    {
                        ((IScreenSnapin)snapIn).AddMenuCommandService(
                                    ((DesignerHostCtl)this.designerView.DesHostCtrlOverview).DesignerHost);
                    }
                }

                // Panning, help and the search list are restored in the same order as in the
                // constructor.
                StartPanning();

                // 330217 [PCP]GraphX Writing Window Open Order is not Right.
                StartHelp(); 

                UpdateSearchReplace();

                //368599 [PCP]GraphX/BandbreiteVista
                if (null != this.frame)
                {
                    // Selects the frame's tab once the rebuild is complete.
                    this.frame.SelectTab();
                }
            }
            finally
            {
                // Runs even when creating the device throws. The designerView resumed here is the
                // new control if the swap happened; otherwise it is the old control, which has not
                // been disposed.
                parentCtrl.ResumeLayout();

                //Add for Snapshot Performance Issue--------------Begin
                this.designerView.ResumeLayout();
		        //------Ended
            }
        }

        #region IView
        /// <summary>
        /// The device control is the view's visible content, and it changes whenever the device
        /// type changes.
        /// </summary>
        Control IView.Control
        {
            get
            {
                return this.designerView;
            }
        }

        ISnapIn IView.SnapIn
        {
            get
            {
                return this.snapIn;
            }
        }

        IServiceProvider IView.ServiceProvider
        {
            get
            {
                // Returns null once Cleanup has released the provider.
                if (null != this.internalServiceProvider)
                {
                    return this.internalServiceProvider;
                }

                return null;
            }
        }

        /// <summary>
        /// Closing is never refused.
        /// </summary>
        bool IView.CanClose()
        {
            return true;
        }

        bool IView.Close()
        {
            CloseView();
            return true;
        }
        #endregion

        #region IFindReplace Members
        /// <summary>
        /// Returns null for every type, because this view supplies no key values.
        /// </summary>
        object[] IFindReplaceGeneral.GetKeyValues(Type type)
        {
            // neither key nor value are supported
            return null;
        }

        /// <summary>
        /// Uses the same probe order as UpdateSearchReplace, so a name's position here equals its
        /// property index in searchProperties. Returns null when the type has none of the five
        /// properties.
        /// </summary>
        string[] IFindReplaceGeneral.GetPropertyNames(Type type)
        {
            ArrayList textProperties = new ArrayList();
            if (type.GetProperty("HelpText") != null)
            {
                textProperties.Add("HelpText");
            }

            if (type.GetProperty("ObjectName") != null)
            {
                textProperties.Add("ObjectName");
            }

            if (type.GetProperty("TextOff") != null)
            {
                textProperties.Add("TextOff");
            }

            if (type.GetProperty("TextOn") != null)
            {
                textProperties.Add("TextOn");
            }

            if (type.GetProperty("Text") != null)
            {
                textProperties.Add("Text");
            }
            if (textProperties.Count > 0)
            {
                string[] strResult = new string[textProperties.Count];
                textProperties.CopyTo(strResult, 0);
                return strResult;
            }
            return null;
        }

        /// <summary>
        /// Returns the slice of searchObjectsList to search: forward from start to the end, or
        /// backward from index 0 up to and including start. A start of -1 means 0. For example,
        /// with 5 objects, (2, true) returns items 2 to 4 and (2, false) returns items 0 to 2.
        /// searchObjectsList must not be null here.
        /// </summary>
        object[] IFindReplaceGeneral.GetSearchObjects(int startIndex, bool next)
        {
            object[] items = null;
            int start = startIndex == -1 ? 0 : startIndex;

            if (next)
            {
                if (start >= this.searchObjectsList.Count)
                {
                    return null;
                }
                else
                {
                    int nLength = this.searchObjectsList.Count - start;
                    items = new object[nLength];
                    this.searchObjectsList.CopyTo(start, items, 0, nLength);
                }
            }
            else
            {
                if (start < 0)
                {
                    return null;
                }
                else
                {
                    // A backward search includes the start object itself, hence the +1.
                    int nLength = start + 1;
                    items = new object[nLength];
                    this.searchObjectsList.CopyTo(0, items, 0, nLength);
                }
            }

            return items;
        }

        int IFindReplaceGeneral.TotalObjectCount
        {
            get
            {
                // Returns 0 when the list was never built or has been torn down.
                if (null != this.searchObjectsList)
                {
                    return this.searchObjectsList.Count;
                }
                return 0;
            }
        }

        #endregion

        #region IFindReplaceBase Members
        /// <summary>
        /// Every object and property is reported as replaceable.
        /// </summary>
        bool IFindReplaceBase.CanReplace(object obj, int propertyIndex)
        {
            return true;
        }

        /// <summary>
        /// Stores the hit, so that SearchStartPosition hands it back and ReplaceString can use it,
        /// then selects the matching component in the active designer. An object index out of range
        /// still updates the cursor but selects nothing.
        /// </summary>
        void IFindReplaceBase.HighLightString(SearchPosition position, int length)
        {
            this.currentObjectIndex      = position.CurrentObjectIndex;
            this.currentPropertyIndex    = position.CurrentPropertyIndex;
            this.currentStringPosition   = position.CurrentStringPosition;   // the string offset, handed back by SearchStartPosition

            ISelectionService selectionService = DesignerHost.GetService(typeof(ISelectionService)) as ISelectionService;
            if (null != selectionService && (position.CurrentObjectIndex >= 0) && (position.CurrentObjectIndex < searchObjectsList.Count))
            {
                IComponent component = searchObjectsList[position.CurrentObjectIndex] as IComponent;
                if (null != component)
                {
                    selectionService.SetSelectedComponents(new IComponent[] { component }, SelectionTypes.Replace);
                }
            }
        }

        /// <summary>
        /// Rebuilds the property value as prefix, then newString, then suffix around the hit. For
        /// example, 'Motor speed' with position 6, length 5 and newString 'torque' gives 'Motor ' +
        /// 'torque' + '' = 'Motor torque'. The object comes from currentObjectIndex, set by
        /// HighLightString, while the property index and offset come from position. The setter is
        /// invoked by reflection. Returns false when there is no stored property list, the index is
        /// out of range, or the value is not a string.
        /// </summary>
        bool IFindReplaceBase.ReplaceString(SearchPosition position, int length, string newString)
        {
            IComponent component = searchObjectsList[currentObjectIndex] as IComponent;
            if (null != component)
            {
                ArrayList properties = searchProperties[component.GetType()] as ArrayList;
                if (null != properties && properties.Count > position.CurrentPropertyIndex)
                {
                    string strPropertyName = properties[position.CurrentPropertyIndex] as string;
                    if (null != strPropertyName)
                    {
                        PropertyInfo property = component.GetType().GetProperty(strPropertyName);
                        if (property != null)
                        {
                            string origString = property.GetValue(component, null) as string;
                            if (null != origString)
                            {
                                string replaceString = origString.Substring(0, position.CurrentStringPosition);
                                replaceString += newString;
                                replaceString += origString.Substring(position.CurrentStringPosition + length, origString.Length - position.CurrentStringPosition - length);
                                component.GetType().InvokeMember(strPropertyName, BindingFlags.SetProperty, null, component, new object[] { replaceString }, CultureInfo.CurrentCulture);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        SearchPosition IFindReplaceBase.SearchStartPosition
        {
            get
            {
                // The current cursor, for example (-1, -1, 0) before any hit.
                return new SearchPosition(currentObjectIndex, currentPropertyIndex, currentStringPosition);
            }
        }

        #endregion

        /// <summary>
        /// Raised after each rebuild of the search list, so find/replace listeners can refresh.
        /// </summary>
        public event EventHandler DataChanged;

        public event StringSetEventHandler StringSet;

        /// <summary>
        /// Does nothing once the designer view has been released.
        /// </summary>
        public void ScrollComponentIntoView(IComponent c)
        {
            if (null != this.designerView)
            {
                this.designerView.ScrollComponentIntoView(c);
            }
        }

        /// <summary>
        /// Orders components by their Bounds. Top edges more than 20 apart are ordered by Y;
        /// otherwise X decides, so objects on roughly the same row read left to right. Bounds come
        /// from IGraphicComponent or else from a public Bounds property read by reflection. Returns
        /// 0 when either side has an empty rectangle.
        /// </summary>
        public int Compare(object x, object y)
        {
            // 367959 [PCP]GraphX/Reference Sort Not
            Rectangle centerX = Rectangle.Empty;
            Rectangle centerY = Rectangle.Empty;

            if (x is IGraphicComponent)
            {
                centerX = (x as IGraphicComponent).Bounds;
            }
            else if (x.GetType().GetProperty("Bounds") != null)
            {
                object o = x.GetType().InvokeMember("Bounds", BindingFlags.GetProperty, null, x, new object[] { });
                if (null != o && o is Rectangle)
                {
                    centerX = (Rectangle)o;
                }
            }

            if (y is IGraphicComponent)
            {
                centerY = (y as IGraphicComponent).Bounds;
            }
            else if (y.GetType().GetProperty("Bounds") != null)
            {
                object o = y.GetType().InvokeMember("Bounds", BindingFlags.GetProperty, null, y, new object[] { }, CultureInfo.CurrentCulture);
                if (null != o && o is Rectangle)
                {
                    centerY = (Rectangle)o;
                }
            }

            if (centerY == Rectangle.Empty || centerX == Rectangle.Empty)
            {
                return 0;
            }

            // y上に大差あれば
            if (Math.Abs(centerX.Y - centerY.Y) > 20)
            {
                // For example, A at Y 50 and B at Y 80 differ by 30, which exceeds 20, so 50 < 80
                // returns -1 and A sorts first.
                if (centerX.Y >= centerY.Y)
                {
                    return +1;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                // For example, A at (100, 50) and B at (10, 65) differ by 15 vertically, which
                // does not exceed 20, so X decides: 100 > 10 returns +1 and A sorts after B.
                if (centerX.X > centerY.X)
                {
                    return +1;
                }
                else if (centerX.X == centerY.X)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
        }

        #region IZooming
        Component IZooming.ZoomRoot
        {
            get
            {
                return this.designerView;
            }
        }

        bool IZooming.Zooming
        {
            get
            {
                return zooming;
            }
        }

        /// <summary>
        /// Reading returns the last factor actually applied. Writing calls Zoom with the zooming
        /// flag raised and clears the flag even if Zoom throws.
        /// </summary>
        float IZooming.ZoomFactor
        {
            get
            {
                return this.currentZoomFactor;
            }

            set
            {
                this.zooming = true;
                try
                {
                    this.Zoom(value);
                }
                finally
                {
                    this.zooming = false;
                }
            }
        }

        /// <summary>
        /// Accepts factors from just below 0 up to 6.0, plus the 0.01 tolerance, and throws outside
        /// that range. It does nothing when the main host is missing or the factor equals the
        /// current one. Both root components get an absolute Scale, while the designer view's
        /// children are scaled by the ratio to the old factor, e.g. by 1.5 going from 2.0 to 3.0.
        /// </summary>
        private void Zoom(float zf)
        {
            if ((null != this.designerView.DesHostCtrl) && (null != ((DesignerHostCtl)this.designerView.DesHostCtrl).DesignerHost))
            {
                float zoomMax = 6.0f;
                if ((zf > -zoomAccuracy) && zf <= (zoomMax + zoomAccuracy))
                {
                    if (this.currentZoomFactor != zf && null != this.designerView)
                    {
                        // Freezer wraps the whole rescale. Layout of the view and of both root
                        // controls stays suspended until all scales are set.
                        using (new Freezer(this.designerView))
                        {
                            //Add for Snapshot Performance Issue
                            this.designerView.SuspendLayout();
                            //-------Ended

                            Control overviewcontrol = null;
                            Control screencontrol = null;
                            IScalable scalable = null;
                            if (null != ((DesignerHostCtl)this.designerView.DesHostCtrlOverview).DesignerHost)
                            {
                                overviewcontrol = ((DesignerHostCtl)this.designerView.DesHostCtrlOverview).DesignerHost.RootComponent as Control;
                                if (null != overviewcontrol)
                                {
                                    overviewcontrol.SuspendLayout();
                                }

                                scalable = ((DesignerHostCtl)this.designerView.DesHostCtrlOverview).DesignerHost.RootComponent as IScalable;
                                if (null != scalable)
                                {
                                    scalable.Scale = new PointF(zf, zf);
                                }
                            }

                            if (null != ((DesignerHostCtl)this.designerView.DesHostCtrl).DesignerHost)
                            {
                                screencontrol = ((DesignerHostCtl)this.designerView.DesHostCtrl).DesignerHost.RootComponent as Control;
                                if (null != screencontrol)
                                {
                                    screencontrol.SuspendLayout();
                                }

                                scalable = ((DesignerHostCtl)this.designerView.DesHostCtrl).DesignerHost.RootComponent as IScalable;
                                if (null != scalable)
                                {
                                    scalable.Scale = new PointF(zf, zf);
                                }

                                // Control.Scale multiplies the existing child bounds, so it takes
                                // the relative factor rather than the absolute one.
                                if (this.designerView.ZoomFactor != zf)
                                {
                                    //only need to adjust child controls' scale
                                    this.designerView.Scale(zf / currentZoomFactor, zf / currentZoomFactor);
                                }
                            }

                            // Updated only after both scales have been applied, because the ratio
                            // above must read the old value.
                            this.currentZoomFactor = zf;

                            this.designerView.ResumeLayout();

                            if (null != overviewcontrol)
                            {
                                overviewcontrol.ResumeLayout();
                            }
                            if (null != screencontrol)
                            {
                                screencontrol.ResumeLayout();
                            }

                            // Scroll bars may appear or vanish with the new size, so the panning
                            // control's visibility is re-evaluated.
                            if (null != this.panningStarter)
                            {
                                PopupPanning(this.panningStarter);
                            }
                        }
                    }
                }// end of if (zf >= -zoomAccuracy && zf <= (zoomMax + zoomAccuracy))
                else
                {
                    // For example, 6.02 or -0.5 throw here, while 6.005 is accepted.
                    throw new ArgumentOutOfRangeException("scale factor", zf, "too big or too small");
                }
            }
        }

        /// <summary>
        /// Area zooming is delegated to the designer view's overlay.
        /// </summary>
        void IZooming.StartAreaZooming()
        {
            if (null != this.designerView)
            {
                this.designerView.PushZoomOverlay();
            }
        }

        void IZooming.StopAreaZooming()
        {
            if (null != this.designerView)
            {
                this.designerView.RemoveZoomOverlay();
            }
        }

        /// <summary>
        /// Returns 0 when no designer view exists.
        /// </summary>
        float IZooming.AreaZooming_ScaleFactor(Rectangle r)
        {
            if (null != this.designerView)
            {
                return this.designerView.AreaZooming_ScaleFactor(r);
            }
            return 0;
        }

        void IZooming.AreaZooming_ZoomWithScrolling(Rectangle r, float zf)
        {
            if (null != this.designerView)
            {
                this.designerView.AreaZooming_ZoomWithScrolling(r, zf);
            }
        }
        #endregion

        /// <summary>
        /// Creates the panning control for this view, shows or hides it according to the current
        /// scroll state, and registers it as its own help provider.
        /// </summary>
        private void StartPanning()
        {
            this.panningStarter = new PanningStarter(this);
            if (panningStarter != null)
            {
                PopupPanning(panningStarter);
                IHmiHelp ihelp = this.snapIn.Context.GetService(typeof(IHmiHelp)) as IHmiHelp;
                if (null == ihelp)
                {
                    ihelp = HelpIDResolver.GetInstance().IHelp;
                }
                if (null != ihelp)
                {
                    ihelp.RegisterHelpInterface(panningStarter, panningStarter);
                }
            }
        }

        /// <summary>
        /// Size differs from ClientSize when borders or scroll bars take space. In that case the
        /// panning control is shown on top; otherwise it is hidden.
        /// </summary>
        private void PopupPanning(PanningStarter panningStarter)
        {
            // 359995 [MP]CE:clipping area is not treated as wished.
            if (this.designerView.Size != this.designerView.ClientSize)
            {
                panningStarter.BringToFront();
                panningStarter.Show();
            }
            else
            {
                panningStarter.Hide();
            }
        }

        /// <summary>
        /// Reverse of StartPanning: unregisters help, then cleans up and disposes the control.
        /// Calls made while no panning control exists have no effect.
        /// </summary>
        private void StopPanning()
        {
            if (null != this.panningStarter)
            {
                IHmiHelp ihelp = this.snapIn.Context.GetService(typeof(IHmiHelp)) as IHmiHelp;
                if (null == ihelp)
                {
                    ihelp = HelpIDResolver.GetInstance().IHelp;
                }
                if (null != ihelp)
                {
                    ihelp.UnregisterHelp(panningStarter);
                }
                panningStarter.CleanUp();
                panningStarter.Dispose();
                panningStarter = null;
            }

        }
        #region IPanning Members
        /// <summary>
        /// Panning works with the snap-in's context, which requires snapIn to be set.
        /// </summary>
        IContext IPanning.Context
        {
            get
            {
                return this.snapIn.Context;
            }
        }

        /// <summary>
        /// The designer view is the scrollable content that the panning control moves.
        /// </summary>
        UtahScrollableControl IPanning.Content
        {
            get
            {
                return this.designerView;
            }
        }
        #endregion
    }
}
