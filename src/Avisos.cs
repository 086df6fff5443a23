/*
 * Draws up to three status rows (heart, drop and bone, each with an optional number) onto an
 * off-screen 32-bit ARGB bitmap, then pushes that bitmap to a borderless layered window. Pintar is
 * the entry point. It splits the semicolon-separated data, hides the window when all fields are
 * empty, and otherwise moves and shows it. Dibujar then lays out the rows scaled to the target
 * height, and Fila draws each icon path and number. Entregar copies the finished bitmap to the
 * screen with one overall alpha. The icon builders return new paths, and Fila disposes each one
 * after drawing it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace IslaDiablito {
    /// <summary>
    /// Capa propia de vidas: corazón, gota y hueso, cada uno con su cifra. Son iconos
    /// reconstruidos con trazos vectoriales. Ventana con alfa, sin marco, que no roba el foco
    /// ni recibe clics.
    /// </summary>
    internal class Avisos : Form
    {
        /// <summary>
        /// Extended styles: layered so the window's pixels come only from UpdateLayeredWindow,
        /// transparent so mouse input passes through, no-activate so it never takes focus, and tool
        /// window so it stays out of the taskbar.
        /// </summary>
        private const int WS_EX_LAYERED = 0x00080000;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        /// <summary>
        /// ULW_ALPHA makes UpdateLayeredWindow use the blend struct, and AC_SRC_ALPHA makes it
        /// honour the per-pixel alpha of the source bitmap.
        /// </summary>
        private const int ULW_ALPHA = 0x00000002;
        private const int AC_SRC_OVER = 0x00, AC_SRC_ALPHA = 0x01;
        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr h);
        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr h, IntPtr dc);
        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr dc);
        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr dc);
        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr dc, IntPtr obj);
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr obj);
        [DllImport("user32.dll")]
        private static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr dcDestino, ref PUNTO destino, ref TAM tam, IntPtr dcOrigen, ref PUNTO origen, int color, ref MEZCLA mezcla, int banderas);
        [StructLayout(LayoutKind.Sequential)]
        private struct PUNTO { public int X; public int Y; }
        [StructLayout(LayoutKind.Sequential)]
        private struct TAM { public int An; public int Al; }
        /// <summary>
        /// Field order and byte sizes mirror the Win32 BLENDFUNCTION layout, so they must not be
        /// reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEZCLA { public byte Op; public byte Banderas; public byte Alfa; public byte Formato; }
        public Avisos()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            // Starts tiny and off-screen, and Pintar sets the real bounds before the first Show.
            Bounds = new Rectangle(-2000, -2000, 10, 10);
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // These styles take effect only when the window handle is created, so they cannot
                // be toggled later through this property.
                cp.ExStyle |= WS_EX_LAYERED | WS_EX_TRANSPARENT | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW;
                return cp;
            }
        }
        protected override bool ShowWithoutActivation { get { return true; } }
        public void Esconder()
        {
            if (Visible) Hide();
        }
        public void Pintar(Rectangle sitio, double opacidad, string datos)
        {
            // Example: "3;;." gives salud "3", an empty sangre and hueso "." (a heart with 3, no
            // drop, and a bone with no number). A null string becomes empty, splits into one empty
            // part and hides the window.
            string[] partes = (datos ?? "").Split(';');
            string salud = partes.Length > 0 ? partes[0] : "";
            string sangre = partes.Length > 1 ? partes[1] : "";
            string hueso = partes.Length > 2 ? partes[2] : "";
            if (salud.Length == 0 && sangre.Length == 0 && hueso.Length == 0) { Esconder(); return; }
            // Bounds are set before Show so the window first appears at its target place. The
            // bitmap size is clamped to at least 1 because Bitmap rejects zero dimensions.
            Bounds = sitio;
            if (!Visible) Show();
            using (Bitmap lienzo = new Bitmap(Math.Max(1, sitio.Width), Math.Max(1, sitio.Height), PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(lienzo))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    Dibujar(g, lienzo.Width, lienzo.Height, salud, sangre, hueso);
                }
                Entregar(lienzo, sitio, opacidad);
            }
        }
        private void Dibujar(Graphics g, int an, int al, string salud, string sangre, string hueso)
        {
            // The height is capped at 240, so u never exceeds 2.4. Example: al = 120 gives u =
            // 1.2, an 18 px icon and a 12.6 px font, with rows at y = 8.4, 36 and 63.6. Text
            // starts 2.5u right of the icon, and medio is the icon's vertical centre.
            float u = Math.Min(al, 240) / 100f;          // escala al tamaño del minimapa
            float icono = 15f * u, letra = 10.5f * u;
            if (salud.Length > 0) Fila(g, Corazon(new RectangleF(0.5f * u, 7f * u, icono, icono)),
                Color.FromArgb(60, 220, 110), salud, Color.FromArgb(60, 255, 90), 0.5f * u + icono + 2.5f * u, 7f * u + icono / 2f, letra);
            // The drop is drawn at 82% of the icon width, so it is narrower than it is tall.
            if (sangre.Length > 0) Fila(g, Gota(new RectangleF(6f * u, 30f * u, icono * 0.82f, icono)),
                Color.FromArgb(226, 36, 56), sangre, Color.FromArgb(255, 60, 60), 6f * u + icono + 2.5f * u, 30f * u + icono / 2f, letra);
            if (hueso.Length > 0) Fila(g, Hueso(new RectangleF(6f * u, 53f * u, icono, icono)),
                Color.FromArgb(238, 238, 238), hueso, Color.FromArgb(255, 220, 170), 6f * u + icono + 2.5f * u, 53f * u + icono / 2f, letra);
        }
        private void Fila(Graphics g, GraphicsPath icono, Color color, string texto, Color colorTexto, float x, float medio, float letra)
        {
            using (icono)
            {
                Sombra(g, icono);
                using (SolidBrush relleno = new SolidBrush(color)) g.FillPath(relleno, icono);
            }
            if (texto == ".") return;                       // punto = solo ese estado, sin cifra
            using (GraphicsPath cifra = new GraphicsPath())
            {
                // The origin is lifted 0.72 of the font size above the icon centre so the digits
                // sit roughly centred on it. With a path, the size is in pixels of the bitmap.
                cifra.AddString(texto, FontFamily.GenericSansSerif, (int)FontStyle.Bold, letra,
                    new PointF(x, medio - letra * 0.72f), StringFormat.GenericTypographic);
                // Layering order: a wide soft halo, then a dark outline at 22% of the font size,
                // then the fill on top, which covers the inner half of the outline.
                Sombra(g, cifra);
                using (Pen borde = new Pen(Color.FromArgb(210, 0, 0, 0), letra * 0.22f))
                {
                    borde.LineJoin = LineJoin.Round;
                    g.DrawPath(borde, cifra);
                }
                using (SolidBrush relleno = new SolidBrush(colorTexto)) g.FillPath(relleno, cifra);
            }
        }
        // Halo grueso y semitransparente para que la cifra y el icono se lean sobre el mapa.
        private static void Sombra(Graphics g, GraphicsPath p)
        {
            // The halo width is a fixed 4 px and does not follow the scale u.
            using (Pen s = new Pen(Color.FromArgb(120, 0, 0, 0), 4f)) { s.LineJoin = LineJoin.Round; g.DrawPath(s, p); }
        }
        // Corazón: dos lóbulos arriba que bajan a un punto.
        private static GraphicsPath Corazon(RectangleF r)
        {
            float x = r.X, y = r.Y, an = r.Width, al = r.Height;
            GraphicsPath p = new GraphicsPath();
            // Four Bezier segments run from the notch at mid-width, 30% down, around the left lobe
            // to the bottom point, then up the right side and back to the notch, each starting
            // where the previous one ended.
            p.AddBezier(x + an / 2f, y + al * 0.30f, x + an * 0.42f, y, x, y + al * 0.06f, x, y + al * 0.36f);
            p.AddBezier(x, y + al * 0.36f, x, y + al * 0.64f, x + an * 0.30f, y + al * 0.82f, x + an / 2f, y + al);
            p.AddBezier(x + an / 2f, y + al, x + an * 0.70f, y + al * 0.82f, x + an, y + al * 0.64f, x + an, y + al * 0.36f);
            p.AddBezier(x + an, y + al * 0.36f, x + an, y + al * 0.06f, x + an * 0.58f, y, x + an / 2f, y + al * 0.30f);
            p.CloseFigure();
            return p;
        }
        // Gota: un disco debajo y un triángulo que va a la punta.
        private static GraphicsPath Gota(RectangleF r)
        {
            float x = r.X, y = r.Y, an = r.Width, al = r.Height;
            float radio = an / 2f, cmx = x + radio, cmy = y + al - radio;
            // Winding fill makes the overlapping disc and triangle fill as one shape. The disc's
            // diameter equals the width and it rests on the bottom edge. The triangle's apex is at
            // top centre and its base lies just above the disc centre.
            GraphicsPath p = new GraphicsPath(FillMode.Winding);
            p.AddEllipse(x, cmy - radio, an, an);
            p.AddPolygon(new PointF[] { new PointF(cmx, y), new PointF(cmx + radio * 0.97f, cmy - radio * 0.22f), new PointF(cmx - radio * 0.97f, cmy - radio * 0.22f) });
            return p;
        }
        // Hueso: una barra con dos bolas en cada extremo, girada en diagonal.
        private static GraphicsPath Hueso(RectangleF r)
        {
            // The shape is built in local coordinates from 0, with the bar spanning the middle 68%
            // of the width and a pair of knobs at each end, and is moved into place afterwards.
            float an = r.Width, al = r.Height, barra = al * 0.26f, cab = al * 0.24f;
            GraphicsPath p = new GraphicsPath();
            p.AddRectangle(new RectangleF(an * 0.16f, (al - barra) / 2f, an * 0.68f, barra));
            p.AddEllipse(0f, (al - barra) / 2f - cab * 0.45f, cab, cab);
            p.AddEllipse(0f, (al + barra) / 2f - cab * 0.55f, cab, cab);
            p.AddEllipse(an - cab, (al - barra) / 2f - cab * 0.45f, cab, cab);
            p.AddEllipse(an - cab, (al + barra) / 2f - cab * 0.55f, cab, cab);
            using (Matrix m = new Matrix())
            {
                // The path rotates about its own local centre, and the offset to r is appended
                // after the rotation. Translating first would rotate the bone around the wrong
                // point.
                m.RotateAt(-35, new PointF(an / 2f, al / 2f));
                m.Translate(r.X, r.Y, MatrixOrder.Append);
                p.Transform(m);
            }
            return p;
        }
        private void Entregar(Bitmap lienzo, Rectangle sitio, double opacidad)
        {
            // The memory DC is made compatible with the screen DC so the bitmap selected into it
            // can be blitted to the layered window.
            IntPtr pantalla = GetDC(IntPtr.Zero), dc = CreateCompatibleDC(pantalla), bmp = IntPtr.Zero, previo = IntPtr.Zero;
            try
            {
                // This GDI bitmap is a separate handle owned here and is deleted in the finally
                // block.
                bmp = lienzo.GetHbitmap(Color.FromArgb(0));
                previo = SelectObject(dc, bmp);
                PUNTO destino = new PUNTO { X = sitio.X, Y = sitio.Y };
                TAM tam = new TAM { An = sitio.Width, Al = sitio.Height };
                PUNTO origen = new PUNTO { X = 0, Y = 0 };
                // Opacity is clamped to 0–255. For example, 0.5 gives Math.Round(127.5) = 128
                // (rounded to even), and 1.3 gives 332, which is clamped to 255.
                MEZCLA mezcla = new MEZCLA { Op = AC_SRC_OVER, Banderas = 0, Alfa = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(opacidad * 255))), Formato = AC_SRC_ALPHA };
                UpdateLayeredWindow(Handle, pantalla, ref destino, ref tam, dc, ref origen, 0, ref mezcla, ULW_ALPHA);
            }
            finally
            {
                // The DC's original object is restored first so the bitmap is no longer selected
                // when it is deleted, and only then are the memory DC and the screen DC released.
                if (previo != IntPtr.Zero) SelectObject(dc, previo);
                if (bmp != IntPtr.Zero) DeleteObject(bmp);
                DeleteDC(dc);
                ReleaseDC(IntPtr.Zero, pantalla);
            }
        }
    }
}
