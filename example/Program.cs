/*
 * Command-line example that loads the LEFT and RIGHT images, composes them with
 * stereoToolsMain.compImage using the numeric TYPE, and prints the result's size and frame size.
 * WIDTH defaults to the left image's width, and PARALLAX and CAMALIGN default to 0.
 */
using System;
using System.Drawing;

using stereoToolset;

namespace stereoToolsetExample
{
    class Program
    {
        static int Main(string[] args)
        {
            // Four arguments are required; with fewer, the program prints usage and exits with
            // code 1.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: example LEFT RIGHT TYPE OUTPUT [WIDTH [PARALLAX [CAMALIGN]]]");
                return 1;
            }
            Bitmap left = new Bitmap(args[0]);
            Bitmap right = new Bitmap(args[1]);
            int width = args.Length > 4 ? int.Parse(args[4]) : left.Width;
            int parallax = args.Length > 5 ? int.Parse(args[5]) : 0;
            int camAlign = args.Length > 6 ? int.Parse(args[6]) : 0;

            stereoToolsMain tools = new stereoToolsMain();
            // Passing true with the OUTPUT path makes compImage also write the composed image to
            // that file, as the save test relies on.
            Bitmap result = tools.compImage(width, left, right, int.Parse(args[2]), true, parallax, camAlign, 0, args[3]);
            Console.WriteLine("{0} x {1}, {2} bytes", result.Width, result.Height, tools.getframesize(result));
            return 0;
        }
    }
}
