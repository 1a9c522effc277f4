using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXManager;

using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;



namespace Siemens.Welrator.Hmi.Utah.GraphX
{
    /// <summary>
    /// Miniature of the content on which the visible area can be moved.
    /// </summary>
    public class PanningControl : Control, IDisposable
    {

        /// <summary>
        /// State of the panning process.
        /// </summary>
        public enum MovingState { notStarted, inProgress, interrupted, finished  };
        /// <summary>
        /// Pixels of the miniature per pixel of the content; the miniature is always 100 pixels
        /// wide.
        /// </summary>
        public float ScalingFactor { get; set; }
        private PanningOverlay OverlayControl;
        private PanningFrame RahmenSichtbarerBereich;
        
        private Rectangle oldDeviceBounds = Rectangle.Empty;
        private Image backgroundImage;         
        private bool myIsDisposed;
        public IPanning Creator { get; set; }
        /// <summary>
        /// Captured at construction so the cursor can be restored when panning stops.
        /// </summary>
        private Cursor cursorBeforePanning = Cursor.Current;


        private MovingState state;
        public MovingState State 
        { 
            get 
            { 
                return state; } 
            set
            {
                this.state = value;
                // hand created device shows only if mouse pointer is over the control
                if (this.state == MovingState.inProgress) Cursor = Cursors.Cross;
                        else Cursor = this.cursorBeforePanning;
                // Setting finished disposes the control, so callers must not use it after this
                // assignment.
                if (this.state == MovingState.finished) StopPanning(null, null);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PanningControl class.
        /// </summary>
        /// <param name="creator">Interface for accessing the content to be panned</param>
        /// <param name="loc">Lower right corner of the control</param>
        public PanningControl(IPanning creator, Point loc)
        {
            Creator = creator;
            UtahScrollableControl content = Creator.Content;
            // Shares the parent with the content and the starter so it can be placed over the
            // corner.
            Creator.Content.Parent.Controls.Add(this);

            // Example: a display width of 2000 gives 0.05, so a 2000x1500 display becomes a 100x75
            // miniature.
            ScalingFactor = 100f / content.DisplayRectangle.Width;
            Size = new Size((int) (content.DisplayRectangle.Width * ScalingFactor), (int) (content.DisplayRectangle.Height * ScalingFactor));
            // shifting so small in width and height -> results in the shift of the lower right peak
            Location = new Point(loc.X - Width , loc.Y - Height );
            // Remembered to detect, on re-entry, whether the content moved while panning was
            // interrupted.
            oldDeviceBounds = RectangleToScreen(content.Bounds);

            ForeColor = Color.Aqua;
            BackColor = Color.AliceBlue;
            
            // create a frame and snap the mouse pointer to its center

            RahmenSichtbarerBereich = new PanningFrame(this);
            Point startPointFrame = RahmenSichtbarerBereich.Location;
            // An empty location means the frame has no bounds yet, so the cursor is not moved.
            if (startPointFrame != Point.Empty)
                Cursor.Position = new Point(startPointFrame.X + RahmenSichtbarerBereich.Size.Width / 2, startPointFrame.Y + RahmenSichtbarerBereich.Size.Height / 2);

            // hand creates a view of what is on top of that: overlay
            OverlayControl = new PanningOverlay();
            if (OverlayControl != null)
            {
                // The overlay ends panning when the mouse is released elsewhere; the handler is
                // removed in Dispose.
                OverlayControl.PanningFinished += this.StopPanning;
                OverlayControl.ActivateOnControl(this);
            }
        }

        /// <summary>
        /// Removes the control from the content's parent and releases frame, background image and overlay.
        /// </summary>
        /// <param name="disposing">Flag indicating a call from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            if (this.myIsDisposed)
            {
                return;
            }

            // Set first because StopPanning, the state setter and OnLostFocus all reenter Dispose.
            this.myIsDisposed = true;

            if (Creator != null)
            {
                if ((Creator.Content != null) && (Creator.Content.Parent != null))
                     if (Creator.Content.Parent.Controls.Contains(this))
                     Creator.Content.Parent.Controls.Remove(this);
            }
            if (RahmenSichtbarerBereich != null)
            {
                RahmenSichtbarerBereich.Dispose();
                RahmenSichtbarerBereich = null;
            }

            if (backgroundImage != null)
            {
                backgroundImage.Dispose();
                backgroundImage = null;
            }

            if (OverlayControl != null)
            {
                OverlayControl.PanningFinished -= this.StopPanning;
                OverlayControl.Dispose();
                OverlayControl = null;
            }

            Creator = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Mouse pointer appears on the same place where the own frame stopped: -> stop panning without of leaving
        /// Event handler, which is called when the mouse pointer enters the control region.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Re-entry after a mouse up ends panning only if the content has moved since the
            // miniature was built.
            if ((this.State == MovingState.interrupted)
                && (this.oldDeviceBounds != Rectangle.Empty)
               && (this.oldDeviceBounds != this.RectangleToScreen(Creator.Content.Bounds)))
            {
                this.State = MovingState.finished;
                StopPanning(null, null);
            }
        }

        /// <summary>
        /// Moves the frame to the mouse position and scrolls the content accordingly.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Capture keeps mouse moves coming while the pointer is dragged beyond the miniature.
            Capture = true;
            base.OnMouseDown(e);

            Point p = PointToClient(MousePosition);
            if (this.RahmenSichtbarerBereich != null)
            {
                // A click outside the miniature ends panning and disposes the control.
                if (ClientRectangle.Contains(p))
                {
                    // The frame is centred on the pointer.
                    Point frameLoc = new Point(p.X - RahmenSichtbarerBereich.Size.Width / 2, p.Y - RahmenSichtbarerBereich.Size.Height / 2);
                    RahmenSichtbarerBereich.MoveTo(frameLoc);

                    var content = Creator.Content;

                    // Miniature coordinates scaled back to content pixels. Example: frame at x=20
                    // with factor 0.05 scrolls to 400.
                    int x =  (int) (frameLoc.X / ScalingFactor) - Math.Max(content.DisplayRectangle.X, 0);
                    int y =   (int) (frameLoc.Y / ScalingFactor) - Math.Max(content.DisplayRectangle.Y, 0);

                    content.AutoScrollPosition = new Point(x, y);
                    // Update repaints the content at once so scrolling follows the drag smoothly.
                    content.Update();
                    State = MovingState.inProgress;
                    return;
                }
            }
            State = MovingState.finished;
        }

        /// <summary>
        /// Perform the panning action
        /// </summary>
        /// <param name="e">Event argument send by the system</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = PointToClient(MousePosition);
            // Moves only scroll while a drag started by a mouse down inside the miniature is
            // running.
            if (State == MovingState.inProgress)
            {
                if (ClientRectangle.Contains(p))
                {
                    Point frameLoc = new Point(p.X - RahmenSichtbarerBereich.Size.Width / 2, p.Y - RahmenSichtbarerBereich.Size.Height / 2);
                    RahmenSichtbarerBereich.MoveTo(frameLoc);

                    var content = Creator.Content;


                    int x =   (int) (frameLoc.X / ScalingFactor) - Math.Max(content.DisplayRectangle.X, 0);
                    int y =    (int) (frameLoc.Y / ScalingFactor) - Math.Max(content.DisplayRectangle.Y, 0);

                    content.AutoScrollPosition = new Point( x ,  y );
                    content.Update();

                    State = MovingState.inProgress;
                }
            }
        }


        /// <summary>
        /// Interrupts the panning and releases the mouse capture.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Interrupted, not finished, so the miniature stays open for another drag.
            State = MovingState.interrupted;
            Capture = false;
        }

        /// <summary>
        /// Paints the screen shot of the content and the frame of the visible area.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (State != MovingState.finished)
            {
                base.OnPaint(e);
                using (Pen border = new Pen(Color.Black, 2))
                    e.Graphics.DrawRectangle(border, DisplayRectangle);
                // Clear paints over the border drawn just before, so only the background and
                // screen shot remain.
                e.Graphics.Clear(Color.LightGray);

                // appearence of the screen shot within the control: regard of existence  
                if (backgroundImage != null) e.Graphics.DrawImage(backgroundImage, ClientRectangle);

                if (RahmenSichtbarerBereich != null)
                    RahmenSichtbarerBereich.MoveTo(null);
            }
        }


        /// <summary>
        /// Initiate the stop of panning
        /// </summary>
        /// <param name="e">Event argument send by the system</param>
        protected override void OnLostFocus(EventArgs e)
        {
            // Focus loss before panning starts is ignored, since the control is created without
            // focus.
            if (State != MovingState.notStarted)
            {
                base.OnLostFocus(e);

                State = MovingState.finished;
                if (RahmenSichtbarerBereich != null)
                {
                    // The reversible frame is drawn directly on the screen, so it must be erased
                    // by drawing it once more.
                    RahmenSichtbarerBereich.Dispose();
                    RahmenSichtbarerBereich = null;
                }

                Dispose();
            }
        }


        /// <summary>
        /// Handles a mouse down passed on from the starter and repaints the control.
        /// </summary>
        /// <param name="e">Event data.</param>
        public void MyOnMouseDown(MouseEventArgs e)
        {
            OnMouseDown(e);
            Refresh();
        }

        /// <summary>
        /// Creates the background image from a screen shot of the content at zoom factor 1.
        /// </summary>
        public void MakeBackground(UtahScrollableControl content, IContext ctx)
        {
            float zoom = 1.0f;
            IZooming zoomable = this.Creator as IZooming;
            // The screen shot is always taken at zoom 1, so the miniature shows the unzoomed
            // content; the zoom is restored afterwards.
            if ((zoomable != null) && (zoomable.ZoomFactor != 1.0f))
            {
                zoom = zoomable.ZoomFactor;
                zoomable.ZoomFactor = 1.0f;
            }
            ScreenShot screenShot = new ScreenShot(ctx);
            if (screenShot != null)

                // resizons without changing bmp.ratio: use scaling factor
                // no need to  consider : Pen myBorder, scaleFctX, scaleFctY
                backgroundImage = screenShot.GetZoomedImage(content, this.Size);
            if ((zoomable != null) && (zoom != 1.0f))
            {
                zoomable.ZoomFactor = zoom;
            }

        }

        /// <summary>
        /// Removes the frame and disposes the control.
        /// </summary>
        /// <param name="sender">Object that send the event</param>
        /// <param name="e">Event arguments</param>
        private void StopPanning(object sender, EventArgs e)
        {
            if (RahmenSichtbarerBereich != null)
            {
                // Erased before disposing so no frame remains drawn on the screen.
                RahmenSichtbarerBereich.Dispose();
                RahmenSichtbarerBereich = null;
            }

            Dispose();
        }


    }
}
