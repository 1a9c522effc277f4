using System;
using System.Windows.Forms;
using System.Drawing;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using GraphXServices = Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;

namespace Siemens.Welrator.Hmi.Utah.GraphX
{
    /// <summary>
    /// Reversible frame marking the visible area of the content on the panning control.
    /// </summary>
    public class PanningFrame
    {

        /// <summary>
        /// Screen coordinates as used by DrawReversibleFrame; kept in step with the
        /// control-relative bounds.
        /// </summary>
        private Rectangle boundsOnScreen = Rectangle.Empty;
        private Rectangle boundsOnPanningControl = Rectangle.Empty;
        private PanningControl mother;
        private Color frameColor;



        /// <summary>
        /// While true, MoveTo only draws and does not erase, since there is no earlier frame to
        /// remove.
        /// </summary>
        private bool notYetDrawn = true;



        /// <summary>
        /// Location of the frame on the screen.
        /// </summary>
        public Point Location 
        { 
            get
            { 
                if (boundsOnScreen != Rectangle.Empty) return (boundsOnScreen.Location); 
                return Point.Empty;
            }   
        }

        /// <summary>
        /// Size of the frame.
        /// </summary>
        public Size Size
        {
            get
            {
                if (boundsOnScreen != Rectangle.Empty) return (new Size(boundsOnScreen.Width, boundsOnScreen.Height));
                // A 1x1 size before the bounds exist keeps centring arithmetic from using zero.
                return new Size(1, 1);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PanningFrame class.
        /// </summary>
        /// <param name="panningControl">Control on which the frame is drawn</param>
        public PanningFrame(PanningControl panningControl)
        {
            mother = panningControl;
            frameColor = Color.Navy;
            UtahScrollableControl content = mother.Creator.Content;
            // The frame shows the visible part of the content scaled like the miniature.
            boundsOnPanningControl.Width = (int) (content.Bounds.Width * mother.ScalingFactor);
            boundsOnPanningControl.Height = (int) (content.Bounds.Height* mother.ScalingFactor);
            SetMyBounds();
        }

        /// <summary>
        /// Erases the frame from the screen.
        /// </summary>
        public void Dispose()
        {
            // Drawing the reversible frame again at the same place removes it; a frame that is not
            // drawn is left alone.
            if (!notYetDrawn)
                ControlPaint.DrawReversibleFrame(boundsOnScreen, frameColor, FrameStyle.Dashed);
            notYetDrawn = true;
        }



        /// <summary>
        /// bounds of existing something: represent Desktop Window or Client Area
        /// </summary>
        private void SetMyBounds()
        {
            Control content = mother.Creator.Content;

            // take on boundary values
            int x = (int) (content.DisplayRectangle.X * mother.ScalingFactor);
            int y = (int) (content.DisplayRectangle.Y * mother.ScalingFactor);
            int width = (int)(content.DisplayRectangle.Width * mother.ScalingFactor);
            int height = (int) (content.DisplayRectangle.Height * mother.ScalingFactor);


            // DisplayRectangle.X is 0 or negative when scrolled; within 2 pixels of the origin the
            // frame sits at the 2-pixel margin.
            if (x >= -2) x = 2;        // content too small: -> start from left in view
            // check of (2) trial: content approaches and coincides its minimum value: take care again that it just fits into
            else if (-x + boundsOnPanningControl .Width > width ) x = width - boundsOnPanningControl.Width;   // DsiplayR - Scroll = Min
            else x = -x;  

            if (y >= -2) y = 2;
            else if (-y + boundsOnPanningControl.Height > height) y = height - boundsOnPanningControl.Height;   // DsiplayR - Scroll = Min
            else y = -y;         

            boundsOnPanningControl.X = x;
            boundsOnPanningControl.Y = y;
            // Must follow any change of the control-relative bounds so both stay at the same
            // place.
            boundsOnScreen = mother.RectangleToScreen(boundsOnPanningControl);
        }


        /// <summary>
        /// Moves the frame to the given location on the panning control and redraws it.
        /// </summary>
        /// <param name="loc">New location; null only redraws the frame</param>
        internal void MoveTo(Point? loc)
        {
            // two iterations needed for movement to be done: 
            // once to erase the old one and a second time to draw the frame again

            if ((loc != null) && (!notYetDrawn))
            {
                // Erase the old frame before moving; the draw at the end shows it at the new
                // place.
                if (boundsOnPanningControl != Rectangle.Empty)
                {
                    ControlPaint.DrawReversibleFrame(boundsOnScreen, frameColor, FrameStyle.Dashed);
                }

                // left or bottom shift initialized previously by SetMyBounds()
                // safekeep panning content within the bearings of parental object
                Point newLoc = loc.Value;
                // The frame is kept at least 2 pixels inside the miniature on each side.
                if (newLoc.X <= 2) newLoc.X = 2;
                else if (newLoc.X + boundsOnPanningControl.Width >= mother.ClientSize.Width - 2)
                    newLoc.X = Math.Max(2, mother.ClientSize.Width - boundsOnPanningControl.Width - 2);
                if (newLoc.Y <= 2) newLoc.Y = 2;
                else if (newLoc.Y + boundsOnPanningControl.Height >= mother.ClientSize.Height - 2)
                    newLoc.Y = Math.Max(2, mother.ClientSize.Height - boundsOnPanningControl.Height - 2);

                // The same shift is applied to both rectangles so they stay in step.
                int shiftXAmount = boundsOnPanningControl.X - newLoc.X;
                int shiftYAmount = boundsOnPanningControl.Y - newLoc.Y;
                boundsOnScreen.X -= shiftXAmount;
                boundsOnScreen.Y -= shiftYAmount;
                boundsOnPanningControl.X -= shiftXAmount;
                boundsOnPanningControl.Y -= shiftYAmount;
            }

            // Drawn on every call; erase and draw must stay paired, or a frame remains on the
            // screen.
            if (boundsOnPanningControl != Rectangle.Empty)
            {
                ControlPaint.DrawReversibleFrame(boundsOnScreen, frameColor, FrameStyle.Dashed);
            }
            notYetDrawn = false;
        }
    }
}
