/*
 * Draws a heading panel that paints its whole surface itself. It lays a dark gradient over the
 * client area, then draws its text in white on a single line, vertically centered and cut with an
 * ellipsis when too wide. Setting Text repaints the panel at once.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {
    internal sealed class BlackHeading : Panel {

        #region constructor

        public BlackHeading() {
            // Opaque together with AllPaintingInWmPaint and double buffering means OnPaint covers
            // every pixel, so no separate background erase runs and resizing does not flicker.
            SetStyle( ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true );
            SetStyle( ControlStyles.SupportsTransparentBackColor, false );
            SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
        }

        #endregion

        #region properties

        protected override Size DefaultSize => new Size( 100, 27 );

        [EditorBrowsable( EditorBrowsableState.Always )]
        [Bindable( true )]
        [Browsable( true )]
        public override string Text {
            get { return base.Text; }
            set {
                base.Text = value;
                Invalidate();
            }
        }

        #endregion

        #region painting

        protected override void OnPaint( PaintEventArgs e ) {
            Graphics graphics = e.Graphics;
            Size size = Size;
            GradientRenderer.DrawDarkGradient( graphics, ClientRectangle );
            // The two leading spaces inset the text from the left edge, because NoPadding removes
            // the renderer's own margin.
            TextRenderer.DrawText( graphics, "  " + Text, headingFont, new Rectangle( 0, 0, size.Width, size.Height ), Color.White, Color.Transparent,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding );
        }

        private static Font headingFont = new Font( "Arial", 10f, FontStyle.Regular, GraphicsUnit.Point );

        #endregion
    }
}
