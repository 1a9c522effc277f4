/*
 * Checks how open screen views follow host events. Renames and a culture change retitle their
 * pages, and deleting a screen or closing the project closes views. Page selection moves TopScreen
 * and the active designer, while closing a view or detaching the snap-in removes its event
 * handlers and disposes what it made. Each test opens screens through TestHost, raises the event
 * through the model, window or context, then checks the pages, the snap-in's Documents and the
 * context's event target counts.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXManager;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    public class HostEventTests
    {
        [Fact]
        public void RenameAndLanguageChangeRetitleOpenPages()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(host.Sample.Start);
                // Only Start is open, so renaming Details checks that renaming a screen without a
                // page adds no page.
                host.Sample.Start.Rename("Main");
                host.Sample.Details.Rename("More");
                Assert.Equal("Main", ((EditFrame)view.Frame).Text);
                Assert.Single(host.Pages.TabPages);

                // The UI culture is saved first and put back in finally, so a failing assert does
                // not leave de-DE on the thread for later tests.
                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                host.Sample.Start.SetLocalizedName("de-DE", "Anfang");
                try
                {
                    // After the culture change the page shows the name localized for de-DE.
                    host.Context.ChangeCulture(new CultureInfo("de-DE"));
                    Assert.Equal("Anfang", ((EditFrame)view.Frame).Text);
                }
                finally
                {
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
            }
        }

        [Fact]
        public void DeletingAnOpenScreenClosesItsView()
        {
            using (var host = new TestHost())
            {
                host.Open(host.Sample.Details);
                host.Open(host.Sample.Start);
                // Deleting the open Start closes its document and page, leaving Details as the
                // only page.
                host.Sample.Start.Delete();
                Assert.False(host.SnapIn.Documents.ContainsKey(host.Sample.Start.Id));
                Assert.Equal("Details", Assert.Single(host.Pages.TabPages.Cast<TabPage>()).Text);
            }
        }

        [Fact]
        public void SelectingAPageSwitchesTheTopScreen()
        {
            using (var host = new TestHost())
            {
                var details = host.Open(host.Sample.Details);
                var start = host.Open(host.Sample.Start);
                // The softkey is selected and area zooming started on Start so the page switch
                // below can be seen to act on both.
                var softkey = start.DesignerHost.Container.Components.Cast<IComponent>().Single(c => (c.Site as IUtahSite)?.HmiObject == host.Sample.Softkey);
                ((ISelectionService)start.DesignerHost.GetService(typeof(ISelectionService))).SetSelectedComponents(new[] { softkey });
                ((IZooming)start).StartAreaZooming();
                var designers = (IDesignerEventService)host.Context.GetService(typeof(IDesignerEventService));

                // Selecting the Details page makes it the top screen, shows it and makes its
                // designer active. The test also expects Start's selected softkey to be deleted
                // from the model and from Start's designer, and its zoom overlay to end.
                host.Pages.SelectedTab = (TabPage)details.Frame;
                Assert.Same(details, host.SnapIn.TopScreen);
                Assert.True(((IView)details).Control.Visible);
                Assert.Same(details.DesignerHost, designers.ActiveDesigner);
                Assert.True(host.Sample.Softkey.Deleted);
                Assert.DoesNotContain(softkey, start.DesignerHost.Container.Components.Cast<IComponent>());
                Assert.False(TestHost.DeviceView(start).ZoomOverlayActive);

                // Creating a resource of ProjectSnapIn type is expected to clear TopScreen, and
                // selecting Details again brings it back.
                var other = (TabPage)host.Context.Window.CreateResource("tree", ResourceType.Design, null, typeof(ProjectSnapIn));
                Assert.Null(host.SnapIn.TopScreen);
                host.Pages.SelectedTab = (TabPage)details.Frame;
                Assert.Same(details, host.SnapIn.TopScreen);

                // With no page selected, both TopScreen and the private iView field are null.
                host.Pages.SelectedIndex = -1;
                Assert.Null(host.SnapIn.TopScreen);
                Assert.Null(TestHost.Field(host.SnapIn, "iView"));
            }
        }

        [Fact]
        public void ProjectClosedClosesEveryScreen()
        {
            using (var host = new TestHost())
            {
                host.Open(host.Sample.Start);
                host.Open(host.Sample.Details);
                // Opening screens sets the static OverviewUndoContext; closing the project clears
                // it along with every document, every page and the snap-in's UserInputResources.
                Assert.NotNull(DeviceBase.OverviewUndoContext);
                host.Sample.Project.Close();
                Assert.Equal(0, host.SnapIn.Documents.Count);
                Assert.Equal(0, host.Pages.TabCount);
                Assert.Null(TestHost.Field(host.SnapIn, "UserInputResources"));
                Assert.Null(DeviceBase.OverviewUndoContext);
            }
        }

        [Fact]
        public void ClosingAViewUnhooksAndReleasesIt()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(host.Sample.Start);
                DeviceBase device = TestHost.DeviceView(view);
                var starter = device.Parent.Controls.OfType<PanningStarter>().Single();
                // One handler for GlobalSelectionChanged is registered while the view is open.
                Assert.Equal(1, host.Context.Events["GlobalSelectionChanged"].Targets.Count);

                // Close returns true and undoes what opening did: the GlobalSelectionChanged and
                // CultureChanged handlers, the device view, the starter's help registration, the
                // page and the Documents entry.
                Assert.True(((IView)view).Close());
                Assert.Equal(0, host.Context.Events["GlobalSelectionChanged"].Targets.Count);
                Assert.Equal(0, host.Context.Events["CultureChanged"].Targets.Count);
                Assert.True(device.IsDisposed);
                Assert.False(host.Context.Help.IsRegistered(starter));
                Assert.Equal(0, host.Pages.TabCount);
                Assert.False(host.SnapIn.Documents.ContainsKey(host.Sample.Start.Id));
                // A second Close of the same view also returns true.
                Assert.True(((IView)view).Close());
            }
        }

        [Fact]
        public void DetachDisposesTheSnapIn()
        {
            using (var host = new TestHost())
            {
                DeviceBase device = TestHost.DeviceView(host.Open(host.Sample.Start));
                Assert.Equal(1, ScreenTemplateCacheManager.Count);
                // Detach(false) removes the snap-in's handlers from each listed host event and
                // from the context selection's SelectionChanging. It also disposes the open device
                // views, sets Documents to null and empties the template cache.
                host.SnapIn.Detach(false);
                foreach (string name in new[] { "ObjectRenamed", "ObjectDeleted", "ProjectClosed", "DeviceSizeChanged", "ViewSelectedEvent" })
                    Assert.Equal(0, host.Context.Events[name].Targets.Count);
                Assert.Null(TestHost.Field(host.Context.Selection, "SelectionChanging"));
                Assert.True(device.IsDisposed);
                Assert.Null(host.SnapIn.Documents);
                Assert.Equal(0, ScreenTemplateCacheManager.Count);
                // The using block's Dispose calls Detach again after this, so the test passes only
                // if a second detach does not throw.
                host.SnapIn.Dispose();
            }
        }
    }
}
