using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Siemens.Welrator.Hmi.Utah.GraphX
{
    /// <summary>Class SpecialSelectionService</summary>
    public class SpecialSelectionService : ISelectionService, IDisposable
    {
        private IDesignerHost activeHost;

        private ISelectionService activeSelectionService;

        private IDesignerEventService designerEventService;

        private IList designerHosts;

        /// <summary>Initializes a new instance of the <see cref="T:Siemens.Welrator.Hmi.Utah.GraphX.SpecialSelectionService" /> class.</summary>
        /// <param name="des">The DesignerEventService.</param>
        /// <param name="activeHost">The IDesignerHost.</param>
        /// <param name="designerHosts">The IList of DesignerHosts.</param>
        /// <exception cref="T:System.ArgumentNullException">neither of them should be null</exception>
        public SpecialSelectionService(IDesignerEventService des, IDesignerHost activeHost, IList designerHosts)
        {
            if (des == null || activeHost == null)
            {
                throw new ArgumentNullException("DesignerEventService , IDesignerHost", "neither of them should be null");
            }

            this.designerHosts = designerHosts;
            this.activeHost = activeHost;
            designerEventService = des;
            // This handler is removed again in Dispose. Without that, the event service would keep
            // this object alive and keep retargeting it.
            designerEventService.ActiveDesignerChanged += new ActiveDesignerEventHandler(this.OnUnderlyingDesignerHostChanged);
            // The first selection service comes from the starting host. If that host offers none,
            // queries return their empty defaults until a later switch finds one.
            this.ChangeActiveSelectionService(activeHost.GetService(typeof(ISelectionService)) as ISelectionService);
        }

        /// <summary>Gets the primary selection.</summary>
        /// <value>The primary selection.</value>
        object ISelectionService.PrimarySelection
        {
            get
            {
                // With no active selection service there is no primary selection, so null is
                // returned.
                return this.activeSelectionService?.PrimarySelection;
            }
        }

        /// <summary>Gets the selection count.</summary>
        /// <value>The selection count.</value>
        int ISelectionService.SelectionCount
        {
            get
            {
                // A missing selection service counts as zero selected components.
                return this.activeSelectionService?.SelectionCount ?? 0;
            }
        }

        /// <summary>Event for SelectionChanged</summary>
        public event EventHandler SelectionChanged;

        /// <summary>Event for SelectionChanging</summary>
        public event EventHandler SelectionChanging;

        /// <summary>Establishes whether the component is selected.</summary>
        /// <param name="component">The component.</param>
        /// <returns><c>true</c> if [is component selected] [the specified component]; otherwise, <c>false</c>.</returns>
        bool ISelectionService.GetComponentSelected(object component)
        {
            // A missing selection service means no component counts as selected.
            return this.activeSelectionService?.GetComponentSelected(component) ?? false;
        }

        /// <summary>Gets the selections.</summary>
        /// <returns>ICollection</returns>
        ICollection ISelectionService.GetSelectedComponents()
        {
            // This returns null rather than an empty collection when there is no active selection
            // service.
            return this.activeSelectionService?.GetSelectedComponents();
        }

        /// <summary>Sets the selected.</summary>
        /// <param name="components">The components.</param>
        void ISelectionService.SetSelectedComponents(ICollection components)
        {
            ((ISelectionService)this).SetSelectedComponents(components, SelectionTypes.Click);
        }

        /// <summary>Sets the selection service for the underlying  designer.</summary>
        /// <param name="components">The components to be selected</param>
        /// <param name="selectionType">The SelectionType.</param>
        void ISelectionService.SetSelectedComponents(ICollection components, SelectionTypes selectionType)
        {
            // With no active selection service the request is dropped without error.
            if (this.activeSelectionService != null)
            {
                this.activeSelectionService.SetSelectedComponents(components, selectionType);
            }
        }

        /// <summary>Methods the OnSelectionChanged for the active SS.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // The event is raised again with this object as sender. Listeners then see the shared
            // service and not the service of whichever host fired it.
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>Methods the OnSelectionChanging for the active SS.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnSelectionChanging(object sender, EventArgs e)
        {
            if (this.SelectionChanging != null)
            {
                this.SelectionChanging(this, new EventArgs());
            }
        }

        /// <summary>Ons the underlying designer host changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ActiveDesignerEventArgs">ActiveDesignerEventArgs</see> instance containing the event data.</param>
        private void OnUnderlyingDesignerHostChanged(object sender, ActiveDesignerEventArgs e)
        {
            // Notifications that name the same designer on both sides are ignored.
            if (e.OldDesigner != e.NewDesigner)
            {
                IDesignerHost newHost = e.NewDesigner?.GetService(typeof(IDesignerHost)) as IDesignerHost;
                // Only hosts in the shared list are followed, and a switch to the current host is
                // skipped. A repeat switch would otherwise clear that host's selection.
                if (newHost != null && this.designerHosts.Contains(newHost) && this.activeHost != newHost)
                {
                    this.activeHost = newHost;
                    if (this.activeHost != null)
                    {
                        // A host can be active without offering a selection service. In that case
                        // the previous selection service stays wired even though activeHost has
                        // moved on.
                        ISelectionService newSelectionService = this.activeHost.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (newSelectionService != null)
                        {
                            this.ChangeActiveSelectionService(newSelectionService);
                        }
                    }
                }
            }
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        void IDisposable.Dispose()
        {
            // Dispose detaches from the selection service that is current at that time. Earlier
            // services were already detached at each switch.
            if (this.activeSelectionService != null)
            {
                this.activeSelectionService.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
                this.activeSelectionService.SelectionChanging -= new EventHandler(this.OnSelectionChanging);
            }

            // After this no further switches are followed.
            this.designerEventService.ActiveDesignerChanged -= new ActiveDesignerEventHandler(this.OnUnderlyingDesignerHostChanged);
        }

        /// <summary>Changes the active selection service.</summary>
        /// <param name="newSs">The newSS.</param>
        private void ChangeActiveSelectionService(ISelectionService newSs)
        {
            // Raise pre event
            this.SelectionChanging?.Invoke(this, EventArgs.Empty);

            // remove prev subscriptions
            if (this.activeSelectionService != null)
            {
                // The outgoing selection is cleared while its events are still subscribed. The
                // resulting change notifications therefore still reach this object's listeners
                // before the link is cut.
                this.activeSelectionService.SetSelectedComponents(new Component[0], SelectionTypes.Replace);

                this.activeSelectionService.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
                this.activeSelectionService.SelectionChanging -= new EventHandler(this.OnSelectionChanging);
            }

            // set new selection service
            this.activeSelectionService = newSs;
            if (this.activeSelectionService != null)
            {
                // subcribe for events
                this.activeSelectionService.SelectionChanged += new EventHandler(this.OnSelectionChanged);
                // Both events are subscribed only on the current service. Every earlier service
                // was unsubscribed above, so no notification arrives twice.
                this.activeSelectionService.SelectionChanging += new EventHandler(this.OnSelectionChanging);
            }

            // Raise post event
            this.SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
