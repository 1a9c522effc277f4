using System;
using System.Collections;
using System.ComponentModel.Design;

namespace Siemens.Welrator.Hmi.Utah.GraphX
{
    /// <summary>Class SpecialServiceProvider.</summary>
    public class SpecialServiceProvider : IServiceProvider, IDisposable
    {
        private SpecialSelectionService selectionService = null;

        private IDesignerHost activeHost = null;

        private IDesignerEventService designerEventService = null;

        private IList designerHosts = null;

        /// <summary>Initializes a new instance of the <see cref="T:Siemens.Welrator.Hmi.Utah.GraphX.SpecialServiceProvider"> SpecialServiceProvider</see> class.</summary>
        /// <param name="des">The IDesignerEventService.</param>
        /// <param name="activeHost">The IDesignerHost.</param>
        /// <param name="designerHosts">The designerHosts.</param>
        /// <exception cref="T:System.ArgumentNullException">neither of them should be null</exception>
        public SpecialServiceProvider(IDesignerEventService des, IDesignerHost activeHost, IList designerHosts)
        {
            if (des == null || activeHost == null)
            {
                throw new ArgumentNullException("DesignerEventService , IDesignerHost", "neither of them should be null");
            }

            this.designerHosts = designerHosts;
            this.designerEventService = des;
            this.activeHost = activeHost;
            // The selection service subscribes to the same ActiveDesignerChanged event on its own.
            // It tracks switches independently of this provider's activeHost.
            this.selectionService = new SpecialSelectionService(des, activeHost, this.designerHosts);
            // This handler is added after the selection service's handler, so for the same switch
            // it may run second.
            this.designerEventService.ActiveDesignerChanged += new ActiveDesignerEventHandler(this.OnActiveDesignerChanged);
        }

        /// <summary>Gets the designer hosts.</summary>
        /// <value>The designer hosts.</value>
        public IList DesignerHosts
        {
            get
            {
                return this.designerHosts;
            }
        }

        /// <summary>Gets the service object of the specified type.</summary>
        /// <param name="t">An object that specifies the type of service object to get.</param>
        /// <returns>A service object of type <paramref name="t" />.-or- null if there is no service object of type <paramref name="t" /></returns>
        object IServiceProvider.GetService(Type t)
        {
            if (t == typeof(ISelectionService))
            {
                // Callers always get the same shared selection object. A reference they keep stays
                // valid across host switches.
                return this.selectionService;
            }

            // Every other service is looked up on the host that is active at call time. A result
            // taken before a switch still belongs to the old host.
            return this.activeHost.GetService(t);
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        void IDisposable.Dispose()
        {
            // Dispose unsubscribes first and then disposes the shared selection service, which
            // removes its own subscriptions.
            this.designerEventService.ActiveDesignerChanged -= new ActiveDesignerEventHandler(this.OnActiveDesignerChanged);
            ((IDisposable)this.selectionService)?.Dispose();
        }

        /// <summary>Ons the active designer changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ActiveDesignerEventArgs">ActiveDesignerEventArgs</see> instance containing the event data.</param>
        private void OnActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
        {
            IDesignerHost newHost = e.NewDesigner?.GetService(typeof(IDesignerHost)) as IDesignerHost;
            // Hosts outside the shared list are ignored. A host is adopted here even when it
            // offers no selection service, while the selection service would keep its old one.
            if (newHost != null && this.designerHosts.Contains(newHost))
            {
                this.activeHost = newHost;
            }
        }
    }
}
