using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
namespace IslaDiablito {
    /// <summary>
    /// Arranque: pinta la capa una vez con lo que da la línea de órdenes y la deja en pantalla.
    /// </summary>
    internal static class Programa
    {
        // Takes "x y width height opacity [data]", for example: 20 30 200 200 0.9 "3;12;."
        [STAThread]
        private static void Main(string[] args)
        {
            Rectangle sitio = new Rectangle(int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]));
            double opacidad = double.Parse(args[4], CultureInfo.InvariantCulture);
            new Avisos().Pintar(sitio, opacidad, args.Length > 5 ? args[5] : "");
            // The overlay stays up until the process is ended.
            Application.Run();
        }
    }
}
