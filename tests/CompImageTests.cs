/*
 * xUnit tests that fix compImage's behaviour by type number. Types 1 to 12 are anaglyphs that take
 * each colour channel from one view, 13 and 14 interlace rows, 15 to 18 place both views side by
 * side or stacked, and 19 and 20 give a single view. The helpers build small 8×4 views, either in
 * flat colours or in colours that encode the column, so each result pixel shows which view and
 * column it came from. Further tests cover the parallax and alignment shifts, cropping or padding
 * to the output width, the file format written on save, and getframesize.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Xunit;

using stereoToolset;

namespace stereoToolset.Tests
{
    public class CompImageTests
    {
        static readonly Color Red = Color.FromArgb(200, 0, 0);
        static readonly Color Blue = Color.FromArgb(0, 0, 200);

        /// <summary>
        /// A view whose column x has the colour that colourAt gives for x.
        /// </summary>
        static Bitmap View(Func<int, Color> colourAt, int width = 8, int height = 4)
        {
            Bitmap view = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    view.SetPixel(x, y, colourAt(x));
            return view;
        }

        /// <summary>
        /// An 8×4 view in one colour.
        /// </summary>
        static Bitmap Flat(Color colour)
        {
            return View(x => colour);
        }

        /// <summary>
        /// Passes false and a null path, so the image is only returned and never saved. The width
        /// defaults to the views' 8 columns, so nothing is cropped or padded.
        /// </summary>
        static Bitmap Compose(int type, Bitmap left, Bitmap right, int outputSizeX = 8, int parallax = 0, int camAlign = 0)
        {
            return new stereoToolsMain().compImage(outputSizeX, left, right, type, false, parallax, camAlign, 0, null);
        }

        /// <summary>
        /// Only valid when one view is grey and the other black: the side whose value is nonzero is
        /// the source, and both or neither nonzero gives '?'.
        /// </summary>
        static char Source(int fromLeft, int fromRight)
        {
            if (fromLeft > 0 && fromRight == 0)
                return 'L';
            if (fromRight > 0 && fromLeft == 0)
                return 'R';
            return '?';
        }

        // The channels are given as red, green, blue: L when it comes from the left view, R from the right.
        [Theory]
        [InlineData(1, "LRR")]
        [InlineData(2, "LLR")]
        [InlineData(3, "RLR")]
        [InlineData(4, "LRR")]
        [InlineData(5, "LLR")]
        [InlineData(6, "RLR")]
        [InlineData(7, "LRR")]
        [InlineData(8, "LLR")]
        [InlineData(9, "RLR")]
        [InlineData(10, "LRR")]
        [InlineData(11, "LLR")]
        [InlineData(12, "RLR")]
        public void AnaglyphTakesEachChannelFromItsView(int type, string views)
        {
            Color grey = Color.FromArgb(100, 100, 100);
            // Grey against black and then black against grey shows each channel's source. For type
            // 2, red and green are 100 only in the first result and blue only in the second,
            // giving LLR.
            Color left = Compose(type, Flat(grey), Flat(Color.Black)).GetPixel(3, 1);
            Color right = Compose(type, Flat(Color.Black), Flat(grey)).GetPixel(3, 1);

            Assert.Equal(views, new string(new[] { Source(left.R, right.R), Source(left.G, right.G), Source(left.B, right.B) }));
        }

        [Fact]
        public void ColourAnaglyphKeepsTheChannelValues()
        {
            // Type 1 copies red 200 from the left view and green 150 and blue 90 from the right,
            // without mixing or scaling.
            Bitmap result = Compose(1, Flat(Color.FromArgb(200, 10, 20)), Flat(Color.FromArgb(30, 150, 90)));

            Assert.Equal(Color.FromArgb(200, 150, 90).ToArgb(), result.GetPixel(5, 2).ToArgb());
        }

        [Theory]
        [InlineData(13)]
        [InlineData(14)]
        public void InterlaceTakesEvenRowsFromTheRightView(int type)
        {
            // Rows 0 and 2 must come out blue and rows 1 and 3 red for both interlace types.
            Bitmap result = Compose(type, Flat(Red), Flat(Blue));

            Assert.Equal(Blue.ToArgb(), result.GetPixel(2, 0).ToArgb());
            Assert.Equal(Red.ToArgb(), result.GetPixel(2, 1).ToArgb());
            Assert.Equal(Blue.ToArgb(), result.GetPixel(2, 2).ToArgb());
            Assert.Equal(Red.ToArgb(), result.GetPixel(2, 3).ToArgb());
        }

        [Theory]
        [InlineData(15, 2, 1, true)]
        [InlineData(16, 2, 1, false)]
        [InlineData(17, 1, 2, true)]
        [InlineData(18, 1, 2, false)]
        public void LayoutsPlaceBothViews(int type, int across, int down, bool leftFirst)
        {
            Bitmap result = Compose(type, Flat(Red), Flat(Blue));

            // across and down count the views in each direction, so type 15 gives 16×4 and type 17
            // gives 8×8.
            Assert.Equal(new Size(8 * across, 4 * down), result.Size);
            // Pixel (1,1) lies in the first view placed and the opposite corner in the second,
            // which fixes their order.
            Assert.Equal((leftFirst ? Red : Blue).ToArgb(), result.GetPixel(1, 1).ToArgb());
            Assert.Equal((leftFirst ? Blue : Red).ToArgb(), result.GetPixel(8 * across - 2, 4 * down - 2).ToArgb());
        }

        [Theory]
        [InlineData(19, true)]
        [InlineData(20, false)]
        public void SingleViewGivesOneView(int type, bool left)
        {
            Bitmap result = Compose(type, Flat(Red), Flat(Blue));

            // A single view keeps the 8×4 size of the input.
            Assert.Equal(new Size(8, 4), result.Size);
            Assert.Equal((left ? Red : Blue).ToArgb(), result.GetPixel(4, 2).ToArgb());
        }

        // Each view's column x is 10x + 5 in its own channel, so a pixel tells which column it came from.
        static Bitmap LeftColumns()
        {
            return View(x => Color.FromArgb(10 * x + 5, 0, 0));
        }

        static Bitmap RightColumns()
        {
            return View(x => Color.FromArgb(0, 0, 10 * x + 5));
        }

        // With a parallax of 4, column x shows the left view's column 4 on an odd row and the right view's
        // column 0 on an even row; a column whose source leaves the row is black.
        [Theory]
        [InlineData(1, 0, 7)]
        [InlineData(2, 2, 6)]
        [InlineData(3, 4, 3)]
        public void ConvergenceShiftsTheViews(int camAlign, int x, int blackX)
        {
            // Type 13 is used so that odd rows show the left view and even rows the right. The
            // cases show camAlign 1 shifting only the left view by the full 4 columns, 2 splitting
            // the shift 2 and 2, and 3 shifting only the right view.
            Bitmap result = Compose(13, LeftColumns(), RightColumns(), 8, 4, camAlign);

            Assert.Equal(45, result.GetPixel(x, 1).R);
            Assert.Equal(5, result.GetPixel(x, 0).B);
            Assert.Equal(Color.Black.ToArgb(), result.GetPixel(blackX, 0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), result.GetPixel(blackX, 1).ToArgb());
        }

        // The views are 8 columns wide: 4 keeps columns 2 to 5, and 12 adds two black columns on each side.
        [Theory]
        [InlineData(13)]
        [InlineData(19)]
        public void OutputSizeCropsTheCentre(int type)
        {
            Bitmap narrow = Compose(type, LeftColumns(), RightColumns(), 4);
            Bitmap wide = Compose(type, LeftColumns(), RightColumns(), 12);

            // At width 4, result columns 0 and 3 hold source columns 2 and 5 (R 25 and 55). At
            // width 12, source columns 0 and 7 (R 5 and 75) sit at 2 and 9, with black at 1 and
            // 10.
            Assert.Equal(new Size(4, 4), narrow.Size);
            Assert.Equal(25, narrow.GetPixel(0, 1).R);
            Assert.Equal(55, narrow.GetPixel(3, 1).R);
            Assert.Equal(new Size(12, 4), wide.Size);
            Assert.Equal(Color.Black.ToArgb(), wide.GetPixel(1, 1).ToArgb());
            Assert.Equal(5, wide.GetPixel(2, 1).R);
            Assert.Equal(75, wide.GetPixel(9, 1).R);
            Assert.Equal(Color.Black.ToArgb(), wide.GetPixel(10, 1).ToArgb());
        }

        [Theory]
        [InlineData(14, "49492A00")]
        [InlineData(15, "FFD8FF")]
        public void SavesTiffUpToType14AndJpegAfter(int type, string magic)
        {
            // A unique temporary name keeps runs apart, and the finally block deletes the file
            // even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".img");
            try
            {
                new stereoToolsMain().compImage(8, Flat(Red), Flat(Blue), type, true, 0, 0, 0, path);

                // Reads as many bytes as the hex string has pairs and compares them as hex. Type
                // 14 must start with the little-endian TIFF header and type 15 with the JPEG start
                // marker.
                byte[] head = new byte[magic.Length / 2];
                using (FileStream file = File.OpenRead(path))
                    file.Read(head, 0, head.Length);
                Assert.Equal(magic, BitConverter.ToString(head).Replace("-", ""));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FrameSizeCountsTheStride()
        {
            // Five 24-bit pixels take 15 bytes, padded to a stride of 16.
            Assert.Equal(16 * 3, new stereoToolsMain().getframesize(new Bitmap(5, 3, PixelFormat.Format24bppRgb)));
        }
    }
}
