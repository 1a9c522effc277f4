/*
 * Checks zooming and panning of a screen's device view. The zoom factor scales both designers and
 * their controls, the device's ViewZoom sets the starting zoom, and area zooming shows an overlay
 * and scrolls. The panning starter in the scroll bar corner opens a miniature that scrolls the
 * view and closes on a click outside, on lost focus or on a filtered message. Tests drive the view
 * through IZooming and call protected mouse handlers through TestHost.Call.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    public class ZoomPanningTests
    {
        [Fact]
        public void ZoomScalesBothDesignersAndTheDeviceControls()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(host.Sample.Start);
                var zoom = (IZooming)view;
                DeviceBase device = TestHost.DeviceView(view);
                var main = (DesignerHostCtl)device.DesHostCtrl;
                var overview = (DesignerHostCtl)device.DesHostCtrlOverview;
                Size original = main.Size;
                bool zoomingSeen = false;
                // Records whether Zooming is true while the main designer resizes, since it is
                // expected to be false again once the zoom is set.
                main.Resize += (s, e) => zoomingSeen |= zoom.Zooming;

                zoom.ZoomFactor = 2;
                Assert.Equal(2, zoom.ZoomFactor);
                // At factor 2 the main designer's size doubles and both designers scale by (2, 2).
                Assert.Equal(new Size(original.Width * 2, original.Height * 2), main.Size);
                Assert.Equal(new PointF(2, 2), main.View.ScaleFactor);
                Assert.Equal(new PointF(2, 2), overview.View.ScaleFactor);
                Assert.True(zoomingSeen);
                Assert.False(zoom.Zooming);

                zoom.ZoomFactor = 1;
                Assert.Equal(original, main.Size);
                // A factor of 7 is rejected and leaves both the factor and the size unchanged.
                Assert.Throws<ArgumentOutOfRangeException>(() => zoom.ZoomFactor = 7);
                Assert.Equal(1, zoom.ZoomFactor);
                Assert.Equal(original, main.Size);
                Assert.False(zoom.Zooming);

                zoom.StartAreaZooming();
                Assert.True(device.ZoomOverlayActive);
                zoom.StopAreaZooming();
                Assert.False(device.ZoomOverlayActive);
                // A rectangle as wide as the client area and twice as high gives 0.5, which
                // matches the smaller of the two ratios: 1 for width and 0.5 for height.
                Assert.Equal(0.5f, zoom.AreaZooming_ScaleFactor(new Rectangle(0, 0, device.ClientSize.Width, 2 * device.ClientSize.Height)));
                zoom.AreaZooming_ZoomWithScrolling(new Rectangle(100, 50, 10, 10), 1);
                // The expected (-110, -60) is minus (100 + 10, 50 + 10); AutoScrollPosition
                // reports scroll offsets as negative numbers.
                Assert.Equal(new Point(-110, -60), device.AutoScrollPosition);
            }
        }

        [Fact]
        public void DeviceViewZoomIsTheStartingZoom()
        {
            using (var host = new TestHost())
            {
                // ViewZoom is set on the device before the screen is opened, so it becomes the
                // view's starting zoom.
                host.Sample.Device["ViewZoom"] = 1.5f;
                var view = host.Open(host.Sample.Start);
                Assert.Equal(1.5f, ((IZooming)view).ZoomFactor);
                Assert.Equal(1.5f, TestHost.DeviceView(view).ZoomFactor);
            }
        }

        /// <summary>
        /// The area between the client area and the outer size at the bottom right, inset 2 pixels
        /// on each side; if the outer size is 17 pixels larger than the client size in each
        /// direction, this is a 13 by 13 square.
        /// </summary>
        private static Rectangle Corner(Control content) =>
            new Rectangle(content.ClientSize.Width + 2, content.ClientSize.Height + 2, content.Width - content.ClientSize.Width - 4, content.Height - content.ClientSize.Height - 4);

        private static PanningControl Press(PanningStarter starter, Control page)
        {
            // Calls the protected OnMouseDown at (5, 5) and returns the single PanningControl the
            // press adds to the page.
            TestHost.Call(starter, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            return page.Controls.OfType<PanningControl>().Single();
        }

        [Fact]
        public void PanningStarterFollowsTheScrollBars()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(host.Sample.Start);
                DeviceBase device = TestHost.DeviceView(view);
                var starter = device.Parent.Controls.OfType<PanningStarter>().Single();
                Assert.True(starter.Visible);
                // The starter fills the corner between the scroll bars and shows the tooltip "View
                // Panning".
                Assert.Equal(Corner(device), starter.Bounds);
                Assert.Equal("View Panning", host.Context.Help.GetToolTip(starter, Point.Empty));

                // Narrowing the window by 100 pixels moves the starter along with the corner.
                host.Context.Window.Width -= 100;
                TestHost.Pump();
                Assert.Equal(Corner(device), starter.Bounds);

                ((IZooming)view).ZoomFactor = 0.5f;
                TestHost.Pump();
                // At zoom 0.5, Size equals ClientSize, so the device view shows no scroll bars and
                // the starter is hidden.
                Assert.Equal(device.Size, device.ClientSize);
                Assert.False(starter.Visible);

                ((IView)view).Close();
                // Closing the view unregisters the starter from help.
                Assert.False(host.Context.Help.IsRegistered(starter));
            }
        }

        [Fact]
        public void PanningMiniatureScrollsTheView()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(host.Sample.Start);
                ((IZooming)view).ZoomFactor = 1.5f;
                // At zoom 1.5 the view scrolls, so the starter can open a miniature.
                TestHost.Pump();
                DeviceBase device = TestHost.DeviceView(view);
                Control page = device.Parent;
                var starter = page.Controls.OfType<PanningStarter>().Single();

                PanningControl miniature = Press(starter, page);
                // The miniature is 100 pixels wide and its height is the device's display height
                // scaled by ScalingFactor. Its bottom right corner lies on the starter's, and its
                // background image has the miniature's size.
                Assert.Equal(100, miniature.Width);
                Assert.Equal((int)(device.DisplayRectangle.Height * miniature.ScalingFactor), miniature.Height);
                Assert.Equal(new Point(starter.Right, starter.Bottom), new Point(miniature.Right, miniature.Bottom));
                Assert.Equal(miniature.Size, ((Image)TestHost.Field(miniature, "backgroundImage")).Size);
                Assert.Equal(1.5f, ((IZooming)view).ZoomFactor);
                // The press starts a move, so the state is inProgress and the zoom is unchanged.
                Assert.Equal(PanningControl.MovingState.inProgress, miniature.State);

                Point before = device.AutoScrollPosition;
                // The cursor is moved to the event's point so the screen cursor position and the
                // event's coordinates agree.
                Cursor.Position = miniature.PointToScreen(new Point(85, 8));
                TestHost.Call(miniature, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 85, 8, 0));
                Assert.NotEqual(before, device.AutoScrollPosition);
                // Releasing the button leaves the state interrupted instead of closing the
                // miniature.
                TestHost.Call(miniature, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 85, 8, 0));
                Assert.Equal(PanningControl.MovingState.interrupted, miniature.State);

                // A press outside the miniature removes it from the page and disposes it.
                Cursor.Position = miniature.PointToScreen(new Point(-40, -40));
                TestHost.Call(miniature, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, -40, -40, 0));
                Assert.Empty(page.Controls.OfType<PanningControl>());
                Assert.True(miniature.IsDisposed);

                miniature = Press(starter, page);
                // Losing focus also closes a newly opened miniature.
                TestHost.Call(miniature, "OnLostFocus", EventArgs.Empty);
                Assert.Empty(page.Controls.OfType<PanningControl>());

                miniature = Press(starter, page);
                // A message posted to the page and passed to the miniature's OverlayControl filter
                // also closes it.
                var up = Message.Create(page.Handle, 0x0202, IntPtr.Zero, IntPtr.Zero);
                ((IMessageFilter)TestHost.Field(miniature, "OverlayControl")).PreFilterMessage(ref up);
                Assert.Empty(page.Controls.OfType<PanningControl>());
            }
        }
    }
}
