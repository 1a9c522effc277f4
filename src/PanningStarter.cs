namespace Siemens.Welrator.Hmi.Utah.GraphX
{
    using Siemens.Welrator.Hmi.Utah.Common.Base;
    using Siemens.Welrator.Hmi.Utah.Common.UI.Theme;
    using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
    using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    /// <summary>
    /// Button in the corner between the scroll bars which starts the panning of the view.
    /// </summary>
    public class PanningStarter : Control, IHmiHelpObjectSupport
    {
        /// <summary>
        /// Shown on the picture box while the mouse is outside the button; may be null if the
        /// resource is missing.
        /// </summary>
        private Image inactiveImage;

        private Image activeImage;

        /// <summary>
        /// Guards Dispose so the shared instance counter is decremented only once per instance.
        /// </summary>
        private bool myIsDisposed;

        /// <summary>
        /// Interface for the pressed radiochild.
        /// The objekt of the sender class operates directly with this interface.
        /// </summary>
        private IPanning creator;

        /// <summary>
        /// creates a Form to overlay the screen
        /// parent of the screen shot bitmap
        /// </summary>
        private static Form invisibleForm;

        /// <summary>
        /// counts how many starter-instances currently exist
        /// </summary>
        private static int counterOfStarterInstances;

        /// <summary>
        /// Fills the whole button and is disabled so mouse events reach the starter instead of the
        /// picture box.
        /// </summary>
        private PictureBox picture;

        /// <summary>
        /// Initializes a new instance of the PanningStarter class.
        /// </summary>
        /// <param name="creator">Interface for accessing the panning spotter control</param>
        public PanningStarter(IPanning creator)
        {
            this.creator = creator;

            // Added to the content's parent, not to the content, so the button sits beside the
            // content and is not scrolled with it.
            this.creator.Content.Parent.Controls.Add(this);
            // The corner square lies right of and below the client area; the size is the
            // scroll-bar thickness minus a 2-pixel margin on each side. Example: bounds 500x400
            // with client 483x383 gives a 13x13 square at (485, 385).
            Rectangle corner = new Rectangle(this.creator.Content.ClientRectangle.Width + 2, this.creator.Content.ClientRectangle.Height + 2, this.creator.Content.Bounds.Width - this.creator.Content.ClientSize.Width - 4, this.creator.Content.Bounds.Height - this.creator.Content.ClientSize.Height - 4);
            // The rectangle is relative to the content, so it goes through screen coordinates into
            // the parent's client coordinates.
            this.Bounds = this.Parent.RectangleToClient(this.creator.Content.RectangleToScreen(corner));
            this.BackColor = Colors.GridCellReadOnlyForeground;
            // shall it appear in the same way as the vertical scroll bar button
            ResourceManager resources = new ResourceManager("Siemens.Welrator.Hmi.Utah.Common.UI.ScrollControl.ScrollControl", UtahTypeResolver.Resolve(".Common.UI.ScrollControl.ScrollControl", null).Assembly);
            if (resources != null)
            {
                // Images are taken from the scroll control's resources so the button matches the
                // scroll-bar buttons.
                this.inactiveImage = (Image)resources.GetObject("Panning");
                this.activeImage = (Image)resources.GetObject("PanningHighLight");
            }
            this.picture = new PictureBox();
            this.picture.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picture.Dock = DockStyle.Fill;
            // Starts with the inactive image; OnMouseEnter and OnMouseLeave swap it.
            this.picture.Image = this.inactiveImage;
            this.picture.Enabled = false;
            this.Controls.Add(this.picture);

            // surveillance of bounds of the client or of the local window 
            // if content is inactive initially, the bounds of its parent are watched 

            // watch changes of the client bounds of the content 
            System.ComponentModel.PropertyDescriptor changeWatch = System.ComponentModel.TypeDescriptor.GetProperties(this.creator.Content.GetType())["ClientRectangle"];
            if (changeWatch != null)
            {
                // ClientRectangle changes whenever scroll bars appear or disappear, which Resize
                // alone does not report.
                changeWatch.AddValueChanged(this.creator.Content, this.BoundsChangedHandlerFct);
            }

            // watch changes of the bounds of the window 
            if (this.creator.Content != null)
            {
                // Both subscriptions must be removed again in CleanUp with the same handler.
                this.creator.Content.Resize += this.BoundsChangedHandlerFct;
            }

            // One overlay form is shared by all starters and created only by the first instance.
            if (counterOfStarterInstances == 0)
            {
                invisibleForm = new Form();
                invisibleForm.StartPosition = FormStartPosition.Manual;
                // Placed far off the visible desktop so that showing it to take the screen shot
                // does not flash on screen.
                invisibleForm.Location = new Point(32000, 32000);
                // Large enough to host content of any realistic size without clipping it.
                invisibleForm.Size = new Size(10000, 10000);
                invisibleForm.ShowInTaskbar = false;
            }
            // Must stay paired with the decrement in Dispose; the last instance disposes the
            // shared form.
            counterOfStarterInstances++;

        }

        /// <summary>
        /// Stops watching the bounds of the content.
        /// </summary>
        public void CleanUp()
        {
            // Must be called before the content is dropped; Dispose does not unsubscribe, and a
            // left subscription keeps this instance reachable from the content.
            if (this.creator.Content != null)
            {
                System.ComponentModel.PropertyDescriptor changeWatch = System.ComponentModel.TypeDescriptor.GetProperties(this.creator.Content.GetType())["ClientRectangle"];
                if (changeWatch != null)
                {
                    changeWatch.RemoveValueChanged(this.creator.Content, this.BoundsChangedHandlerFct);
                }

                this.creator.Content.Resize -= this.BoundsChangedHandlerFct;
            }
        }

        /// <summary>
        /// Hides the control and releases the shared overlay form when the last instance goes away.
        /// </summary>
        /// <param name="disposing">Flag indicating a call from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            // only needs to be executed one time per instance
            if (this.myIsDisposed)
            {
                // Repeated Dispose calls would decrement the shared counter again and could
                // dispose the form while other starters still use it.
                return;
            }

            // plan for fct of method: dispose the created form if this was the last instance
            base.Hide();
            // At 1 or below this is the last instance, so the shared form is released; a later
            // starter creates a new one.
            if (counterOfStarterInstances <= 1)
            {
                if (invisibleForm != null)
                {
                    invisibleForm.Dispose();
                    invisibleForm = null;
                }
            }
            counterOfStarterInstances--;

            // access to outside-created instance shall be destroyed
            this.creator = null ;
            this.myIsDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Bounds of the window or the client rectangle has changed
        /// Move own location to the specific position of the bounds change
        /// </summary>
        /// <param name="sender">Object that send the event</param>
        /// <param name="e">Event arguments</param>
        public void BoundsChangedHandlerFct(object sender, EventArgs e)
        {
            // bounds change initiated by the content or the local window?
            if ((this.creator != null) && ((this.creator.Content != null) && (this.creator.Content.Parent != null)))
            {
                // Bounds includes the scroll bars, unlike ClientRectangle or DisplayRectangle; the
                // size difference is the scroll-bar thickness.
                Rectangle boundsContent = this.creator.Content.Bounds;        // ... this is special, not: Display- and ClientRectangle 
                // Equal sizes mean no scroll bars, so there is no corner to sit in.
                if (boundsContent.Size == this.creator.Content.ClientSize)
                {

                    // view starts without any scroll bars
                    base.Hide();
                    return;
                }
                // view starts with horizontal and vertical scroll bars
                // zoming just happened
                IZooming zoomable = this.creator as IZooming;
                if (zoomable != null)
                {
                    // Hidden while zooming so the move does not draw the button at a stale place.
                    if (zoomable.Zooming)
                    {
                        base.Hide();
                    }
                }

                // Same geometry as in the constructor, recomputed for the new content size.
                Rectangle corner = new Rectangle(this.creator.Content.ClientRectangle.Width + 2, this.creator.Content.ClientRectangle.Height + 2, this.creator.Content.Bounds.Width - this.creator.Content.ClientSize.Width - 4, this.creator.Content.Bounds.Height - this.creator.Content.ClientSize.Height - 4);
                // As in the constructor, converts from content coordinates.
                this.Bounds = this.Parent.RectangleToClient(this.creator.Content.RectangleToScreen(corner));

                if (zoomable != null)
                {
                    if (zoomable.Zooming)
                    {
                        base.Show();
                    }
                }

                // appearance after initially hide
                if (!this.Visible)
                {
                    // Brought to front because the content docked in the same parent could
                    // otherwise cover the button.
                    base.BringToFront();
                    base.Show();
                }
            }
        }


        /// <summary>
        /// Perform the panning action order.
        /// creates the overlay device to move the content
        /// </summary>
        /// <param name="e">Event argument send by the system</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            UtahScrollableControl content = this.creator.Content;

            //  start moving process no.1: own starter for local movement
            PanningControl frame = new PanningControl(creator, new Point(this.Right, this.Bottom));

            // Freezes the content so the temporary scroll and reparenting below are not painted.
            using (new Freezer(content))
            {
                // bg-Bmp must be made from image without content scrolled
                Point scrollbarPos = content.AutoScrollPosition;
                // The screen shot must show the content from its origin, so scrolling is reset and
                // restored afterwards.
                content.AutoScrollPosition = Point.Empty;

                // capture screenshot only for better performance
                // overlay has same size than content
                Control contentParent = this.creator.Content.Parent;
                if (contentParent != null)
                {
                    IZooming zoomable = this.creator as IZooming;
                    if ((zoomable != null) && (zoomable.ZoomFactor != 1.0f))
                    {
                        Graphics gScreen = base.CreateGraphics();
                        Region screenRegion = new Region(content.Bounds);
                        gScreen.ScaleTransform(zoomable.ZoomFactor, zoomable.ZoomFactor);
                        screenRegion.Transform(gScreen.Transform);
                        gScreen.ScaleTransform(1 / zoomable.ZoomFactor, 1 / zoomable.ZoomFactor);
                        Rectangle.Truncate(screenRegion.GetBounds(gScreen));
                        gScreen.Dispose();
                        screenRegion.Dispose();
                    }

                    Rectangle clientRect = content.DisplayRectangle;
                    // The index is kept so the content gets its old z-order back; docking layout
                    // depends on it.
                    int idxInParent = contentParent.Controls.IndexOf(content);
                    contentParent.Controls.Remove(content);  // to avoid getting two outputs at the same children -> mouse deadlock through WidgetPadContainer             
                    // With Fill docking the new parent would resize the content and the bounds set
                    // next would be lost.
                    content.Dock = DockStyle.None;  // to no loose bounds assignment  -> wrong DisplayRectangle  
                    content.SetBounds(clientRect.X, clientRect.Y, clientRect.Width, clientRect.Height);
                    // The content is moved onto the off-screen form so it can be rendered at full
                    // size for the screen shot.
                    invisibleForm.Controls.Add(content);
                    invisibleForm.Show();
                    // Needs the content hosted and the form shown; the steps after undo the
                    // reparenting in reverse order.
                    frame.MakeBackground(content, this.creator.Context);    // screen shot of the content prior to core subject here: 
                    invisibleForm.Controls.Remove(content);
                    contentParent.Controls.Add(content);
                    contentParent.Controls.SetChildIndex(content, idxInParent);
                    // Restoring Fill after re-adding lets the parent lay the content out as
                    // before.
                    content.Dock = DockStyle.Fill;  // back to standard, no further deteriorations
                    // AutoScrollPosition reads negative but is set with positive values, hence the
                    // sign flip.
                    content.AutoScrollPosition = new Point(-scrollbarPos.X, -scrollbarPos.Y);
                }

                // initiation of the entire panning process
                if (frame != null)
                {
                    frame.BringToFront();
                    frame.Show();
                    // Passes the starter's click on so the frame jumps to the mouse at once
                    // without a second click.
                    frame.MyOnMouseDown(e);        // without walking in internal character, of other control
                }
            }
        }

        /// <summary>
        /// Event handler, which is called when the mouse pointer enters the control region.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Refresh repaints at once so the highlight follows the mouse without delay.
            this.picture.Image = this.activeImage;
            this.Refresh();
        }

        /// <summary>
        /// Event handler, which is called when the mouse pointer leaves the control region.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.picture.Image = this.inactiveImage;
            this.Refresh();
        }

        /// <summary>
        /// Gets the actual value of an item.
        /// </summary>
        /// <param name="sender">Control, which starts the event.</param>
        /// <param name="key">Key to determine the value of an item.</param>
        /// <returns>Value of the item.</returns>
        string IHmiHelpObjectSupport.GetActualValue(object sender, string key)
        {
            return null;
        }

        /// <summary>
        /// Gets the help key.
        /// </summary>
        /// <param name="sender">Control, which start initiates the event.</param>
        /// <param name="ptMouse">Active position.</param>
        /// <returns>Key for help.</returns>
        string IHmiHelpObjectSupport.GetHelpKey(object sender, Point ptMouse)
        {
            return null;
        }

        /// <summary>
        /// Gets a help text.
        /// </summary>
        /// <param name="sender">Control, which starts the event.</param>
        /// <param name="ptMouse">Active position.</param>
        /// <returns>Help text for display in ToolTip help.</returns>
        string IHmiHelpObjectSupport.GetHelpString(object sender, Point ptMouse)
        {
            ResourceManager resources = new ResourceManager("Siemens.Welrator.Hmi.Utah.GraphX.Panning", System.Reflection.Assembly.GetExecutingAssembly());
            string helpText = "View Panning";
            if (resources != null)
            {
                // Falls back to the built-in English text when the resource string is missing.
                string helpTextResource = resources.GetString("helpText");
                if (helpTextResource != null)
                {
                    helpText = helpTextResource;
                }
            }

            return helpText;
        }

        /// <summary>
        /// Gets the bounds of actual element.
        /// </summary>
        /// <param name="sender">Control, which starts the event.</param>
        /// <returns>The bounds of the actual element.</returns>
        public Rectangle GetHelpObjectRectangle(object sender)
        {
            return Rectangle.Empty;
        }

        /// <summary>
        /// Gets the help object support type.
        /// </summary>
        /// <returns>HelpSupportType.</returns>
        HelpSupportType IHmiHelpObjectSupport.GetSupportType()
        {
            // Only tooltip help is offered; the other help members return null or empty.
            return HelpSupportType.ToolTip;
        }

        /// <summary>
        /// Gets the help file.
        /// </summary>
        /// <param name="sender">Control, which starts the event.</param>
        /// <returns>Help File name;</returns>
        string IHmiHelpObjectSupport.HelpFile(object sender)
        {
            return null;
        }


    }
}
