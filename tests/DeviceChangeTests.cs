/*
 * Checks how the screen editor reacts when the device behind its open screens changes. A new
 * screen size rebuilds that device's open device views, and a new device type closes the screens
 * the type cannot take. An AnyDevice ignores changes outside an import, and deviceChangeNeeded
 * compares an open view with its screen's stored size and type and with the registered view class.
 * Each test builds a TestHost, opens screens through it, changes the model, then checks the
 * snap-in's Documents, the device views and the screens' stored device data.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.DeviceTypes;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXManager;
using Siemens.Welrator.Hmi.Utah.Model;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    public class DeviceChangeTests
    {
        [Fact]
        public void NewDeviceSizeRebuildsTheOpenScreensOfThatDevice()
        {
            using (var host = new TestHost())
            {
                // A second device with its own template and open screen shows that a size change
                // on the sample device leaves other devices' views alone.
                var otherDevice = new HmiDevice(host.Sample.Project, "HMI_2", typeof(PanelPc), new Size(640, 480));
                new HmiScreen(otherDevice, "Template_2", isTemplate: true);
                var other = host.Open(new HmiScreen(otherDevice, "Other"));
                DeviceBase otherDeviceView = TestHost.DeviceView(other);
                host.Open(host.Sample.Overview);
                var details = host.Open(host.Sample.Details);
                // Start is opened last, so its page is on top; Details stays open on a hidden
                // page.
                var start = host.Open(host.Sample.Start);
                ((IZooming)start).ZoomFactor = 1.5f;
                // The old views, the zoom and the search count are kept to show that the rebuilt
                // Start view replaces its device view but keeps its zoom and its searchable items.
                DeviceBase oldStart = TestHost.DeviceView(start), oldDetails = TestHost.DeviceView(details);
                int searchable = ((IFindReplaceGeneral)start).TotalObjectCount;
                Assert.Equal(2, ScreenTemplateCacheManager.Count);

                host.Sample.Device.ScreenSize = new Size(800, 600);
                // Pump lets the window messages queued by the size change be handled before the
                // checks.
                TestHost.Pump();

                // The Overview document is expected to be closed, not rebuilt, while both that
                // screen and the template get the new stored size.
                Assert.False(host.SnapIn.Documents.ContainsKey(host.Sample.Overview.Id));
                Assert.Equal(new Size(800, 600), host.Sample.Overview.ScreenDeviceSize);
                Assert.Equal(new Size(800, 600), host.Sample.Template.ScreenDeviceSize);
                // The template cache drops from two entries to one.
                Assert.Equal(1, ScreenTemplateCacheManager.Count);
                DeviceBase rebuilt = TestHost.DeviceView(start);
                Assert.NotSame(oldStart, rebuilt);
                Assert.True(oldStart.IsDisposed);
                Assert.Equal(new Size(800, 600), rebuilt.GetInfoStruct().devSize);
                Assert.Equal(1.5f, ((IZooming)start).ZoomFactor);
                // The designer control is the device size times the kept zoom: 800 × 1.5 = 1200
                // and 600 × 1.5 = 900.
                Assert.Equal(new Size(1200, 900), rebuilt.DesHostCtrl.Size);
                // The rebuilt designers get the menu command service again, and the panning
                // starter is shown and registered for help again.
                foreach (IDesignerHost designer in start.DesignerHosts)
                    Assert.NotNull(designer.GetService(typeof(IMenuCommandService)));
                var starter = rebuilt.Parent.Controls.OfType<PanningStarter>().Single();
                Assert.True(starter.Visible);
                Assert.True(host.Context.Help.IsRegistered(starter));
                Assert.Equal(searchable, ((IFindReplaceGeneral)start).TotalObjectCount);

                // Details is on a hidden page, so it still has its old view; the view is rebuilt
                // only when its page is selected.
                Assert.Same(oldDetails, TestHost.DeviceView(details));
                host.Pages.SelectedTab = (TabPage)details.Frame;
                Assert.NotSame(oldDetails, TestHost.DeviceView(details));
                Assert.Equal(new Size(800, 600), TestHost.DeviceView(details).GetInfoStruct().devSize);
                // The screen of the second device keeps its view throughout.
                Assert.Same(otherDeviceView, TestHost.DeviceView(other));
            }
        }

        [Fact]
        public void NewDeviceTypeClosesScreensItDoesNotTake()
        {
            using (var host = new TestHost())
            {
                var popup = new HmiPopupScreen(host.Sample.Device, "Popup");
                host.Open(popup);
                var start = host.Open(host.Sample.Start);
                // No Pump follows, so the popup is expected to be closed and Start's stored type
                // updated as soon as the setter returns, with Start keeping the same document.
                host.Sample.Device.DeviceType = typeof(PanelBasic);
                Assert.False(host.SnapIn.Documents.ContainsKey(popup.Id));
                Assert.Same(start, host.SnapIn.Documents[host.Sample.Start.Id]);
                Assert.Equal(typeof(PanelBasic).FullName, host.Sample.Start.ScreenDeviceType);
            }
        }

        [Fact]
        public void AnyDeviceChangesOnlyWhileImporting()
        {
            using (var host = new TestHost())
            {
                var device = new HmiDevice(host.Sample.Project, "Virtual", typeof(AnyDevice), new Size(640, 480));
                var screen = new HmiScreen(device, "Plain");
                DeviceBase before = TestHost.DeviceView(host.Open(screen));
                // Outside an import, a new size on an AnyDevice keeps both the open view and the
                // screen's stored size.
                device.ScreenSize = new Size(320, 240);
                Assert.Same(before, TestHost.DeviceView(host.SnapIn.TopScreen));
                Assert.Equal(new Size(640, 480), screen.ScreenDeviceSize);

                // With Importing set, the same size change rebuilds the open view and updates the
                // stored size.
                host.Sample.Project.Importing = true;
                device.ScreenSize = new Size(320, 240);
                Assert.NotSame(before, TestHost.DeviceView(host.SnapIn.TopScreen));
                Assert.Equal(new Size(320, 240), screen.ScreenDeviceSize);
            }
        }

        [Fact]
        public void DeviceChangeNeededWhenSizeViewClassOrTypeDiffer()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(host.Sample.Start);
                // Right after opening, the view matches its screen, so no change is needed.
                Assert.False(host.SnapIn.deviceChangeNeeded(view));
                host.Sample.Start.ScreenDeviceSize = new Size(10, 10);
                Assert.True(host.SnapIn.deviceChangeNeeded(view));
                // The size is restored before the type is changed so each assertion tests one
                // difference.
                host.Sample.Start.ScreenDeviceSize = host.Sample.Device.ScreenSize;
                host.Sample.Start.ScreenDeviceType = typeof(PanelBasic).FullName;
                Assert.True(host.SnapIn.deviceChangeNeeded(view));
                host.Sample.Start.ScreenDeviceType = typeof(PanelPc).FullName;
                // With size restored and the type set to PanelPc, registering PanelPc under
                // another view class name is still expected to make a change needed.
                host.Context.DeviceTypes.Register(typeof(PanelPc), "Pclite_V2");
                Assert.True(host.SnapIn.deviceChangeNeeded(view));
            }
        }
    }
}
