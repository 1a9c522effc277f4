/*
 * Checks opening screens with the object-edit command. A normal screen gets one page holding a
 * device view and its designers, and editing it again reuses that page. Deleted and internal dummy
 * screens are refused, and a screen whose device view cannot be created is reported and leaves
 * nothing open.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Example;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.Model;
using Siemens.Welrator.Hmi.Utah.SystemDiagnosis;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    public class OpenScreenTests
    {
        [Fact]
        public void ObjectEditOpensOnePageWithTheScreensItems()
        {
            using (var host = new TestHost())
            {
                // Edit returns whether the snap-in took the command, and the page title is the
                // screen name.
                Assert.True(host.Edit(host.Sample.Start));
                var page = (EditFrame)Assert.Single(host.Pages.TabPages.Cast<EditFrame>());
                Assert.Equal("Start", page.Text);
                var view = (DocumentView)host.SnapIn.Documents[host.Sample.Start.Id];
                Assert.Same(view, host.SnapIn.TopScreen);
                Assert.Same(view, page.AssociatedView);
                // Start's device view is of class Pclite_V1 and sits directly on the page.
                Assert.Equal("Pclite_V1", TestHost.DeviceView(view).GetType().Name);
                Assert.Same(page, TestHost.DeviceView(view).Parent);
                Assert.Contains(view.DesignerHost.Container.Components.Cast<IComponent>(), c => (c.Site as IUtahSite)?.HmiObject == host.Sample.Motor);
                // The context menu service is read by reflection from the backing field of
                // ContextMenuService on UserInputResources, and both designers of the view carry
                // that same instance as IMenuCommandService.
                object menuService = TestHost.Field(TestHost.Field(host.SnapIn, "UserInputResources"), "<ContextMenuService>k__BackingField");
                Assert.Equal(2, view.DesignerHosts.Count);
                foreach (IDesignerHost designer in view.DesignerHosts)
                    Assert.Same(menuService, designer.GetService(typeof(IMenuCommandService)));

                // With no page selected, editing Start again selects its existing page instead of
                // opening a second one.
                host.Pages.SelectedIndex = -1;
                Assert.True(host.Edit(host.Sample.Start));
                Assert.Single(host.Pages.TabPages);
                Assert.Same(page, host.Pages.SelectedTab);
            }
        }

        [Fact]
        public void DeletedAndDummyScreensAreNotOpened()
        {
            using (var host = new TestHost())
            {
                var deleted = new HmiScreen(host.Sample.Device, "Old");
                deleted.Delete();
                // A deleted screen is refused, so Edit returns false.
                Assert.False(host.Edit(deleted));

                // An internal, undeletable screen with this name is also refused, and the test
                // expects the screen to end up deleted.
                var dummy = new HmiScreen(host.Sample.Device, "Internal_dummyScreen") { Internal = true, Undeletable = true };
                Assert.False(host.Edit(dummy));
                Assert.True(dummy.Deleted);
                Assert.Equal(0, host.Pages.TabCount);
                Assert.Equal(0, host.SnapIn.Documents.Count);
            }
        }

        private class UnknownPanel { }

        [Fact]
        public void ScreenWhoseDeviceViewCantBeCreatedIsReportedAndReleased()
        {
            string directory = Environment.CurrentDirectory;
            using (var host = new TestHost())
            {
                // UnknownPanel is registered under a view class name for which no device view can
                // be built.
                host.Context.DeviceTypes.Register(typeof(UnknownPanel), "Missing_V9");
                var device = new HmiDevice(host.Sample.Project, "HMI_2", typeof(UnknownPanel), new System.Drawing.Size(640, 480));
                var screen = new HmiScreen(device, "Lost");
                ErrorService.Messages.Clear();
                // The current directory is moved to the temp folder during Edit and restored in
                // finally, so later tests see the original directory.
                Environment.CurrentDirectory = Path.GetTempPath();
                try
                {
                    // Edit lets the failure through with this message.
                    var e = Assert.Throws<Exception>(() => host.Edit(screen));
                    Assert.Equal("Cannot create an instance of the device", e.Message);
                }
                finally
                {
                    Environment.CurrentDirectory = directory;
                }
                // The failure is reported both as a loading error and as a log entry, and no page,
                // window resource or document is left for the screen.
                Assert.Contains("Error LoadingScreen: Lost", ErrorService.Messages);
                Assert.Contains(ErrorService.Messages, m => m.StartsWith("Logged: Failed to open screen Lost"));
                Assert.Equal(0, host.Pages.TabCount);
                Assert.Null(host.Context.Window.GetResource(screen.Id.ToString(), typeof(ScreenSnapIn)));
                Assert.False(host.SnapIn.Documents.ContainsKey(screen.Id));
            }
        }
    }
}
