/*
 * These tests paint the Avisos overlay from a rectangle, an opacity and semicolon-separated
 * fields, and read the frame it rendered back as a bitmap. The frame comes from a temporary file
 * named in the AVISOS_PNG environment variable. The Cuadro helpers set that variable before each
 * Pintar call, so the frame lands in a new file. Vacio checks a region by alpha, and Iguales
 * compares two frames pixel by pixel. The facts cover visibility, icons with or without numbers,
 * missing and extra fields, the size cap, and opacity as alpha.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;
namespace IslaDiablito {
    /// <summary>
    /// Pinta la capa como el arranque y lee el cuadro que el suplente de user32 escribe en AVISOS_PNG.
    /// </summary>
    public class AvisosTests
    {
        private static readonly Rectangle Sitio = new Rectangle(20, 30, 200, 200);
        // At a height of 200, u = 2: rows at y 14, 60 and 106, each 30 px high; numbers start at x 36 or 47.
        private static readonly Rectangle CifraSalud = new Rectangle(36, 14, 60, 30), CifraSangre = new Rectangle(47, 60, 60, 30), CifraHueso = new Rectangle(47, 106, 60, 30);

        /// <summary>
        /// The environment variable is process-wide, so it is reset to a fresh temp path on every
        /// call. Pintar must run only after it is set. new Bitmap(path) keeps the file open, so the
        /// pixels are copied into a detached bitmap before the file is deleted.
        /// </summary>
        private static Bitmap Cuadro(Avisos avisos, Rectangle sitio, double opacidad, string datos)
        {
            string ruta = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("AVISOS_PNG", ruta);
            avisos.Pintar(sitio, opacidad, datos);
            using (Bitmap leido = new Bitmap(ruta)) { Bitmap copia = new Bitmap(leido); File.Delete(ruta); return copia; }
        }

        /// <summary>
        /// This overload creates and disposes its own Avisos, for tests that only need the frame.
        /// </summary>
        private static Bitmap Cuadro(Rectangle sitio, double opacidad, string datos)
        {
            using (Avisos avisos = new Avisos()) return Cuadro(avisos, sitio, opacidad, datos);
        }

        /// <summary>
        /// Returns true only when every pixel in zona has alpha 0. The zone must lie inside the
        /// bitmap, or GetPixel throws.
        /// </summary>
        private static bool Vacio(Bitmap b, Rectangle zona)
        {
            for (int y = zona.Top; y < zona.Bottom; y++)
                for (int x = zona.Left; x < zona.Right; x++)
                    if (b.GetPixel(x, y).A != 0) return false;
            return true;
        }

        /// <summary>
        /// Compares only the first alto rows, across the width of a, so b must be at least as
        /// large.
        /// </summary>
        private static void Iguales(Bitmap a, Bitmap b, int alto)
        {
            for (int y = 0; y < alto; y++)
                for (int x = 0; x < a.Width; x++)
                    Assert.Equal(a.GetPixel(x, y), b.GetPixel(x, y));
        }

        [Fact]
        public void Pintar_MuestraLaVentanaConLosTresIconosYSusCifras()
        {
            using (Avisos avisos = new Avisos())
            using (Bitmap cuadro = Cuadro(avisos, Sitio, 1, "3;12;."))
            {
                Assert.True(avisos.Visible);
                Assert.Equal(Sitio, avisos.Bounds);
                Assert.Equal(Sitio.Size, cuadro.Size);
                // Each sample point falls inside one icon. The tests expect a mostly green heart,
                // a red drop and a near-white bone.
                Color corazon = cuadro.GetPixel(16, 29), gota = cuadro.GetPixel(24, 84), hueso = cuadro.GetPixel(27, 121);
                Assert.True(corazon.G > 180 && corazon.R < 100 && corazon.B < 150, corazon.ToString());
                Assert.True(gota.R > 180 && gota.G < 80 && gota.B < 100, gota.ToString());
                Assert.True(hueso.R > 200 && hueso.G > 200 && hueso.B > 200, hueso.ToString());
                Assert.False(Vacio(cuadro, CifraSalud));
                Assert.False(Vacio(cuadro, CifraSangre));
            }
        }

        [Fact]
        public void SinNadaQueMostrarOConEsconder_SeEsconde()
        {
            using (Avisos avisos = new Avisos())
            {
                // Before each case, "3" makes the overlay visible again, so any hiding comes from
                // that input alone.
                foreach (string datos in new[] { "", null, ";;" })
                {
                    avisos.Pintar(Sitio, 1, "3");
                    Assert.True(avisos.Visible);
                    avisos.Pintar(Sitio, 1, datos);
                    Assert.False(avisos.Visible);
                }
                avisos.Pintar(Sitio, 1, "3");
                avisos.Esconder();
                Assert.False(avisos.Visible);
            }
        }

        [Fact]
        public void Punto_DibujaElIconoSinCifra()
        {
            using (Bitmap cuadro = Cuadro(Sitio, 1, ".;2;."))
            {
                Assert.True(cuadro.GetPixel(16, 29).A > 0);
                Assert.True(cuadro.GetPixel(27, 121).A > 0);
                Assert.True(Vacio(cuadro, CifraSalud));
                Assert.True(Vacio(cuadro, CifraHueso));
                Assert.False(Vacio(cuadro, CifraSangre));
            }
        }

        [Fact]
        public void PartesQueFaltanQuedanVaciasYLasDeMasSeIgnoran()
        {
            // With only the first field, everything from y 50 down stays transparent.
            using (Bitmap solo = Cuadro(Sitio, 1, "3"))
                Assert.True(Vacio(solo, new Rectangle(0, 50, 200, 150)));
            using (Bitmap tres = Cuadro(Sitio, 1, "3;2;1"))
            using (Bitmap cuatro = Cuadro(Sitio, 1, "3;2;1;9"))
                Iguales(tres, cuatro, 200);
        }

        [Fact]
        public void PorEncimaDe240LosIconosNoCrecen()
        {
            // Frames 240 and 400 high must match in their top 240 rows. The extra 160 rows stay
            // empty.
            using (Bitmap tope = Cuadro(new Rectangle(0, 0, 200, 240), 1, "3;2;1"))
            using (Bitmap alto = Cuadro(new Rectangle(0, 0, 200, 400), 1, "3;2;1"))
            {
                Iguales(tope, alto, 240);
                Assert.True(Vacio(alto, new Rectangle(0, 240, 200, 160)));
            }
        }

        /// <summary>
        /// 0.5 × 255 = 127.5, which the test expects as 128. 1.3 is expected to be capped at 255.
        /// </summary>
        [Theory]
        [InlineData(0.5, 128)]
        [InlineData(1.3, 255)]
        public void LaOpacidadEsElAlfaDelCuadro(double opacidad, int alfa)
        {
            // Takes the highest alpha anywhere in the frame, which should be the opacity applied
            // to fully drawn pixels.
            int mayor = 0;
            using (Bitmap cuadro = Cuadro(Sitio, opacidad, "3;12;."))
                for (int y = 0; y < cuadro.Height; y++)
                    for (int x = 0; x < cuadro.Width; x++)
                        mayor = Math.Max(mayor, cuadro.GetPixel(x, y).A);
            Assert.Equal(alfa, mayor);
        }
    }
}
