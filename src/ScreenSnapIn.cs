/*
 * Acts as the graphic editor's host for HMI screens, screen items, curves, value axes and table
 * columns. It opens a screen into a DocumentView editor tab and keeps every open view in the
 * documents Hashtable, keyed by the screen object's Id. iView and topScreenVisible record which
 * view is currently on top. Framework events (rename, delete, project closed, device size changed,
 * view selected, selection changing) keep those views in step with the project. Commands arrive
 * through ICommandTarget.OnCommand. UserInputResources must be created in DoCreateResources before
 * the menu service can be added to designer hosts or context-menu verbs can be invoked.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Project;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Library;
using Siemens.Welrator.Hmi.Utah.CrossReference.Interfaces;
using Siemens.Welrator.Hmi.Utah.SystemDiagnosis;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.ScreenNavigation;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXEditor;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXManager;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Win32;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Helpers;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
namespace Siemens.Welrator.Hmi.Utah.GraphX
{	
	[UtahSnapIn]
	[UtahLocal]		
	public partial class ScreenSnapIn : SnapInBase, ICommandTarget, IToolboxUserDynamic, IScreenSnapin, IUpdateScreenOptions, ILibraryItemCallback
	{		
		#region Members

		/// <summary>
		/// Created in DoCreateResources, and disposed and set to null in OnProjectClosed, so every
		/// use checks it for null first. Its ContextMenuService is the object registered as
		/// IMenuCommandService in each designer host.
		/// </summary>
		private CommandUI 				UserInputResources = null;		
		/// <summary>
		/// Maps a screen's Id (Guid) to its open DocumentView. Loops take a snapshot of Values into
		/// an array before acting, so they do not enumerate the live table while frames are closed
		/// or views disposed.
		/// </summary>
		private Hashtable				documents = new Hashtable();
		/// <summary>
		/// Makes Dispose run its cleanup only once; a second call returns at once.
		/// </summary>
		private bool 					IsDisposed = false;
		/// <summary>
		/// The view last opened or selected. TopScreen exposes it only while topScreenVisible is
		/// true, so a hidden view is kept without being reported as on top.
		/// </summary>
		private IView					iView = null;
		/// <summary>
		/// Cleared when a view that is not a DocumentView is selected, or when nothing is selected;
		/// set again when a screen view is opened or reselected.
		/// </summary>
		private bool 					topScreenVisible = false;
		/// <summary>
		/// Ensures the options pages are registered in DoPostAttach only on the first attach, even
		/// if attaching happens more than once.
		/// </summary>
		private bool done = false;
		
		private System.Resources.ResourceManager dotNetResourceManager =
			new System.Resources.ResourceManager("ScreenSnapin", System.Reflection.Assembly.GetExecutingAssembly());
		#endregion // Members
		
		#region Constructors

		/// <summary>
		/// Nothing is set up here; resources, events and options are created by the SnapInBase
		/// overrides below.
		/// </summary>
		public ScreenSnapIn()
		{
		}

		#endregion // Constructors

		#region Overrides

		#region SnapInBase
		/// <summary>
		/// Registers this snap-in with SnapInHost as the handler of each screen-related type. A
		/// type is added only if it resolves to a non-null Type, so types that are not available
		/// are skipped and not registered under null. The two string-resolved types are resolved
		/// once for the test and again for the add.
		/// </summary>
		protected override void DoSetTypeResponsibility()			
		{
			if (UtahTypeResolver.Resolve(".GraphX.HmiScreen", null) != null)
				SnapInHost.Add(UtahTypeResolver.Resolve(".GraphX.HmiScreen", null), this);
			
			if (UtahTypeResolver.Resolve(".GraphX.HmiScreenItem", null) != null)			
				SnapInHost.Add(UtahTypeResolver.Resolve(".GraphX.HmiScreenItem", null), this);

			if (TypeResolver.Curve != null)			
				SnapInHost.Add(TypeResolver.Curve, this);

			if (TypeResolver.XYCurve != null)			
				SnapInHost.Add(TypeResolver.XYCurve, this);

			if (TypeResolver.YValueAxis != null)			
				SnapInHost.Add(TypeResolver.YValueAxis, this);

			if (TypeResolver.TableColumn != null)			
				SnapInHost.Add(TypeResolver.TableColumn, this);
		}

		protected override void DoRegisterEvents()			
		{		
		}

		/// <summary>
		/// Must run before any command handling or AddMenuCommandService, since those reach
		/// ContextMenuService through this object.
		/// </summary>
		protected override void DoCreateResources()			
		{			
			UserInputResources = new CommandUI(Context, true);
		}
			
		/// <summary>
		/// Every handler added here is removed in Dispose with the same event and method. Removing
		/// with a newly built delegate works because delegates compare equal when their target and
		/// method match. Nothing is hooked when EventManager is null.
		/// </summary>
		protected override void DoHookEvents()			
		{			
			if (EventManager != null)
			{
				// the events that we hooked on into.
				// a) into standard events of the framework, e.g. ObjectRenamed = object is renamed or ...
				EventManager["ObjectRenamed"].Targets += new ObjectRenamedEventHandler(OnRenamedScreen);
				EventManager["ObjectDeleted"].Targets += new HmiObjectEventHandler(OnDeletedScreen);	
				
				// b) into events that are published by snapins.
				IEvent viewsel = EventManager.GetEvent("ViewSelectedEvent", true, EventPromoteFlags.Global);	// this is a global event
				if (viewsel != null)
				{
					viewsel.Targets += new ViewSelectedEventHandler(OnViewSelectedEvent);
				}

                // The selection service is optional: without it, mixed-selection filtering in
                // OnSelectionChanging never runs.
                IGlobalSelectionService globalSelectionService = (IGlobalSelectionService)Context.GetService(typeof(IGlobalSelectionService));
                if (globalSelectionService != null)
                {
                    globalSelectionService.SelectionChanging += new System.EventHandler(this.OnSelectionChanging);
                }
                EventManager["ProjectClosed"].Targets += new HmiObjectEventHandler(OnProjectClosed);
				EventManager["DeviceSizeChanged"].Targets += new DeviceTypeChangeEventHandler(OnDeviceTypeChanged);
			}			
		}	

		/// <summary>
		/// Only a real detach (canCloseQuery false) disposes the snap-in. A close query leaves
		/// views and subscriptions in place, so a cancelled close loses nothing.
		/// </summary>
		protected override PreDetachResult DoPreDetach(bool canCloseQuery) 
		{
			if (canCloseQuery == false)
				Dispose ();
			return base.DoPreDetach (canCloseQuery);
		}

		/// <summary>
		/// The base attach runs first. The options registration that follows is guarded by done, so
		/// it is added only once.
		/// </summary>
		protected override void DoPostAttach()
		{
			base.DoPostAttach ();
			if (!done)
			{
				//Add Graphic Editor user options
				try
				{
					IOptionsManager optionsManager = Context.GetService(typeof(IOptionsManager)) as IOptionsManager;
					if (optionsManager != null)
					{
						//Create first child including just the individual children tabbed pages
						MultiLanguageString root = new MultiLanguageString("GraphicEditor", GetType());
						// The child page is attached under the root's ResourceID.
						// GraphicEditorSettings holds the values and GraphicEditorSettingsOptions
						// provides the page shown for them.
						optionsManager.AddRoot(root, 30);

						MultiLanguageString page = new MultiLanguageString("GraphicEditorOptions", GetType());
						optionsManager.AddChild(root.ResourceID, typeof(GraphicEditorSettings), typeof(GraphicEditorSettingsOptions), page, 10);
					}
				}
				catch (Exception ex)
				{
					// Only OutOfMemoryException escapes. Any other failure is written to the log
					// file and the attach goes on, and done is still set, so a failed registration
					// is not retried on a later attach.
					if (ex is OutOfMemoryException)
						throw;	// let it be catched by more general OOM - handler
					ErrorService.AddMessageToLogFile (this, ex);
				}
				done = true;
			}
		}
			#endregion // SnapInBase	
			#region IDisposable

		/// <summary>
		//  All resources in an agregate of objects have to be disposed, not only the root vector
		/// </summary>
		public void Dispose() 
		{
			// Tears down in this order: event subscriptions, then all open views, then the
			// template cache. Views are disposed from a snapshot. documents is set to null only
			// when it held views, so afterwards Documents may return null or an empty table.
			if (IsDisposed == true)
				return;

			if (EventManager != null)
			{
				// These removals mirror the subscriptions made in DoHookEvents.
				EventManager["ObjectRenamed"].Targets -= new ObjectRenamedEventHandler(OnRenamedScreen);
				EventManager["ObjectDeleted"].Targets -= new HmiObjectEventHandler(OnDeletedScreen);
				EventManager["ProjectClosed"].Targets -= new HmiObjectEventHandler(OnProjectClosed);
				EventManager["DeviceSizeChanged"].Targets -= new DeviceTypeChangeEventHandler(OnDeviceTypeChanged);

				IGlobalSelectionService globalSelectionService = (IGlobalSelectionService)Context.GetService(typeof(IGlobalSelectionService));
				if (globalSelectionService != null)
				{
					globalSelectionService.SelectionChanging -= new System.EventHandler(this.OnSelectionChanging);
				}
			
				IEvent viewsel = EventManager.GetEvent("ViewSelectedEvent", false, EventPromoteFlags.Global);	// this is a global event
				if (viewsel != null)
				{
					viewsel.Targets -= new ViewSelectedEventHandler(OnViewSelectedEvent);
				}	
			}			
			if (documents != null && documents.Count > 0)
			{						
				// The snapshot lets each view be disposed without enumerating documents itself.
				DocumentView[] views = new DocumentView[documents.Count];
				documents.Values.CopyTo(views, 0);

				foreach (DocumentView view in views)
				{
					view.Dispose();
				}
				documents.Clear();
				documents = null;
			}			
			// The template cache is cleared so cached templates do not outlive the snap-in.
			ScreenTemplateCacheManager.ClearCache();
			iView = null;
			IsDisposed = true;
		}
		#endregion // IDisposable
		#region Properties

		/// <summary>
		/// Returns the current view only when it is marked visible; otherwise null, even if iView
		/// still holds a hidden view.
		/// </summary>
		public DocumentView TopScreen
		{
			get	
			{				
				if (iView != null && topScreenVisible)
					return ((DocumentView)iView);
				else
					return null;
			}	
		}

		/// <summary>
		/// Exposes the live table itself, not a copy, so callers see additions and the null left by
		/// Dispose.
		/// </summary>
		public Hashtable Documents				
		{
			get	{return documents;}
		}

		/// <summary>
		/// Looks up the manager registered for the Device type. Returns null when there is no
		/// IManagerHost or when that manager does not implement IHmiObjectManagerEvents.
		/// </summary>
		protected IHmiObjectManagerEvents DeviceManagerEvents
		{
			get
			{
				IManagerHost host = Context.GetService(typeof(IManagerHost)) as IManagerHost;
				if (host != null)
					return host[TypeResolver.Device] as IHmiObjectManagerEvents;
				return null;
			}
		}


		#endregion // Properties
		#region Methods
		#region hmiHost integration
		/// <summary>
		/// For the Screen type, Creation, ContextMenu and Deletion return true and any other case
		/// returns false. For Folder, only ContextMenu returns true. Every other type returns
		/// false. For example, Screen with a case other than those three gives false.
		/// </summary>
		public override bool IsVisible(Type hmiType, VisibleCases requestedCase)
		{
			bool visible = false;

			if (TypeResolver.Screen == hmiType)
			{
				switch (requestedCase)
				{					
					case VisibleCases.Creation: visible = true; break;
					case VisibleCases.ContextMenu: visible = true; break;
					case VisibleCases.Deletion: visible = true; break;
				}
			}
			else if (TypeResolver.Folder == hmiType && requestedCase == VisibleCases.ContextMenu)
				visible = true;
			
			return visible;
		}
		
		/// <summary>
		/// Tree level is used to assign higher priority to the already openend				
		/// Only local priority means: The good tree level is determined by the object that provide the service.
		/// </summary>
		public override int GetTreeLevel(IHmiObject requestedHmiObject)
		{
			//for screens:	
			return 100;		
		}
		#endregion // hmiHost integration
		#region event handlers		
		#region Selection

        /// <summary>
        /// Filters a selection that mixes screen items with screen views. selectionFlag is 1 when
        /// only IScreenItemView components are seen, 2 when only IScreenView components are seen,
        /// and 3 when both kinds appear. Trace: [item, screen] goes 0 to 1 to 3, then the loop
        /// stops. Only a flag of 3 triggers filtering against the current designer's root
        /// component.
        /// </summary>
        protected void OnSelectionChanging(object sender, System.EventArgs e)
        {
            IGlobalSelectionService globalService = Context.GetService(typeof(IGlobalSelectionService)) as IGlobalSelectionService;
            if (globalService != null)
            {
                // Filtering needs the current view's designer host, so it is skipped when there is
                // no current view or it is not a DocumentView.
                if (iView != null && iView is DocumentView)
                {
                    ICollection selComponents = globalService.GetSelectedComponents();
                    if ((selComponents != null) && (selComponents.Count > 0))
                    {
                        // Condition for differentiate sub selection and main screen selection.
                        // If any control only from subscreen and from main screen is selected
                        int selectionFlag = 0;
                        foreach (object selected in selComponents)
                        {
                            IComponent currComponent = selected as IComponent;
                            if (currComponent is IScreenItemView)
                            {
                                // A screen view seen earlier (flag 2) turns this into the mixed
                                // state 3; otherwise the flag becomes 1. The break below keeps 3
                                // from being overwritten.
                                selectionFlag = (selectionFlag == 2) ? 3 : 1;
                            }
                            if (currComponent is IScreenView)
                            {
                                selectionFlag = (selectionFlag == 1) ? 3 : 2;
                            }
                            if (selectionFlag == 3)
                                break;
                        }
                        ////If any control only from subscreen and from main screen is selected
                        ////then filter the mixed selection to subscreen selection
                        if (selectionFlag == 3)
                        {
                            IComponent root = null;
                            IDesignerHost designer = ((DocumentView)iView).DesignerHost;
                            if (designer != null)
                            {
                                root = designer.RootComponent;
                                ICollection resultComponents = GraphicsHelper.FilterComponents(selComponents, root, designer);
                                // The selection is replaced only when filtering removed something,
                                // so an unchanged selection is not set again.
                                if (resultComponents.Count != selComponents.Count)
                                {
                                    //Set the selected component to result components
                                    globalService.SetSelectedComponents(resultComponents, SelectionTypes.Replace);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Only screens and popup screens are handled. The Hashtable indexer returns null for a
        /// missing key, so renaming a screen that is not open does nothing; an open one gets the
        /// new localized name as its tab text.
        /// </summary>
        private void OnRenamedScreen(object sender, ObjectRenamedEventArgs e)
		{			
			if (TypeResolver.IsScreen(e.Handle.HmiType) || TypeResolver.IsPopupScreen(e.Handle.HmiType))
			{
				DocumentView doc = (DocumentView)documents[e.Handle.Id];
				if (doc != null)						
					doc.Text = e.Object.DisplayNameLocalized;
			}
		}	

		private void OnDeletedScreen(object sender, HmiObjectEventArgs e)
		{
			// Like OnRenamedScreen, only screens are handled: the open view of a deleted screen is closed.
			IHmiObject hmiObject = e.Object;
			if (hmiObject != null && (TypeResolver.IsScreen(hmiObject.HmiType) || TypeResolver.IsPopupScreen(hmiObject.HmiType)))
			{
				// FreeOpenScreen reads documents[id] without checking it, so the key is tested
				// here first.
				if (documents != null && documents.ContainsKey(hmiObject.Id))
					FreeOpenScreen(hmiObject.Id);
			}
		}
		#endregion // event handlers		
		#region other methods
		/// <summary>
		/// Closes the open view of one screen. The id must be present in documents, since the entry
		/// is cast and used without a null check. The menu command service is removed from the
		/// designer host before the view closes, but only when it could have been added. iView is
		/// cleared if it is the closing view, so TopScreen never returns a closed view.
		/// </summary>
		private void FreeOpenScreen(Guid id)
		{
			if (UserInputResources != null && UserInputResources.ContextMenuService != null)
			{	// we remove the IMenuCommandService from designer since the serive is not available anymore
				((IServiceContainer)((DocumentView)documents[id]).DesignerHost).RemoveService(typeof(IMenuCommandService));
			}	
			if ((IView)documents[id] == iView)
				iView = null;
			((IView)documents[id]).Close();
		}

		/// <summary>
		/// If user is switching between screens or subscreens set topscreenvisible
		/// </summary>
		private void OnViewSelectedEvent(object sender, ViewSelectedEventArgs e)
		{
			// Delete selected softkeys that are empty            
			if (this.TopScreen != null)
			{
				// Before the top view changes, empty softkeys that are selected on the old top
				// screen's device view are deleted.
				DeviceBase deviceView = ((IView)this.TopScreen).Control as DeviceBase;
				if (deviceView != null)
					deviceView.DeleteEmptySelectedSoftkey();
			}
           
            // View selection is tracked only when the Screen type's manager is an IScreenManager.
            IManagerHost host = Context.GetService(typeof(IManagerHost)) as IManagerHost;
			if (host != null && host[TypeResolver.Screen] is IScreenManager)
			{				
				// Possible outcomes: no selected view clears iView and the visible flag; an edit
				// frame is mapped to its associated view; a DocumentView is used as is; any other
				// view only clears the visible flag.
				if (e.SelectedView != null)
				{
					///Only if the the selected view is another view or was visible or deactivated (but all time the same) also when we load 
					///a diffrent screen, update the visbility in all other methods (because we're not using ScreenNodeHandler for 
					///updating and add the selected view in iView
                    DocumentView dView = null;
					if (e.SelectedView is IEditFrame)
					{
						dView = ((IEditFrame)e.SelectedView).AssociatedView as DocumentView;
					}                     
                    else
					{
						dView = e.SelectedView as DocumentView;
					}
					if (dView != null)
					{											
						// A switch happens for a different view, or for the same view while it was
						// marked hidden. Reselecting the current view while it is visible changes
						// nothing, and so does a view without a Screen.
						if ((dView.Screen != null && (dView != iView || (dView == iView && !topScreenVisible))))
						{ 
							//if iView(old screen) is in run mode delete zoom control before switch tab
							if (iView != null && iView.Control is DeviceBase)
								((DeviceBase)iView.Control).RemoveZoomOverlay();
							iView = dView;
							topScreenVisible = true;
							// The device is updated before the control is shown and its designer
							// host activated, so the view appears already adapted.
							dView.UpdateDeviceIfNeeded();
							iView.Control.Visible = true;
							// activate the designer host			
							IDesignerHost designerHost = iView.ServiceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
							if (designerHost != null)
								designerHost.Activate();
						}
					}
					else
					{						
						// iView is kept here, so returning later to the same view passes the
						// !topScreenVisible test above and is reactivated.
						topScreenVisible = false;
						return;
					}	
				}
				else
				{
					topScreenVisible = false;					
					iView = null;
				}
			}
		}
		
		/// <summary>
		/// Project closed. Free the screens for the other screeneditor
		/// </summary>
		private void OnProjectClosed(object source, HmiObjectEventArgs e)
		{			
			// UserInputResources is disposed and set to null first. Because of that, the
			// FreeOpenScreen calls below skip removing the menu command service.
			if (this.UserInputResources != null)
			{
				this.UserInputResources.Dispose();
				this.UserInputResources = null;
			}
			// free the UndoContext for all DeviceBase objects (GraphXDevices)
			DeviceBase.FreeUndoContextForOverview();

            // Closes each open DocumentView whose screen has a non-empty Id that is still a key in
            // documents. The ContainsKey test keeps FreeOpenScreen from reading a missing entry.
            if (documents != null && documents.Count > 0)
            {
                IView[] views = new IView[documents.Count];
                documents.Values.CopyTo(views, 0);

                foreach (IView view in views)
                {
                    DocumentView docView = view as DocumentView;
                    if (docView != null)
                    {
                        IHmiObject hmiObj = docView.Screen as IHmiObject;

                        if ((hmiObj != null) && (hmiObj.Id != Guid.Empty) && documents.ContainsKey(hmiObj.Id))
                        {
                            FreeOpenScreen(hmiObj.Id);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// sender is passed through as IHmiDevice; a sender of another type arrives as null.
		/// </summary>
		private void OnDeviceTypeChanged(object sender, DeviceTypeChangeEventArgs e)
		{
			OnDeviceChanged(sender as IHmiDevice);
		}

		/// <summary>
		/// When the device is an AnyDevice type, nothing is done outside a project import.
		/// Otherwise the steps run in this order: close open overview screens, adapt the device's
		/// overview and template with events suspended, clear the template cache, then update or
		/// close every other open screen of that device. A null sender skips the AnyDevice test and
		/// goes on.
		/// </summary>
		private void OnDeviceChanged(IHmiDevice sender)
		{
			//if an unspecified device is being changed, the software elements should be retained.  In theory, the only
			//situation that this can occur in is proper import/export because virtual devices have been removed from
			//stock distribution as of SI 3.0 RTM
			if (sender != null && sender.DeviceType != null && sender.DeviceType.FullName.Contains("AnyDevice"))
            {
                if (!HmiObjectConstants.IsImportProject(sender.Context))
                {
                    return;
                }
            }

			// Views that show the overview screen are closed before the overview object is adapted
			// below.
			if (documents != null && documents.Count > 0)
			{
				DocumentView[] views = new DocumentView[documents.Count];
				documents.Values.CopyTo(views, 0);
				
				foreach (DocumentView doc in views)
				{
					if ((doc.Screen != null) && (doc.Screen.IsOverView))
					{
						IEditFrame frame = doc.Frame;
						if (frame != null)
						{
							frame.CloseEditFrame(doc.Frame as IView);
						}
					}
				}
			}
			
			IManagerHost host = Context.GetService(typeof(IManagerHost)) as IManagerHost;
			if (host != null)
			{
				IScreenManager screenManager = host[TypeResolver.Screen] as IScreenManager;
				if (screenManager != null)
				{
					IHmiScreen overView = screenManager.GetOverviewPicture(sender);
					if (overView != null)
					{
						// Events stay suspended during AdaptToDevice, and the finally block
						// resumes them even if adaptation throws.
						overView.SuspendEvents();
						try
						{
							screenManager.AdaptToDevice(overView);
						}
						finally
						{
							overView.ResumeEvents();
						}						
					}
					IHmiScreen template = screenManager.GetTemplate(sender);
					if (template != null)
					{
						template.SuspendEvents();
						try
						{
							screenManager.AdaptToDevice(template);
						}
						finally
						{
							template.ResumeEvents();
						}
					}

					// Cached templates are dropped after adaptation so later lookups see the
					// adapted template.
					ScreenTemplateCacheManager.ClearCache();
                    
					//After changing the device, close and reopen the edit frame, or in case of the current screen
					//open it
					DocumentView[] views = new DocumentView[documents.Count];
					documents.Values.CopyTo(views, 0);

					foreach (DocumentView doc in views)
					{
						// Only screens whose device is the same object as sender are affected.
						if (((IHmiObject)doc.Screen).Device == sender)
						{
							Type hmiType = ((IHmiObject)doc.Screen).GetDeviceType();
							string screenType = doc.Screen.GetType().FullName;

							IDeviceProxyService deviceProxyService = Context.GetService(typeof(IDeviceProxyService)) as IDeviceProxyService;

							// A screen whose type is not valid on the new device has its frame
							// closed. When the proxy service is missing, no check is made and
							// every screen is kept.
							if (deviceProxyService != null && !deviceProxyService.IsHmiTypeValidOnDevice(hmiType, screenType))
							{
                                CloseEditFrame(doc.Screen);
                            }
							else if (doc != this.TopScreen)
							{
								doc.DeviceTypeChangedCore(false);
							}
							else
							{
								doc.DeviceTypeChangedCore(true);
							}
						}
					}
				}
			}
		}

        #region IToolboxUserDynamic Members

        /// <summary>
        /// Enables toolbox items whose Name matches a component in the device's "Graphics" list,
        /// and also, for a template screen, in its "Template" list. Items are only ever enabled
        /// here; items with no match keep the state they had. Nothing happens when the view is not
        /// a DocumentView, has no screen, or offers no IComponentDeviceService or device
        /// description.
        /// </summary>
        void IToolboxUserDynamic.SetToolboxItemsState(ICollection toolboxDataItems, IView currentView)
        {
            if ((currentView != null) && (currentView is DocumentView))
            {
                DocumentView dv = currentView as DocumentView;
                if (dv.Screen == null)
                    return;

                IComponentDeviceService componentDeviceService = currentView.ServiceProvider.GetService(typeof(IComponentDeviceService)) as IComponentDeviceService;
                if (componentDeviceService == null)
                    return;

                IDeviceDescription deviceDescription = componentDeviceService.GetDeviceDescription(dv.Screen.GetDeviceType());
                if (deviceDescription != null)
                {
                    IComponentInfo[] components = deviceDescription.FilterComponents("Graphics");
                    IComponentInfo[] templateComponents = null;
                    if (dv.Screen.IsTemplate)
                        templateComponents = deviceDescription.FilterComponents("Template");

                    foreach (IToolboxItem item in toolboxDataItems)
                    {
                        foreach (IComponentInfo component in components)
                        {
                            if (component.ComponentName == item.Name)
                            {
                                item.State = ToolboxItemState.Enable;
                                break;
                            }
                        }

                        if (templateComponents != null)
                        {
                            foreach (IComponentInfo component in templateComponents)
                            {
                                if (component.ComponentName == item.Name)
                                {
                                    item.State = ToolboxItemState.Enable;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ILibraryItemCallback Members

        /// <summary>
        /// Customising a library item is handed to ToolBoxUser.UpdateToolboxDataItem.
        /// </summary>
        void ILibraryItemCallback.CustomizeLibraryItem(ToolboxDataItem dataItem)
        {
            ToolBoxUser.UpdateToolboxDataItem(dataItem);
        }
        #endregion

        #endregion // other methods
        #endregion // Methods		
        #region ICommandTarget Interface
        
        /// <summary>
		/// This class implements the Fuctionality provided by ICommandTarget
		/// </summary>
		bool ICommandTarget.OnCommand(object sender, CommandArgs args)
		{
			// eat is returned to the caller and tells whether this snap-in handled the command; it
			// stays false for anything not handled below.
			bool eat = false;
		
			// Only the UpdateCommandUI cases use this service, and each one checks it for null.
			IGlobalFocusService focusService = Context.GetService(typeof(IGlobalFocusService)) as IGlobalFocusService;

			switch (args.CommandID)
			{		
				case "CloseAllScreens":
					this.CloseAllScreens();					
					break;
				// After an import or export, editors of screens the screen manager lists as
				// replaced are closed.
				case "Project.FinishImExport":
					this.CloseReplacedScreens();					
					break;
				// Replace is carried out by the copy-paste command target. Replaced screens are
				// closed only when that target reports it handled the command.
				case "Edit.Replace":
					ICommandTarget copyPasteTarget = Context.GetService(TypeResolver.CopyPasteCommandTarget) as ICommandTarget;
					if (copyPasteTarget != null)
						eat = copyPasteTarget.OnCommand(sender, args);
					if (eat)
						this.CloseReplacedScreens();
					break;
				case "Edit.Replace.UpdateCommandUI":
					// eat is assigned inside the condition. The command is disabled and reported
					// handled only when the active view belongs to the snap-in named
					// "ProjectSnapIn" and the clipboard holds a screen item.
					if (focusService != null && focusService.ActiveView != null && focusService.ActiveView.SnapIn != null && focusService.ActiveView.SnapIn.GetType().Name == "ProjectSnapIn" 
						&& (eat = this.TestIfScreenItem()) == true)
					{
						IResource resource = sender as IResource;
						if (resource != null)
							resource.Enabled = false;
					}
					break;
				case "Edit.Paste.UpdateCommandUI":
					if (focusService != null && focusService.ActiveView != null && focusService.ActiveView.SnapIn != null)
					{
						// When the active view belongs to this snap-in or to a subsystem
						// UserInputResources tracks, paste is enabled only if a main project
						// exists and the context menu service allows pasting. The command counts
						// as handled even when no resource is updated.
						if (focusService.ActiveView.SnapIn == this || (UserInputResources != null && UserInputResources.IsInterestedSubsystem(focusService.ActiveView.SnapIn.GetType())))						
						{
							if (UserInputResources != null && UserInputResources.ContextMenuService != null)
							{
								IResource resource = sender as IResource;
								if (resource != null)
									resource.Enabled = MainProject != null && UserInputResources.ContextMenuService.PastingToGraphicEditorPossible();
							}
							eat = true;
						}
						else if (focusService.ActiveView.SnapIn.GetType().Name == "ProjectSnapIn" && (eat = this.TestIfScreenItem()) == true)
						{
							IResource resource = sender as IResource;
							if (resource != null)
								resource.Enabled = false;
						}
					}
					break;
				case "Project.ObjectEdit":
					// The first part maps an edited item to its owning screen, then opens or
					// selects that screen's editor. The second part, from tHmiType on, selects the
					// item itself in that editor.
					IHmiObject hmiObject = ((ObjectEditCommandArgs)args).ObjectToEdit.BaseHmiObject;
					if (hmiObject != null && hmiObject.HmiType == TypeResolver.ScreenItem ||
						hmiObject.HmiType == TypeResolver.Curve ||
						hmiObject.HmiType == TypeResolver.XYCurve ||
						hmiObject.HmiType == TypeResolver.YValueAxis ||
						hmiObject.HmiType == TypeResolver.TableColumn)
					{
						// A navigation button is mapped through its "ScreenNodeHandle" property to
						// a navigation node, and from the node's ScreenObjectHandle to its screen.
						// If any link is empty, hmiObject stays the button, the screen test below
						// fails and no editor is opened.
						if (hmiObject.SubType.ToString() == "Siemens.Welrator.Hmi.Utah.ScreenNavigation.NavigationButton")
						{
							// Get base object for navigation controls
							// Because for each navigation control also a Navigation control node is created and also navigation control object, we need a baseobject to get parent
							IPropertyTable navigationcontrol = hmiObject as IPropertyTable;
							if (navigationcontrol != null)
							{
								object o = navigationcontrol["ScreenNodeHandle"];
								if (o != null)
								{
									HmiObjectHandle screenNodeHandle = (HmiObjectHandle)o;
									if (screenNodeHandle != HmiObjectHandle.Empty)
									{
										IScreenNavNode screenNode = screenNodeHandle.GetHmiObject(Context) as IScreenNavNode;
										if (screenNode != null)
										{
											if (screenNode.ScreenObjectHandle != HmiObjectHandle.Empty)
											{
												HmiObjectHandle handle = screenNode.ScreenObjectHandle;
												hmiObject = handle.GetHmiBaseObject(Context);
											}
										}
									}
								}
							}
						}
						else
						{							
							_ = hmiObject.BaseHmiObject.Device;

							// because TableColumn is not a container, but we can deal with it the same way.
							if (hmiObject.BaseHmiObject is IHmiObjectContainer)
							{
								HmiObjectHandle container = ((IHmiObjectContainer)hmiObject.BaseHmiObject).Container;
								hmiObject = container.GetHmiBaseObject(hmiObject.BaseHmiObject.Context);
							}
						}
					}
					if (hmiObject != null)
					{
                        if ((TypeResolver.IsScreen(hmiObject.HmiType) || TypeResolver.IsPopupScreen(hmiObject.HmiType)))
                        {
							// If the edited object is a deleted screen, this was called from the editor command handler and now it is the right time to really delete this screen.
							IHmiObjectState hmiObjectState = hmiObject as IHmiObjectState;
							// break here leaves the whole switch, not just this if. The folder
							// handling and item selection below are skipped, and eat is false so
							// the command goes on to other handlers.
							if (hmiObjectState != null && hmiObjectState.Deleted)
							{
								eat = false;
								break;
							}

							// Screens whose parent type is named "HmiReportRuntime" are not opened
							// here, and the command is left unhandled.
							if (hmiObject.Parent.HmiType.Name == "HmiReportRuntime")
							{
								eat = false;
								break;
							}                           
                                
							// An internal screen whose name contains "_dummyScreen" is deleted
							// instead of opened; Undeletable is cleared before Delete is called.
							if (hmiObject.Internal == true)
							{
								string hmiObjectName = hmiObject.Name;
								if (hmiObjectName != null && hmiObjectName.Contains("_dummyScreen"))
								{
									hmiObject.Undeletable = false;
									hmiObject.Delete ();
									eat = false;
									break;
								}
							}

							// The editor is built only when no view is registered for this Id;
							// otherwise the existing tab is brought forward in the else branch.
							DocumentView doc = documents[hmiObject.Id] as DocumentView;
							if (doc == null)
							{
								// The wait cursor is shown while the view is built; finally
								// restores the previous cursor even when opening fails.
								Cursor oldCursor = Cursor.Current;
								try
                                {
                                    Cursor.Current = Cursors.WaitCursor;
									// if its a screen and  not already open then open in the editor
									IHmiDevice device = null;
									if (hmiObject.Device != null)
									{
										device = hmiObject.Device.BaseHmiObject as IHmiDevice;
									}
									// An AnyDevice screen takes the real device's type name when
									// its stored size equals the device's screen size. For
									// example, a stored size equal to device.ScreenSize with an
									// AnyDevice type ends with ScreenDeviceType set to
									// device.DeviceType.ToString().
									if (device != null && device.DeviceType != null && ((IHmiScreen)hmiObject).ScreenDeviceType.IndexOf("AnyDevice") > -1 && ((IHmiScreen)hmiObject).ScreenDeviceSize == device.ScreenSize)
									{
										((IHmiScreen)hmiObject).ScreenDeviceType = device.DeviceType.ToString();
									}

									if (ResourceManager != null)
									{
										// The design resource is named after the screen's Id and
										// is then used as the view's IEditFrame.
										IResource resource = ResourceManager.CreateResource(hmiObject.Id.ToString(), ResourceType.Design, null, GetType());
										if (resource != null)
										{
											try
											{
												// Once built, the view becomes the current top view
												// and is registered in documents under the screen's
												// Id, which the event handlers use to find it.
												DocumentView dv = new DocumentView(this, (IHmiScreen)hmiObject, (IEditFrame)resource);
                                                if (dv != null)
                                                {
                                                    iView = dv;
                                                    topScreenVisible = true;
                                                    documents.Add(hmiObject.Id, dv);													

                                                    dv.Visible = true;

                                                    //Add window menu service to all designerhosts
                                                    IList designerHosts = dv.DesignerHosts;
                                                    if (designerHosts != null)
                                                    {
                                                        foreach (var item in designerHosts)
                                                        {
                                                            ((IScreenSnapin)this).AddMenuCommandService((IServiceContainer)item);
                                                        }
                                                    }

                                                    //update the subsystems options if necessary. (This ensures that for example when the project is first opening the comment preferences are set correctly)
                                                    UpdateOption(dv);
                                                    //Focus automatically when clicking on tabpage except docking windows clicked
                                                    if (dv.DesignerHost != null)
                                                    {
                                                        // The root screen view takes focus only if it does
                                                        // not already have it, and the grab handle control
                                                        // is then brought to the front over it.
                                                        IScreenView screenView = dv.DesignerHost.RootComponent as IScreenView;
                                                        if (screenView != null)
                                                        {
                                                            if (!screenView.Focused)
                                                            {
                                                                screenView.Focus();
                                                                // bring the IGrabHandleService to front
                                                                IGrabHandleService grabHandleService = dv.DesignerHost.GetService(typeof(IGrabHandleService)) as IGrabHandleService;
                                                                if (grabHandleService != null)
                                                                {
                                                                    Control grabHandleServiceAsControl = grabHandleService as Control;
                                                                    if (grabHandleServiceAsControl != null)
                                                                    {
                                                                        grabHandleServiceAsControl.BringToFront();
                                                                    }
                                                                }
                                                                
                                                            }
                                                        }
                                                    }
                                                }
											}
											catch (OutOfMemoryException)
											{
												throw;	// let it be catched by more general OOM - handler
											}
											catch (Exception ex)
											{
												// The user sees an error, the failure is logged and
												// the resource is released so no half-built frame
												// stays open, then the exception is rethrown to the
												// caller.
												ErrorMessages.Error("LoadingScreen", hmiObject.Name);
												ErrorLogger.LogError("Failed to open screen " + hmiObject.Name, ex);
												resource.Release();
												resource = null;
												throw;
											}
										}
									}
								}
								finally
								{
									Cursor.Current = oldCursor;
                                }
							}
							else
							{
								// For an already open screen its tab is selected and it becomes
								// the visible top view.
								doc.Frame.SelectTab();
								iView = doc;
								topScreenVisible = true;
							}
							// We open even when not in runmode, this prevents crossreference of beeing empty when calling gotoview
							eat = true;
						}
					}
					// Opening the top-level folder named "Templates" opens the device's template
					// screen instead.
					if (hmiObject != null && hmiObject.HmiType == TypeResolver.Folder)
					{
						IHmiFolder folder = (IHmiFolder)hmiObject;
						bool isTemplateFolder = folder.FolderType == FolderTypes.TopLevel && ((IHmiObject)folder).Name == "Templates";
						if (isTemplateFolder)
						{
							IManagerHost host = Context.GetService(typeof(IManagerHost)) as IManagerHost;
							if (host != null)
							{
								IScreenManager screenManager = host[TypeResolver.Screen] as IScreenManager;
								if (screenManager != null)
								{
									IHmiScreen template = screenManager.GetTemplate(((IHmiObject)folder).Device);
									if (template != null)
									{
										DocumentView doc = documents[((IHmiObject)template).Id] as DocumentView;
										if (doc == null)
										{
											Cursor oldCursor = Cursor.Current;
											// The wait cursor is set before try, and the finally
											// block restores it.
											Cursor.Current = Cursors.WaitCursor;
											try
											{
												IHmiDevice device = null;
												if (((IHmiObject)template).Device != null)
												{
													device = ((IHmiObject)template).Device.BaseHmiObject as IHmiDevice;
												}
												// Unlike the screen case, the template is changed
												// when its size differs from the device's, and both
												// type and size are copied. For example, an
												// AnyDevice template with a size other than
												// device.ScreenSize ends with the device's type and
												// size.
												if (device != null && device.DeviceType != null && template.ScreenDeviceType.IndexOf("AnyDevice") > -1 && template.ScreenDeviceSize != device.ScreenSize)
												{
													template.ScreenDeviceType = device.DeviceType.ToString();
													template.ScreenDeviceSize = device.ScreenSize;
												}

												if (ResourceManager != null)
												{
													// The resource name comes from the folder's Id,
													// while documents is keyed by the template's Id
													// below.
													IResource resource = ResourceManager.CreateResource(hmiObject.Id.ToString(), ResourceType.Design, null, GetType());
													if (resource != null)
													{
														DocumentView dView;
														try
														{
															dView = new DocumentView(this, template, (IEditFrame)resource);
														}
														catch
														{
															// As for a screen, the half-built editor frame does not stay open.
															resource.Release();
															throw;
														}
														if (dView != null)
														{
															// Unlike an opened screen, the template view is not
															// made iView here; that happens when it is later
															// selected.
															documents.Add(((IHmiObject)template).Id, dView);															
															dView.Visible = true;
															
															//Add window menu service to all designerhosts
															//resource Manager must be refresh 
															this.UserInputResources.UpdateResources(ResourceManager, true);
															IList designerHosts = dView.DesignerHosts;
															if (designerHosts != null)
															{
																foreach (var item in designerHosts)
																{
																	((IScreenSnapin)this).AddMenuCommandService((IServiceContainer)item);
																}
															}
                                                            //update the subsystems options if necessary. (This ensures that for example when the project is first opening the comment preferences are set correctly)
                                                            UpdateOption(dView);
														}
													}
												}
											}
											finally
											{
												Cursor.Current = oldCursor;
											}
                                        }
                                        else
                                        {
                                            doc.Frame.SelectTab();
                                        }

										// The command counts as handled whenever a template
										// exists, whether it was opened or already open.
										eat = true;
									}
								}
							}
						}
					}
						
					// The type comes from the original edited object, not from hmiObject, which
					// may now be the owning screen; this decides which component to select.
					Type tHmiType = ((ObjectEditCommandArgs)args).ObjectToEdit.BaseHmiObject.HmiType;
						
					// if its a screenitem we have to open the owner screen in the editor and select the screenitem
					if (tHmiType == TypeResolver.ScreenItem ||
						tHmiType == TypeResolver.Curve ||
						tHmiType == TypeResolver.XYCurve ||
						tHmiType == TypeResolver.YValueAxis ||
						tHmiType == TypeResolver.TableColumn)
					{
						// A screen item is selected itself. For a curve, axis or column, its
						// Parent, the item that holds it, is selected instead.
						IHmiObject itemToSelect;
						if (tHmiType == TypeResolver.ScreenItem)
						{
							itemToSelect = ((ObjectEditCommandArgs)args).ObjectToEdit.BaseHmiObject;										
						}
						else
						{
							HmiObjectHandle container = ((ObjectEditCommandArgs)args).ObjectToEdit.BaseHmiObject.Parent;
							itemToSelect = container.GetHmiBaseObject(Context);
						}

						// For a navigation button, the first NavigationControl that has a
						// subscreen host is scrolled into view. Its subscreen is then searched for
						// the component whose site holds itemToSelect. The loop stops after that
						// first control whether or not a match was found.
						if (itemToSelect.SubType.ToString() == "Siemens.Welrator.Hmi.Utah.ScreenNavigation.NavigationButton")
						{
							DocumentView doc = documents[hmiObject.Id] as DocumentView;
							if (doc != null)
							{
								if (doc.DesignerHost != null)
								{
									foreach (IComponent selectComponent in doc.DesignerHost.Container.Components)
									{
										// For each navigationcontrol also a navigationnode is created that have also the navigationcontrol type the same way
										IUtahSite parentSite = selectComponent.Site as IUtahSite;
										if (parentSite != null && selectComponent.GetType().Name == "NavigationControl" )
										{
											IProvideSubScreen iNavigationControl = selectComponent as IProvideSubScreen;
											if(iNavigationControl != null && iNavigationControl.SubScreenHost != null)
											{
												IDesignerHost subScreenHost = iNavigationControl.SubScreenHost;											
												doc.ScrollComponentIntoView(selectComponent);
																							
												ISelectionService subScreenSelector = subScreenHost.GetService(typeof(ISelectionService)) as ISelectionService;
												if (subScreenSelector == null)
													break;
												foreach (IComponent subComponent in subScreenHost.Container.Components)
												{
													IUtahSite site = subComponent.Site as IUtahSite;
													if (site != null && site.HmiObject == itemToSelect)
													{
														ICollection selection = new IComponent[] {subComponent};
														subScreenSelector.SetSelectedComponents(selection, SelectionTypes.Replace);
														break;
													}
												}
												break;
											}
										}									
										
									}
								}
							}	
						}
						else
						{
							// hmiObject is the owning screen found in the first part, so its view
							// is looked up here.
							DocumentView doc = documents[hmiObject.Id] as DocumentView;
							if (doc != null)
							{
								if (doc.DesignerHost != null)
								{
									#region focus designerhost
									// Get designerhost of selected screenitem
									IScreenView screenView = doc.DesignerHost.RootComponent as IScreenView;
									if (screenView != null)
									{
										// Check if active designerhost is selected screenitem
										if (screenView.Name != hmiObject.Name)
										{
											// If not, make the selected one active
											IList designerHosts = doc.DesignerHosts;
											if (designerHosts != null)
											{
												IScreenView itemView = null;
                                    
												//Search the right designerhost
												foreach (IDesignerHost designerHost in designerHosts)
												{
													itemView = designerHost.RootComponent as IScreenView;
													if (itemView != null && itemView.Name == hmiObject.Name)
													{
														itemView.Focus();
														itemView.ActivateFrame ();
														break;
													}
												}
											}
										}
									}
									#endregion

									// The component whose site holds itemToSelect is scrolled into
									// view and selected.
									foreach (IComponent selectIComponent in doc.DesignerHost.Container.Components)
									{
										IUtahSite iCompSite = selectIComponent.Site as IUtahSite;
										if (iCompSite != null && iCompSite.HmiObject == itemToSelect)
										{
											IComponent[] components = null;
											IGraphicComponent iComponent = selectIComponent as IGraphicComponent;

											// An item inside a screen module view selects the
											// module component instead of the item.
											if (iComponent != null && iComponent.Parent != null && iComponent.Parent.GetType() == UtahTypeResolver.Resolve(".Modules.ScreenModules.ScreenModuleView", null))
											{
												doc.ScrollComponentIntoView(iComponent.Parent);
												components = new IComponent[] { iComponent.Parent };
											}
											else
											{
												doc.ScrollComponentIntoView(selectIComponent);
												components = new IComponent[] { selectIComponent };
											}

											ISelectionService selector = doc.DesignerHost.GetService(typeof(ISelectionService)) as ISelectionService;
											if (selector == null)
												break;

											selector.SetSelectedComponents(components, SelectionTypes.Replace);
											break;
										}
									}
								}
							}	
						}
					}
					else if (TypeResolver.IsScreen(tHmiType))
					{
						// If its a screen and its open in the HMIEditor then select it in the editor.							
						if (hmiObject != null && documents.ContainsKey(hmiObject.Id))
						{
							DocumentView doc = documents[hmiObject.Id] as DocumentView;
							if (doc != null)
							{
								ISelectionService selector = doc.DesignerHost.GetService(typeof(ISelectionService)) as ISelectionService;
								if (selector != null)
								{
									// List a screen
									foreach (IComponent selectIComponent in doc.DesignerHost.Container.Components)
									{
										IUtahSite iCompSite = selectIComponent.Site as IUtahSite;
										if (iCompSite != null && iCompSite.HmiObject == hmiObject)
										{
											doc.ScrollComponentIntoView(selectIComponent);
                                            IScreenView[] iComps = { selectIComponent as IScreenView };
                                            selector.SetSelectedComponents(iComps, SelectionTypes.Replace); 											
									        break;
										}
									}
								}
							}
						}
                    }
				break;
				// Handles context-menu designer verbs. A numeric CommandID invokes the verb with
				// that ID. For example, "17" runs verb 17 for the menu owner.
				// "<n>.UpdateCommandUI" counts as handled if a verb with ID n exists. A CommandID
				// that converts to 0, or fails to convert, is treated as non-numeric and only the
				// UpdateCommandUI check applies.
				default:
					// check first if this is from ContextMenu
					if (UserInputResources != null && UserInputResources.ContextMenuService != null)
					{
						// When the menu item carries a Guid as its arguments, it is passed on as
						// the owner of the context menu; otherwise Guid.Empty is passed.
						Guid contextMenuOwner = Guid.Empty;
						IMenuItemResource menuItemResource = sender as IMenuItemResource;
						if (menuItemResource != null)
						{
							if (menuItemResource.MenuItemArgs != null && menuItemResource.MenuItemArgs is Guid)
							{
								contextMenuOwner = (Guid)menuItemResource.MenuItemArgs;
							}
						}

						int iCommandID = 0;
						if (Validator.IsInteger(args.CommandID))
						{
							try
							{
								System.Globalization.NumberFormatInfo providerNFI = System.Globalization.NumberFormatInfo.CurrentInfo;
								iCommandID = Convert.ToInt32(args.CommandID, providerNFI);
							}
							catch (Exception ex)
							{
								if (ex is OutOfMemoryException)
									throw;	// let it be catched by more general OOM - handler
								// catch all because this function is called by CommandUI class for all different commands.
								// that is, exception here simply means, that no command to deal with was found!
								ErrorService.AddMessageToLogFile (this, ex);
								// A failed conversion is logged and falls through as a non-numeric
								// command.
								iCommandID = 0;
							}
						}
                        if (iCommandID != 0)
                        {
                            eat = UserInputResources.ContextMenuService.GlobalInvokeForUtahDesignerVerbs(contextMenuOwner, iCommandID);
                        }
                        else if (args.CommandID.EndsWith(".UpdateCommandUI"))
                        {
                            // The suffix is stripped and the rest parsed with the current number
                            // format, the same format used for numeric command IDs above.
                            string id = args.CommandID.Replace(".UpdateCommandUI", "");
                            if (Validator.IsNumber(id))
                            {
                                System.Globalization.NumberFormatInfo providerNFI = System.Globalization.NumberFormatInfo.CurrentInfo;
                                foreach (DesignerVerb verb in UserInputResources.ContextMenuService.Verbs)
                                {
                                    if (verb.CommandID.ID == int.Parse(id, providerNFI))
                                    {
                                        eat = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
					break;
			}             
			return eat;
		}
        #endregion // ICommandTarget Interface

        #region IUpdateScreenOptions

        /// <summary>
        /// Pushes current option values into every open view, from a snapshot of documents.
        /// </summary>
        void IUpdateScreenOptions.UpdateOptions()
        {
            if (documents != null && documents.Count > 0)
            {
                IView[] views = new IView[this.documents.Count];
                documents.Values.CopyTo(views, 0);

                foreach (IView view in views)
                {
                    UpdateOption(view);
                }
            }
        }

        /// <summary>
        /// Only views whose control is a DeviceBase are updated. Both the main designer host
        /// control and the overview host control are checked, and each root screen view that exists
        /// has UpdateOptions called.
        /// </summary>
        private void UpdateOption(IView v)
        {
            if (v.Control != null && v.Control is DeviceBase)
            {
                if (((DeviceBase)v.Control).DesHostCtrl != null && ((DesignerHostCtl)((DeviceBase)v.Control).DesHostCtrl).DesignerHost != null)
                {
                    IScreenView screenView = (IScreenView)((DesignerHostCtl)((DeviceBase)v.Control).DesHostCtrl).DesignerHost.RootComponent;
                    if (screenView != null)
                    {
                        screenView.UpdateOptions();
                    }
                }
                if (((DeviceBase)v.Control).DesHostCtrlOverview != null && ((DesignerHostCtl)((DeviceBase)v.Control).DesHostCtrlOverview).DesignerHost != null)
                {
                    IScreenView screenView = (IScreenView)((DesignerHostCtl)((DeviceBase)v.Control).DesHostCtrlOverview).DesignerHost.RootComponent;
                    if (screenView != null)
                    {
                        screenView.UpdateOptions();
                    }
                }
            }
        }
        #endregion // IUpdateScreenOptions

        
        #region IScreenSnapin

        /// <summary>
        /// Adds the context menu service only when the host has no IMenuCommandService yet and the
        /// service exists. The true argument promotes it to parent containers, as
        /// IServiceContainer.AddService defines.
        /// </summary>
        void IScreenSnapin.AddMenuCommandService(IServiceContainer designerHost)
        {
            if (designerHost != null && designerHost.GetService(typeof(IMenuCommandService)) == null && (UserInputResources != null && UserInputResources.ContextMenuService != null))
                designerHost.AddService(typeof(IMenuCommandService), UserInputResources.ContextMenuService, true);
        }

        void IScreenSnapin.AskUserWhenDragDroppingOnScreen()
        {
            if (UserInputResources != null)
            {
                UserInputResources.AskUserWhenDragDroppingOnScreen();
            }
        }

        /// <summary>
        /// EditFrame which has IScreenView child control displayed on top now.
        /// </summary>
        IEditFrame IScreenSnapin.GetTopFrameWithScreen()
        {
            // Returns null unless the focused view belongs to this snap-in or to a subsystem it
            // tracks. In that case the focused view itself is returned if it is an edit frame,
            // otherwise the frame of its DocumentView.
            IEditFrame topFrameWithScreen = null;
            IGlobalFocusService focusService = Context.GetService(typeof(IGlobalFocusService)) as IGlobalFocusService;

            if (focusService != null && focusService.ActiveView != null && focusService.ActiveView.SnapIn != null)
            {
                if (focusService.ActiveView.SnapIn == this || (UserInputResources != null && UserInputResources.IsInterestedSubsystem(focusService.ActiveView.SnapIn.GetType())))
                {
                    IEditFrame frame = focusService.ActiveView as IEditFrame;
                    if (frame != null)
                        topFrameWithScreen = frame;
                    else
                        topFrameWithScreen = ((DocumentView)focusService.ActiveView).Frame;
                }
            }
            return topFrameWithScreen;
        }

        /// <summary>
        /// Lets get the Point x, y where the Context Menu was opend in View
        /// </summary>
        Point IScreenSnapin.GetPositionOfContextMenu()
        {
            // Point.Empty means no context menu service exists to report a position.
            Point pos = Point.Empty;
            if (UserInputResources != null && UserInputResources.ContextMenuService != null)
            {
                pos = UserInputResources.ContextMenuService.Loc;
            }
            return pos;
        }

        /// <summary>
        /// With this API all the open screen - composites will the returned instances of 
        /// all GraphX.Design.Services.IScreenView.
        /// </summary>
        List<IScreenView> IScreenSnapin.GetAllScreenViewsInOpenedFrames()
        {
            // Views without a designer host, or whose root is not an IScreenView, are left out.
            List<IScreenView> screenViews = new List<IScreenView>();
            foreach (DocumentView view in documents.Values)
            {
                IScreenView screenView = view.DesignerHost?.RootComponent as IScreenView;
                if (screenView != null)
                {
                    screenViews.Add(screenView);
                }                
            }
            return screenViews;
        }
        #endregion // IScreenSnapin

        #region Utilities
        /// <summary>
        /// Walks the screen manager's replaced-screen list. A replaced template or overview closes
        /// every frame of its device and stops the walk; any other screen closes just its own
        /// frame. For example, with [A, template, B], A's frame closes, then all frames of the
        /// template's device, and B is not visited. The list is cleared afterwards in every case.
        /// </summary>
        private void CloseReplacedScreens()
		{
			IManagerHost host = Context.GetService(typeof(IManagerHost)) as IManagerHost;
			if (host != null)
			{
				ScreenManager screenManager = host[TypeResolver.Screen] as ScreenManager;
				if (screenManager != null)
				{
					IList replacedScreensList = screenManager.ReplacedScreenHandles;                    
					if (replacedScreensList != null)
					{
						for (int i = 0; i < replacedScreensList.Count; i++)
						{
							HmiObjectHandle handle = (HmiObjectHandle)replacedScreensList[i];
							if (handle != HmiObjectHandle.Empty)
							{								
								HmiScreen screen = screenManager.GetHmiObject(handle.Id, true) as HmiScreen;
								if (screen != null)
								{
									if (screen.IsTemplate || screen.IsOverView)
									{
										CloseEditFrame(screen.Device as IHmiDevice);
                                        break;
									}
                                   
									CloseEditFrame((IHmiScreen)screen);
                                   
								}
							}
						}
					}
					screenManager.ClearReplacedScreenHandleList();
				}
			}
		}

		/// <summary>
		/// Closes all frames of the device that owns the first open screen, then returns, so only
		/// that device's frames are closed in one call. If reading that screen's device throws, the
		/// error is ignored and the next entry is tried.
		/// </summary>
		private void CloseAllScreens()
		{
			foreach (DictionaryEntry entry in documents)
			{
				DocumentView doc = entry.Value as DocumentView;
				if (doc != null)
				{
					try
					{
						IHmiDevice device = ((HmiScreen)doc.Screen).Device as IHmiDevice;
						CloseEditFrame(device);
						return;
					}
					catch
					{	// Don't repeat error handling for all device loops
					}
				}
			}
		}

		/// <summary>
		/// Matches by reference to the screen object and closes each matching view's frame, working
		/// from a snapshot.
		/// </summary>
		private void CloseEditFrame(IHmiScreen screen)
		{
			DocumentView[] documentViews = new DocumentView[documents.Count];
			documents.Values.CopyTo(documentViews, 0);

			foreach (DocumentView doc in documentViews)
			{
				if (doc.Screen != null && doc.Screen == screen)
				{
					IEditFrame frame = doc.Frame;
					if (frame != null)
						frame.CloseEditFrame(doc.Frame as IView);
				}
			}
		}

		/// <summary>
		/// Closes every open view whose screen belongs to the given device, compared by reference.
		/// Views without a screen are skipped.
		/// </summary>
		private void CloseEditFrame(IHmiDevice device)
		{
			DocumentView[] views = new DocumentView[documents.Count];
			documents.Values.CopyTo(views, 0);

			IHmiDevice hmiDevice = null;
			foreach (DocumentView doc in views)
			{
				if (doc.Screen != null)
				{
					hmiDevice = ((HmiScreen)doc.Screen).Device as IHmiDevice;
					if (hmiDevice != null && hmiDevice == device)
					{
						IEditFrame frame = doc.Frame;
						if (frame != null)
							frame.CloseEditFrame(doc.Frame as IView);
					}
				}
			}
		}

		///<summary>
		/// Test if copied objects are screenitems
		///</summary>
		private bool TestIfScreenItem()
		{
			// Returns true only when the project merger can attach to the clipboard and one of the
			// clipboard's root objects is a screen item. A missing service, merger or root list
			// gives false.
			bool eatCommand = false;
			IFormatterService formatterService = Context.GetService(typeof(IFormatterService)) as IFormatterService;
			if (formatterService != null)
			{
				IProjectMerger projMerger = formatterService.GetProjectMerger(Context);
				if (projMerger != null && projMerger.AttachToClipboard() == true)
				{
					IList serializeRootObjects = projMerger.GetRootObjects();
					if (serializeRootObjects != null && serializeRootObjects.Count > 0)
					{
						foreach (HmiObjectHandle handle in serializeRootObjects)
						{
							if (TypeResolver.IsScreenItem(handle.HmiType))
							{
								eatCommand = true;
								break;
							}						
                        }
					}
				}
			}
			return eatCommand;
		}

		/// <summary>
		/// Returns true when any of three things differs from what the screen has stored: the size,
		/// the control's type name, or the device type string. When the device control reports a
		/// size different from the stored ScreenDeviceSize, that size replaces the device's. For
		/// example, stored 800x480 against 1024x600 gives true. An empty type name, when no type
		/// info exists, never matches a control type name, so it also gives true.
		/// </summary>
		public bool deviceChangeNeeded(DocumentView doc)
		{
			bool ret = false;

			IHmiDevice screenDevice = ((IHmiObject)doc.Screen).Device.BaseHmiObject as IHmiDevice;
			Size devSize = screenDevice.ScreenSize;
			Size screenSize = (Size)((IPropertyTable)doc.Screen)["ScreenDeviceSize"];
			DeviceBase deviceView = ((IView)doc).Control as DeviceBase;

			if (deviceView != null)
			{
				DisplayDeviceInfo screenInfo = deviceView.GetInfoStruct();

				if (screenInfo.devSize != screenSize)
					devSize = screenInfo.devSize;
			}

			if (devSize != screenSize)
				ret = true;

			string deviceTypeName = string.Empty;
			IDeviceTypeInfo infoDevice = screenDevice.GetDeviceTypeInfo();
			if (infoDevice != null)
				deviceTypeName = infoDevice.InternalVersionAndName;

			if (deviceTypeName != ((IView)doc).Control.GetType().Name)
				ret = true;

			if (screenDevice.DeviceType.ToString() != doc.Screen.ScreenDeviceType)
				ret = true;

			return ret;
		}
		#endregion // Utilities
        #region Properties
        /// <summary>
        /// The main project from the Project manager, or null when there is no ManagerHost or that
        /// manager is not an IProjectManager. Paste stays disabled while this is null.
        /// </summary>
        private IHmiProject MainProject
            {
                get
                {
                    if (this.ManagerHost != null)
                    {
                        IProjectManager project = this.ManagerHost[TypeResolver.Project] as IProjectManager;
                        if (project != null)
                            return project.GetMainProject() as IHmiProject;
                    }
                    return null;
                }
            }
			#endregion
		#endregion // Overrides
	}
}
