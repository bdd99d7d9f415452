/*
 * Wraps a 32-bit ARGB Bitmap as a GDI bitmap selected into a memory device context, so it can be
 * drawn with per-pixel alpha through the Win32 AlphaBlend function. The constructor builds the
 * HBITMAP and the memory DC once. Draw and DrawNineSlice then borrow the target Graphics' HDC on
 * each call and blend from that memory DC into it. Dispose deletes the DC and HBITMAP and hands
 * the wrapped Bitmap to DisposeAndClear, so all drawing has to happen between construction and
 * Dispose. The nested NativeMethods class holds the P/Invoke declarations and the blend settings
 * struct.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AlphaBlendDrawing {
    public class AlphaBitmap: IDisposable {
        #region Attribute

        /// <summary>
        /// The wrapped source bitmap, kept so Dispose can release it together with the GDI handles.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// GDI copy of the bitmap, selected into _memoryDc for the object's whole lifetime; zero
        /// after Dispose.
        /// </summary>
        private IntPtr _hBitmap;
        /// <summary>
        /// Memory device context used as the source DC for every AlphaBlend call; zero after
        /// Dispose.
        /// </summary>
        private IntPtr _memoryDc;
        /// <summary>
        /// Size captured at construction, so Width and Height still answer after the bitmap is
        /// disposed.
        /// </summary>
        private Int32  _width;
        private Int32  _height;

        #endregion // Attribute

        #region Konstruktor

        /// <summary>
        /// Only Format32bppArgb is accepted because the blend reads an alpha value from each source
        /// pixel; a null bitmap or any other pixel format throws before any GDI handle is created.
        /// </summary>
        public AlphaBitmap( Bitmap bitmap ) {
            if( bitmap == null ) {
                throw new ArgumentNullException( string.Intern( StringResources.StringLookup.GetString( "", 1090065421 ) ) );
            }

            if( bitmap.PixelFormat != PixelFormat.Format32bppArgb ) {
                throw new ArgumentOutOfRangeException( string.Intern( StringResources.StringLookup.GetString( "", 752054278 ) ) );
            }

            _bitmap = bitmap;
            _width = bitmap.Width;
            _height = bitmap.Height;

            // Das gegebene Bitmap als HBitmap anfordern, um es in den Device Context seines äquivalenten
            // Grafikobjektes zu selektieren
            _hBitmap = bitmap.GetHbitmap( Color.FromArgb( 0 ) );

            // Device Context anlegen
            IntPtr screenDc = NativeMethods.GetDC( IntPtr.Zero );
            // The screen DC only serves as a template so the memory DC is compatible with the
            // display, which is why it is released right after.
            _memoryDc = NativeMethods.CreateCompatibleDC( screenDc );
            NativeMethods.ReleaseDC( IntPtr.Zero, screenDc );

            // HBitmap in den Device Context selektieren
            NativeMethods.SelectObject( _memoryDc, _hBitmap );
        }

        #endregion // Konstruktor

        #region IDisposable Members

        /// <summary>
        /// The DC is deleted before the HBITMAP because a GDI object should not be deleted while it
        /// is still selected into a DC, and deleting the DC ends that selection. Each handle is
        /// zeroed after deletion, so a second Dispose call skips it.
        /// </summary>
        public void Dispose() {
            if( _memoryDc != IntPtr.Zero ) {
                NativeMethods.DeleteDC( _memoryDc );
                _memoryDc = IntPtr.Zero;
            }

            if( _hBitmap != IntPtr.Zero ) {
                NativeMethods.DeleteObject( _hBitmap );
                _hBitmap = IntPtr.Zero;
            }

            // The Bitmap passed to the constructor is handed to DisposeAndClear here, so
            // constructing this object hands ownership of that bitmap over to it.
            PathUtils.DisposeHelper.DisposeAndClear( ref _bitmap );
        }

        #endregion

        #region Draw-Methoden

        /// <summary>
        /// Returns the width captured in the constructor, not a live read from the bitmap.
        /// </summary>
        public Int32 Width {
            get {
                return _width;
            }
        }

        public Int32 Height {
            get {
                return _height;
            }
        }

        /// <summary>
        /// Blends sourceRectangle of the bitmap into targetRectangle of the Graphics; when the two
        /// sizes differ, AlphaBlend stretches or shrinks the source to fit. The source is
        /// _memoryDc, so this must run before Dispose.
        /// </summary>
        public void Draw( Graphics graphics, Rectangle targetRectangle, Rectangle sourceRectangle ) {
            NativeMethods.BlendFunction blend = new NativeMethods.BlendFunction();
            // BlendOp 0 is AC_SRC_OVER, drawing the source over the destination.
            blend.BlendOp = 0;
            blend.BlendFlags = 0;
            // 255 leaves each pixel's own alpha unscaled, and AC_SRC_ALPHA makes AlphaBlend use
            // that per-pixel alpha.
            blend.SourceConstantAlpha = 255;
            blend.AlphaFormat = NativeMethods.AC_SRC_ALPHA;

            // GetHdc locks the Graphics for GDI use and must be paired with ReleaseHdc before the
            // Graphics takes GDI+ calls again.
            IntPtr destinationDc = graphics.GetHdc();

            NativeMethods.AlphaBlend(
                destinationDc,
                targetRectangle.X,
                targetRectangle.Y,
                targetRectangle.Width,
                targetRectangle.Height,
                _memoryDc,
                sourceRectangle.X,
                sourceRectangle.Y,
                sourceRectangle.Width,
                sourceRectangle.Height,
                blend );

            graphics.ReleaseHdc( destinationDc );
        }

        /// <summary>
        /// Draws a nine-slice image: the margins cut both rectangles into a 3×3 grid, corners are
        /// copied at native size, edge pieces stretch along one axis and the center stretches in
        /// both. Margins are pixel counts applied identically to source and target. Example: source
        /// 30×30, all margins 10, target 100×50 at (0,0): the top-left corner goes 10×10 to (0,0),
        /// the top strip goes from 10×10 to 80×10 at (10,0), the center from 10×10 to 80×30 at
        /// (10,10), and the bottom-right corner lands at (90,40).
        /// </summary>
        public void DrawNineSlice( Graphics graphics, Rectangle targetRectangle, Rectangle sourceRectangle, Int32 left, Int32 top, Int32 right, Int32 bottom ) {
            NativeMethods.BlendFunction blend = new NativeMethods.BlendFunction();
            blend.BlendOp = 0;
            blend.BlendFlags = 0;
            blend.SourceConstantAlpha = 255;
            blend.AlphaFormat = NativeMethods.AC_SRC_ALPHA;

            IntPtr destinationDc = graphics.GetHdc();

            // Oben links, oben mitte, oben rechts
            if( top > 0 ) {
                // Corner pieces are skipped when their margin is zero, so a bitmap without a left
                // or right border issues no zero-width blend for them.
                if( left > 0 ) {
                    NativeMethods.AlphaBlend(
                        destinationDc,
                        targetRectangle.X,
                        targetRectangle.Y,
                        left,
                        top,
                        _memoryDc,
                        sourceRectangle.X,
                        sourceRectangle.Y,
                        left,
                        top,
                        blend );
                }

                // Drawn whenever top is positive; its width is whatever remains between the left
                // and right margins.
                NativeMethods.AlphaBlend(
                    destinationDc,
                    targetRectangle.X + left,
                    targetRectangle.Y,
                    targetRectangle.Width - left - right,
                    top,
                    _memoryDc,
                    sourceRectangle.X + left,
                    sourceRectangle.Y,
                    sourceRectangle.Width - left - right,
                    top,
                    blend );

                if( right > 0 ) {
                    // Right-side pieces are placed from Rectangle.Right, which is X plus Width, so
                    // they end exactly on the rectangle's right edge.
                    NativeMethods.AlphaBlend(
                        destinationDc,
                        targetRectangle.Right - right,
                        targetRectangle.Y,
                        right,
                        top,
                        _memoryDc,
                        sourceRectangle.Right - right,
                        sourceRectangle.Y,
                        right,
                        top,
                        blend );
                }
            }

            // Mitte links, mitte mitte, mitte rechts
            if( left > 0 ) {
                // The middle row's height is the rectangle height minus top and bottom, filling
                // the gap between the top and bottom rows in both source and target.
                NativeMethods.AlphaBlend(
                    destinationDc,
                    targetRectangle.X,
                    targetRectangle.Y + top,
                    left,
                    targetRectangle.Height - top - bottom,
                    _memoryDc,
                    sourceRectangle.X,
                    sourceRectangle.Y + top,
                    left,
                    sourceRectangle.Height - top - bottom,
                    blend );
            }

            // The center piece is drawn unconditionally, so with all four margins at zero this
            // method makes a single blend of the same rectangles that Draw would use.
            NativeMethods.AlphaBlend(
                destinationDc,
                targetRectangle.X + left,
                targetRectangle.Y + top,
                targetRectangle.Width - left - right,
                targetRectangle.Height - top - bottom,
                _memoryDc,
                sourceRectangle.X + left,
                sourceRectangle.Y + top,
                sourceRectangle.Width - left - right,
                sourceRectangle.Height - top - bottom,
                blend );

            if( right > 0 ) {
                NativeMethods.AlphaBlend(
                    destinationDc,
                    targetRectangle.Right - right,
                    targetRectangle.Y + top,
                    right,
                    targetRectangle.Height - top - bottom,
                    _memoryDc,
                    sourceRectangle.Right - right,
                    sourceRectangle.Y + top,
                    right,
                    sourceRectangle.Height - top - bottom,
                    blend );
            }

            // Unten links, unten mitte, unten rechts
            if( bottom > 0 ) {
                if( left > 0 ) {
                    // Bottom pieces are anchored at Rectangle.Bottom minus the bottom margin,
                    // mirroring how the top row starts at Y.
                    NativeMethods.AlphaBlend(
                        destinationDc,
                        targetRectangle.X,
                        targetRectangle.Bottom - bottom,
                        left,
                        bottom,
                        _memoryDc,
                        sourceRectangle.X,
                        sourceRectangle.Bottom - bottom,
                        left,
                        bottom,
                        blend );
                }

                NativeMethods.AlphaBlend(
                    destinationDc,
                    targetRectangle.X + left,
                    targetRectangle.Bottom - bottom,
                    targetRectangle.Width - left - right,
                    bottom,
                    _memoryDc,
                    sourceRectangle.X + left,
                    sourceRectangle.Bottom - bottom,
                    sourceRectangle.Width - left - right,
                    bottom,
                    blend );

                if( right > 0 ) {
                    NativeMethods.AlphaBlend(
                        destinationDc,
                        targetRectangle.Right - right,
                        targetRectangle.Bottom - bottom,
                        right,
                        bottom,
                        _memoryDc,
                        sourceRectangle.Right - right,
                        sourceRectangle.Bottom - bottom,
                        right,
                        bottom,
                        blend );
                }
            }

            // Released only after all the blends, so the HDC is fetched once per call rather than
            // once per piece.
            graphics.ReleaseHdc( destinationDc );
        }

        #endregion // Draw-Methoden

        #region Dll-Import

        private static class NativeMethods {
            /// <summary>
            /// Same value as the Win32 AC_SRC_ALPHA flag for BlendFunction.AlphaFormat, marking the
            /// source as carrying per-pixel alpha.
            /// </summary>
            public const byte AC_SRC_ALPHA = 1;

            #region User32.DLL

            [DllImport("user32.dll", ExactSpelling=true, SetLastError=true)]
            public static extern IntPtr GetDC( IntPtr hWnd );

            [DllImport("user32.dll", ExactSpelling=true)]
            public static extern int ReleaseDC( IntPtr hWnd, IntPtr hDC );

            #endregion

            #region GDI32.DLL

            [DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
            public static extern IntPtr CreateCompatibleDC( IntPtr hDC );

            [DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
            public static extern bool DeleteDC( IntPtr hdc );

            [DllImport("gdi32.dll", ExactSpelling=true)]
            public static extern IntPtr SelectObject( IntPtr hDC, IntPtr hObject );

            [DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
            public static extern bool DeleteObject( IntPtr hObject );

            #endregion // GDI32.DLL

            #region MSIMG32.DLL

            /// <summary>
            /// AlphaBlend is exported by msimg32.dll rather than gdi32.dll and takes the blend
            /// settings by value.
            /// </summary>
            [DllImport("msimg32.dll")]
            public static extern bool AlphaBlend( IntPtr hdcDest, int nXDest, int nYDest, int nWidthDst, int nHeightDst, IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, BlendFunction blendFunction );

            #endregion // MSIMG32.DLL

            /// <summary>
            /// Sequential layout with Pack=1 keeps the four bytes in the order and size of the
            /// Win32 BLENDFUNCTION struct.
            /// </summary>
            [StructLayout( LayoutKind.Sequential, Pack=1 )]
            public struct BlendFunction {
                public byte BlendOp;
                public byte BlendFlags;
                public byte SourceConstantAlpha;
                public byte AlphaFormat;
            }
        }
        #endregion // Dll-Import
    }
}
