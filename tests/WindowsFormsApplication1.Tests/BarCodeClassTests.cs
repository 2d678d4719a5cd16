/*
 * xUnit tests drive BarCodeClass with PictureBoxes and bitmaps, reading codes back through Decode
 * or ZXing and counting dark pixels to check where drawing lands. They also exercise Form1's
 * static printer-font buffer. Parallel runs are turned off for the whole assembly because tests
 * share that static buffer and files in the working directory.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsFormsApplication1.Tests
{
    public class BarCodeClassTests
    {
        readonly BarCodeClass code = new BarCodeClass();

        /// <summary>
        /// A pixel counts as dark only when it is mostly opaque, so a transparent pixel with black
        /// RGB is not dark.
        /// </summary>
        static bool Dark(Color c)
        {
            return c.A > 128 && c.GetBrightness() < 0.5f;
        }

        /// <summary>
        /// Copies the image into a Bitmap so any Image can be read; where limits which pixels are
        /// counted.
        /// </summary>
        static int CountDark(Image image, Func<int, int, bool> where)
        {
            Bitmap bitmap = new Bitmap(image);
            int n = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (where(x, y) && Dark(bitmap.GetPixel(x, y)))
                        n++;
            return n;
        }

        [Fact]
        public void BarCodeReadsBackWithLogoAndTurnsWithTheBox()
        {
            // 240 x 80 puts the centre at (120, 40), the pixel checked for the logo below.
            PictureBox box = new PictureBox { Width = 240, Height = 80 };
            code.CreateBarCode(box, "ABC-123", 0, 0, true);
            Assert.Equal("ABC-123", code.Decode(box).Text);
            // The logo, a white placeholder, covers the middle.
            code.CreateBarCode(box, "ABC-123", 1, 0, true);
            Assert.Equal(Color.White.ToArgb(), ((Bitmap)box.Image).GetPixel(120, 40).ToArgb());

            // The box has its width and height swapped; the image must match the box, and turning
            // it back by 270 degrees lets ZXing read it horizontally.
            PictureBox turned = new PictureBox { Width = 80, Height = 240 };
            code.CreateBarCode(turned, "ABC-123", 0, 90, false);
            Assert.Equal(turned.Size, turned.Image.Size);
            Bitmap back = new Bitmap(turned.Image);
            back.RotateFlip(RotateFlipType.Rotate270FlipNone);
            Assert.Equal("ABC-123", new ZXing.BarcodeReader().Decode(back).Text);
        }

        [Fact]
        public void EachTwoDimensionalCodeReadsBack()
        {
            foreach (int type in new[] { BarCodeClass.QR_CODE, BarCodeClass.PDF_417, BarCodeClass.DataMatrix })
            {
                PictureBox box = new PictureBox { Width = 200, Height = 200 };
                code.CreateQuickMark(box, "Label 42", 0, type, 0);
                ZXing.Result result = code.Decode(box);
                // The message names the code type that failed to read back.
                Assert.True(result != null, "type " + type);
                Assert.Equal("Label 42", result.Text);
            }
        }

        [Fact]
        public void TextIsDrawnInsideTheBox()
        {
            PictureBox box = new PictureBox { Width = 200, Height = 60 };
            code.CreateText(box, "Hello", new Font(FontFamily.GenericSansSerif, 20), 1, 1, 0);
            Assert.Equal(box.Size, box.Image.Size);
            // More than 50 dark pixels is a loose bound that only shows text was drawn.
            Assert.True(CountDark(box.Image, (x, y) => true) > 50);
        }

        static byte[,] PrinterFont(string text, int font_w, int font_h)
        {
            // The buffer is shared and cleared on each call, so it is cloned before the next call
            // overwrites it.
            Form1.LCD_SHOW_CN24x24_String(0, 0, Encoding.Default.GetBytes(text), font_w, font_h, 0);
            return (byte[,])Form1.hard_ziku_bmp.Clone();
        }

        [Fact]
        public void PrinterFontHasHalfWidthAsciiAndScalesByTheMultipliers()
        {
            // Each dot becomes a 2 x 3 block, so six times as many cells are set as at scale 1.
            byte[,] alone = PrinterFont("中", 2, 3);
            int set = alone.Cast<byte>().Count(b => b == 1);
            Assert.Equal(6 * PrinterFont("中", 1, 1).Cast<byte>().Count(b => b == 1), set);
            Assert.True(set > 0);

            // After one ASCII character the full-width one starts 12 dots on, times font_w.
            byte[,] after = PrinterFont("A中", 2, 3);
            // 48 x 72 is the scaled glyph area, 24 x 2 by 24 x 3; the offset 24 is the 12-dot
            // ASCII cell times font_w 2.
            for (int x = 0; x < 48; x++)
                for (int y = 0; y < 72; y++)
                    if (alone[x, y] == 1)
                        Assert.Equal(1, after[x + 24, y]);
        }

        [Fact]
        public void PrinterFontTextIsBlueWhereDotsAreSet()
        {
            PictureBox box = new PictureBox { Width = 60, Height = 30 };
            code.CreateVerText(box, "AB", 0, 1, 1, 0);
            Bitmap image = (Bitmap)box.Image;
            int blue = 0;
            for (int x = 0; x < 60; x++)
                for (int y = 0; y < 30; y++)
                {
                    bool isBlue = image.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb();
                    // Blue must appear exactly where the buffer is set and nowhere else.
                    Assert.Equal(Form1.hard_ziku_bmp[x, y] == 1, isBlue);
                    if (isBlue) blue++;
                }
            Assert.True(blue > 0);
        }

        [Fact]
        public void LineAndTableAreDarkOnlyWhereTheirLinesRun()
        {
            PictureBox line = new PictureBox { Width = 100, Height = 20 };
            code.CreateLine(line, 2, 0, 10, 100, 10);
            // All 100 pixels of row 10 are dark, and no pixel more than 2 rows from it is.
            Assert.Equal(100, CountDark(line.Image, (x, y) => y == 10));
            Assert.Equal(0, CountDark(line.Image, (x, y) => Math.Abs(y - 10) > 2));

            // 2 rows and 2 columns of 47 x 27 in a 100 x 60 box with 2 px lines.
            PictureBox table = new PictureBox { Width = 100, Height = 60 };
            code.CreateTable(table, 2, 2, 2);
            Bitmap image = new Bitmap(table.Image);
            // Points on the top, middle and bottom lines and the left, middle and right lines must
            // be dark.
            foreach (Point p in new[] { new Point(50, 1), new Point(50, 28), new Point(50, 55), new Point(1, 14), new Point(48, 40), new Point(95, 14) })
                Assert.True(Dark(image.GetPixel(p.X, p.Y)), p.ToString());
            // Keeps x % 47 in 10..38 and y % 27 in 7..21, the inside of each cell, where no dot
            // may be dark.
            Assert.Equal(0, CountDark(image, (x, y) => Math.Abs(x % 47 - 24) < 15 && Math.Abs(y % 27 - 14) < 8));

            // With 4 px lines the column dividers stand upright: the same dots are dark near the
            // top and the bottom of a row.
            code.CreateTable(table, 4, 2, 2);
            image = new Bitmap(table.Image);
            for (int x = 0; x < 100; x++)
                Assert.True(Dark(image.GetPixel(x, 8)) == Dark(image.GetPixel(x, 20)), "x " + x);
        }

        [Fact]
        public void PictureThresholdGivesBlackAndWhiteAndInvertSwapsThem()
        {
            // The file sits in the working directory, shared with other tests.
            string file = Path.GetFullPath("picture.png");
            Bitmap source = new Bitmap(40, 20);
            using (Graphics g = Graphics.FromImage(source))
            {
                // Gray 60 is under threshold 128 and becomes black; gray 200 becomes white.
                g.FillRectangle(new SolidBrush(Color.FromArgb(60, 60, 60)), 0, 0, 20, 20);
                g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), 20, 0, 20, 20);
            }
            source.Save(file);
            foreach (int fb in new[] { 0, 1 })
            {
                PictureBox box = new PictureBox { Width = 40, Height = 20 };
                code.CreatePicture(box, file, 128, fb, 0, 0);
                Bitmap image = code.WhiteAndBlack((Bitmap)box.Image, 128, fb, 0, 0);
                for (int x = 0; x < 40; x++)
                    for (int y = 0; y < 20; y++)
                    {
                        // The left half is black unless invert is on, which swaps the halves.
                        bool black = (x < 20) != (fb == 1);
                        Assert.Equal(black ? Color.Black.ToArgb() : Color.White.ToArgb(), image.GetPixel(x, y).ToArgb());
                    }
            }
        }

        [Fact]
        public void DitheredRampRunsFromMostlyBlackToMostlyWhite()
        {
            // Column x has gray level x, from 0 to 255.
            Bitmap ramp = new Bitmap(256, 40);
            for (int x = 0; x < 256; x++)
                for (int y = 0; y < 40; y++)
                    ramp.SetPixel(x, y, Color.FromArgb(x, x, x));
            Bitmap image = code.WhiteAndBlack(ramp, 128, 0, 1, 0);
            double[] white = new double[8];
            for (int x = 0; x < 256; x++)
                for (int y = 0; y < 40; y++)
                    if (image.GetPixel(x, y).R == 255)
                        white[x / 32] += 1.0 / (32 * 40);
            Assert.True(white[0] < 0.2, "darkest eighth: " + white[0]);
            Assert.True(white[7] > 0.8, "lightest eighth: " + white[7]);
            // The white fraction must never drop from one eighth to the next.
            for (int i = 1; i < 8; i++)
                Assert.True(white[i] >= white[i - 1], string.Join(", ", white));
        }

        [Fact]
        public void RotateTurnsThePictureByNinetyDegrees()
        {
            Bitmap bitmap = new Bitmap(40, 40);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // The black square sits at x 0..9, y 15..24, the middle of the left edge; the
                // assertions expect it at the top middle after the turn.
                g.FillRectangle(Brushes.Black, 0, 15, 10, 10);
            }
            Bitmap turned = BarCodeClass.picRotate(bitmap, 90);
            Assert.True(Dark(turned.GetPixel(20, 5)));
            Assert.False(Dark(turned.GetPixel(5, 20)));
        }
    }
}
