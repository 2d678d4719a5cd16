/*
 * Tests myPrint's flattening of the canvas and each printer job builder, comparing the returned
 * bytes with expected commands and sizes. Builders that send their own jobs write to device files,
 * which the tests provide as empty files in a usb folder under the working directory. Jobs are
 * turned into text byte for byte so command strings and data offsets can be checked together.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class MyPrintTests
    {
        readonly myPrint printer = new myPrint();

        static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }

        /// <summary>
        /// A canvas with one black element at its top left, 8 dots square.
        /// </summary>
        static MyPicture Canvas(int width, int height)
        {
            MyPicture canvas = new MyPicture { Width = width, Height = height, BackColor = Color.White };
            // The black 8 x 8 element makes the first 8 dots of the top rows dark.
            canvas.Controls.Add(new PictureBox { Bounds = new Rectangle(0, 0, 8, 8), Image = Filled(8, 8, Color.Black) });
            return canvas;
        }

        static string Text(List<byte> job)
        {
            // Code page 28591 maps each byte to one char of the same value, so text[i] equals
            // job[i].
            return Encoding.GetEncoding(28591).GetString(job.ToArray());
        }

        /// <summary>
        /// The device folder named by App.config, holding only the given device files.
        /// </summary>
        static string Devices(params string[] names)
        {
            // The folder is rebuilt so only the named device files exist.
            string folder = Path.GetFullPath("usb");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            foreach (string name in names)
                File.WriteAllBytes(Path.Combine(folder, name), new byte[0]);
            return folder;
        }

        [Fact]
        public void CanvasDrawsChildrenInZOrderOnWhiteLeavingMarkedOnesOut()
        {
            MyPicture canvas = new MyPicture { Width = 100, Height = 50 };
            PictureBox bottom = new PictureBox { Bounds = new Rectangle(0, 0, 50, 50), Image = Filled(50, 50, Color.Black) };
            PictureBox top = new PictureBox { Bounds = new Rectangle(25, 0, 50, 50), Image = Filled(50, 50, Color.Red) };
            canvas.Controls.Add(bottom);
            canvas.Controls.Add(top);
            // Top covers bottom where they overlap at x 25..49, so pixel 40 reads red.
            top.BringToFront();
            canvas.Controls.Add(new PictureBox { Name = "Shadow_Pic1", Bounds = new Rectangle(80, 0, 10, 50), Image = Filled(10, 50, Color.Black) });
            canvas.Controls.Add(new PictureBox { Name = "VerPic1", Bounds = new Rectangle(90, 0, 10, 50), Image = Filled(10, 50, Color.Black) });

            Bitmap label = printer.Great_HB(canvas);
            Assert.Equal(Color.Black.ToArgb(), label.GetPixel(10, 10).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), label.GetPixel(40, 10).ToArgb());
            Assert.Equal(Color.White.ToArgb(), label.GetPixel(85, 10).ToArgb());
            Assert.Equal(Color.White.ToArgb(), label.GetPixel(95, 10).ToArgb());
        }

        [Fact]
        public void OldModelJobGoesToTheSecondPrinterWhenOnlyItExists()
        {
            string folder = Devices("08c5_0306");
            List<byte> job = printer.printPicture(Canvas(16, 8));
            // One 8-dot band: ESC prefix, 16 columns, then 13.
            Assert.Equal(13 + 16 + 1, job.Count);
            // The first column byte is 0xFF: all 8 dots of that column are dark.
            Assert.Equal(0xFF, job[13]);
            Assert.Equal(job, File.ReadAllBytes(Path.Combine(folder, "08c5_0306")));
            // The first printer's file was never made, so opening it fails and the job goes to the
            // second.
            Assert.False(File.Exists(Path.Combine(folder, "09c5_0588")));
        }

        [Fact]
        public void BitmapPrinterJobIsWrittenThroughUsb()
        {
            string folder = Devices("04a9_5750");
            List<byte> job = printer.printbmp(Filled(16, 16, Color.Black));
            Assert.Equal(2 * (8 + 16 + 1), job.Count);
            Assert.Equal(job, File.ReadAllBytes(Path.Combine(folder, "04a9_5750")));
        }

        [Fact]
        public void TsplJobHasCommandsAroundTheBitmapData()
        {
            foreach (bool a100 in new[] { false, true })
            {
                // Label 10 x 2 mm, gap 3, 4 copies, density 8; the 80-dot canvas gives 10 bytes a
                // row.
                string text = Text(printer.printPicture_TSPL(Canvas(80, 16), 10, 2, 3, 4, 8, a100));
                string head = "SIZE 10 mm, 2 mm\r\nGAP 3 mm,0 mm\r\nDENSITY 8\r\nDIRECTION " + (a100 ? "0,0" : "1,0") + "\r\n";
                Assert.StartsWith(head, text);
                string bitmap = "CLS\r\nBITMAP 0,0,10,16,1,";
                int data = text.IndexOf(bitmap) + bitmap.Length;
                // Exactly 10 x 16 data bytes lie between the BITMAP command and PRINT.
                Assert.Equal(data + 10 * 16 + "PRINT 1,4\r\n".Length, text.Length);
                Assert.EndsWith("PRINT 1,4\r\n", text);
                // A dark dot is bit 0, a light one bit 1.
                Assert.Equal(0, text[data]);
                // The first byte covers the 8 black dots; the second covers only white.
                Assert.Equal(0xFF, text[data + 1]);
            }

            // A width of 84 dots takes 11 bytes a row.
            string odd = Text(printer.printPicture_TSPL(Canvas(84, 16), 10, 2, 3, 4, 8, false));
            Assert.Contains("BITMAP 0,0,11,16,1,", odd);

            // Only the BITMAP command and data at (5, 6), with no setup or PRINT around it.
            string eightDot = Text(printer.Picture_to_TSPLBMP_Data(Canvas(84, 16), 5, 6));
            Assert.StartsWith("BITMAP 5, 6, 11,16,1,", eightDot);
            Assert.Equal("BITMAP 5, 6, 11,16,1,".Length + 11 * 16, eightDot.Length);
        }

        [Fact]
        public void V10AndV300HeadersCarrySizesTimesTenLowByteFirst()
        {
            // One dark dot at (0, 0) in an otherwise white 16 x 300 image.
            Bitmap bmp = Filled(16, 300, Color.White);
            bmp.SetPixel(0, 0, Color.Black);

            List<byte> v10 = printer.printPicture_v10(bmp, 30, 40, 2, 8, 1);
            Assert.Equal(new byte[] { 28, 33, 8, 28, 41, 144, 1, 44, 1, 1 }, v10.Take(10));
            Assert.Equal(20, v10[25]);
            Assert.Equal(new byte[] { 2, 0, 44, 1 }, v10.Skip(40).Take(4));
            // The 16-dot width gives 2 bytes a row, for 300 rows.
            Assert.Equal(44 + 300 * 2 + 2, v10.Count);
            // The dark dot at x 0 is the high bit of the first data byte.
            Assert.Equal(0x80, v10[44]);
            // A width of 20 dots takes 3 bytes a row.
            Assert.Equal(3, printer.printPicture_v10(Filled(20, 8, Color.White), 30, 40, 2, 8, 1)[40]);

            List<byte> v300 = printer.printPicture_v300(bmp, 30, 40, 2, 8, 1);
            Assert.Equal(new byte[] { 28, 33, 8, 27, 41, 144, 1, 44, 1, 144, 1, 20, 28, 37, 2 }, v300.Take(15));
            Assert.Equal(new byte[] { 27, 0x19, 1, 3, 0, 0x80, 0 }, v300.Skip(25).Take(7));
            // In this job each of the 300 rows takes 7 bytes.
            Assert.Equal(25 + 300 * 7 + 5, v300.Count);
        }
    }
}
