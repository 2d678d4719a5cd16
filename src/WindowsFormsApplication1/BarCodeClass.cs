/*
 * Renders barcodes, QR-type codes, text, bitmap-font text, lines, tables and loaded pictures into
 * bitmaps sized from a PictureBox and sets each as its Image, using ZXing to encode and decode.
 * CreateBarCode, CreateText and CreateVerText swap the box's width and height for a 90 or 270
 * rotation and draw upright. They then pass the bitmap to RotateImg with 360 minus the rotation.
 * RotateImg disposes its input and returns a new canvas sized for the turned bounds. WhiteAndBlack
 * reduces an image to black and white before the same rotation, and DocementBase opens print
 * dialogs for itself.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing.Printing;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using ZXing.QrCode;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace WindowsFormsApplication1
{
    class BarCodeClass
    {
        /// <summary>
        /// Format codes for qr_type in CreateQuickMark; any other value, MAXICODE included, falls
        /// back to QR_CODE.
        /// </summary>
        public const int QR_CODE = 1;
        public const int PDF_417 = 2;
        public const int DataMatrix = 3;
        public const int MAXICODE = 4;
        /// <summary>
        /// Turns bmp about its centre onto a canvas of the same size, so parts that turn outside
        /// the original bounds are cut off, such as the ends of a 300x100 image turned 90 degrees;
        /// bmp itself is not disposed.
        /// </summary>
        public static Bitmap picRotate(Bitmap bmp, int angle)
        {
            Bitmap returnBmp = new Bitmap(bmp.Width, bmp.Height);
            Graphics g = Graphics.FromImage(returnBmp);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.TranslateTransform(bmp.Width / 2f, bmp.Height / 2f);  //矩阵平移
            g.RotateTransform(angle);  //矩阵旋转
            g.TranslateTransform(-bmp.Width / 2f, -bmp.Height / 2f);  //移动到原点-坐标系统移动到左上角
            g.DrawImage(bmp, new System.Drawing.Point(0, 0));  //绘图   
            g.TranslateTransform(0, 0);
            g.Dispose();
            return returnBmp;
        }
        /// <summary>
        /// Encodes Contents as a CODE_128 linear barcode; pure is inverted into PureBarcode, so
        /// passing true asks ZXing to print the readable text under the bars.
        /// </summary>
        public void CreateBarCode(PictureBox pictureBox1, string Contents, int logodisp, int rotation, bool pure)
        {
            ZXing.Common.EncodingOptions options = null;
            ZXing.BarcodeWriter bc = null;
            // With swapped sides the turned result fits the box: a 300x100 box with rotation 90
            // encodes at 100x300, and RotateImg turns that back to 300x100.
            if (rotation == 90 || rotation == 270)
            {
                options = new ZXing.Common.EncodingOptions { Width = pictureBox1.Height, Height = pictureBox1.Width,  PureBarcode = !pure };
            }
            else
            {
                options = new ZXing.Common.EncodingOptions { Width = pictureBox1.Width, Height = pictureBox1.Height,  PureBarcode = !pure };
            }
            bc = new ZXing.BarcodeWriter();
            bc.Format = ZXing.BarcodeFormat.CODE_128;
            bc.Options = options;
            Bitmap bitmap;
            bitmap = bc.Write(Contents);
            // White becomes transparent before the logo is drawn, so white areas of the logo stay
            // opaque.
            bitmap.MakeTransparent(Color.White);
            if (logodisp != 0)
            {
                // Any nonzero logodisp draws Resource/ver.png, a path relative to the working
                // directory, scaled into a centred rectangle half the bitmap's size; for a 200x200
                // code that is 100x100 at (50,50).
                Bitmap logo2 = new Bitmap("Resource/ver.png");
                Graphics g = Graphics.FromImage(bitmap);

                Rectangle logo_rect; //用于确定在哪个区域进行画图
                logo_rect = new Rectangle();
                logo_rect.Width = bitmap.Width / 2;
                logo_rect.Height = bitmap.Height / 2;
                logo_rect.X = bitmap.Width / 2 - logo_rect.Width / 2;
                logo_rect.Y = bitmap.Height / 2 - logo_rect.Height / 2;
                g.DrawImage(logo2, logo_rect);
                g.Dispose();
                logo2.Dispose();
            }
            // RotateImg disposes bitmap, so only the returned image is kept; rotation 0 passes
            // 360, which its modulo reduces to 0.
            pictureBox1.Image = RotateImg(bitmap, 360 - rotation);
        }
        /// <summary>
        /// Encodes Contents as QR, PDF417 or Data Matrix as UTF-8 with no ECI segment and no
        /// margin; an empty string shows a message and leaves the PictureBox untouched. The encoder
        /// always gets the box's own width and height, so on a non-square box a 90 or 270 rotation
        /// yields an image with swapped sides.
        /// </summary>
        public void CreateQuickMark(PictureBox pictureBox1, string Contents, int logodisp, int qr_type, int rotation)
        {
            if (Contents == String.Empty)
            {
                MessageBox.Show("输入内容不能为空！");
                return;
            }

            ZXing.Common.EncodingOptions options = null;
            ZXing.BarcodeWriter bc = null;

            options = new QrCodeEncodingOptions
            {
                DisableECI = true,
                CharacterSet = "UTF-8",
                Width = pictureBox1.Width,
                Height = pictureBox1.Height,
                Margin = 0 //设置白边 
            };

            bc = new ZXing.BarcodeWriter();
            if (qr_type == QR_CODE)
                bc.Format = ZXing.BarcodeFormat.QR_CODE;
            else if (qr_type == PDF_417)
                bc.Format = ZXing.BarcodeFormat.PDF_417;
            else if (qr_type == DataMatrix)
                bc.Format = ZXing.BarcodeFormat.DATA_MATRIX;
            else
                bc.Format = ZXing.BarcodeFormat.QR_CODE;
            bc.Options = options;
            Bitmap bitmap;
            bitmap = bc.Write(Contents);
            bitmap.MakeTransparent(Color.White);
            if (logodisp != 0)
            {
                Bitmap logo2 = new Bitmap("Resource/ver.png");
                Graphics g = Graphics.FromImage(bitmap);

                Rectangle logo_rect; //用于确定在哪个区域进行画图
                logo_rect = new Rectangle();
                logo_rect.Width = bitmap.Width / 2;
                logo_rect.Height = bitmap.Height / 2;
                logo_rect.X = bitmap.Width / 2 - logo_rect.Width / 2;
                logo_rect.Y = bitmap.Height / 2 - logo_rect.Height / 2;
                g.DrawImage(logo2, logo_rect);
                g.Dispose();
                logo2.Dispose();
            }
            pictureBox1.Image = RotateImg(bitmap, 360 - rotation);
        }

        /// <summary>
        /// Draws Contents in black with font f from the top-left of a transparent canvas sized as
        /// in CreateBarCode, clipping what does not fit. Any exception is shown in a message box
        /// rather than thrown, and the PictureBox keeps its old image.
        /// </summary>
        public void CreateText(PictureBox pictureBox1, string Contents, System.Drawing.Font f, int font_w, int font_h, int rotation)
        {
            try
            {
                int width, height;
                if (Contents == String.Empty)
                {
                    MessageBox.Show("输入内容不能为空！");
                    return;
                }
                if (rotation == 90 || rotation == 270)
                {
                    width = pictureBox1.Height;
                    height = pictureBox1.Width;
                }
                else
                {
                    width = pictureBox1.Width;
                    height = pictureBox1.Height;
                }

                Bitmap bitmap = new Bitmap(width, height);
                Graphics g = System.Drawing.Graphics.FromImage(bitmap);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                // 绘制字符串
                g.DrawString(Contents,f, Brushes.Black, 0, 0);
                g.Dispose();
                pictureBox1.Image = RotateImg(bitmap, 360 - rotation);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Draws text through Form1's bitmap font routine instead of GDI+: Contents is encoded with
        /// Encoding.Default, and LCD_SHOW_CN24x24_String must fill the static Form1.hard_ziku_bmp
        /// grid before it is read. Each cell equal to 1 becomes a blue pixel and every other cell
        /// becomes transparent.
        /// </summary>
        public void CreateVerText(PictureBox pictureBox1, string Contents, int ziti, int font_w, int font_h, int rotation)
        {
            if (Contents == String.Empty)
            {
                MessageBox.Show("输入内容不能为空！");
                return;
            }
            int width, height;
            if (rotation == 90 || rotation == 270)
            {
                width = pictureBox1.Height;
                height = pictureBox1.Width;
            }
            else
            {
                width = pictureBox1.Width;
                height = pictureBox1.Height;
            }
            int x, y;
            Bitmap bitmap = new Bitmap(width, height);
            byte[] data = System.Text.Encoding.Default.GetBytes(Contents);

            Form1.LCD_SHOW_CN24x24_String(0, 0, data, font_w, font_h, ziti);

            // Every cell up to (width-1, height-1) is read, so the grid must be at least as large
            // as the canvas after the swap.
            for (x = 0; x < width; x++)
            {
                for (y = 0; y < height; y++)
                {
                    if (Form1.hard_ziku_bmp[x, y] == 1)
                        bitmap.SetPixel(x, y, Color.Blue);
                    else
                        bitmap.SetPixel(x, y, Color.Transparent);
                }
            }
            pictureBox1.Image = RotateImg(bitmap, 360 - rotation);
        }


        /// <summary>
        /// Draws one black line of width line_w in PictureBox coordinates on a fresh transparent
        /// canvas with no rotation, so any earlier drawing is replaced.
        /// </summary>
        public void CreateLine(PictureBox pictureBox1, int line_w, int start_x, int start_y, int end_x, int end_y)
        {
            Bitmap image = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            Graphics g = Graphics.FromImage(image);

            Pen p = new Pen(Color.Black, line_w);
            g.DrawLine(p, start_x, start_y, end_x, end_y);
            p.Dispose();
            g.Dispose();
            pictureBox1.Image = image;
        }
        /// <summary>
        /// Image.FromStream needs its stream open for the image's lifetime, so the pixels are
        /// copied into a new Bitmap before the stream is closed; white then becomes transparent.
        /// </summary>
        public void CreatePicture(PictureBox pictureBox1, string fname, int fz, int fb, int huidu, int rotation)
        {
            FileStream Load = new FileStream(fname, FileMode.Open, FileAccess.Read);
            Image image = Image.FromStream(Load);

            Bitmap bitmap = new Bitmap(image);
            Load.Close();
            bitmap.MakeTransparent(Color.White);
            pictureBox1.Image = bitmap;
        }
        public void CreateTable(PictureBox pictureBox1, int table_linew, int table_row_n, int table_clo_n)
        {

            Bitmap image = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            Graphics g = Graphics.FromImage(image);
            Pen p = new Pen(Color.Black, table_linew);
            
            // Cell size is what is left after all border lines, divided evenly. For example, in a
            // 300x200 box with 2-pixel lines, 3 columns and 2 rows, cells are (300-8)/3 = 97 wide
            // and (200-6)/2 = 97 high. Leftover pixels stay blank, and zero rows or columns throw
            // DivideByZeroException.
            int width = (pictureBox1.Width - table_linew * (table_clo_n + 1)) / table_clo_n;
            int height = (pictureBox1.Height - table_linew * (table_row_n + 1)) / table_row_n;
             int i, x;
             int halfLine = table_linew / 2;

             // Each row draws its top edge, all verticals, then its bottom edge, so inner
             // horizontal edges are drawn twice; with the numbers above, the verticals sit at x =
             // 1, 98, 195 and 292, and the horizontals run from x = 1 to 293.
             for (i = 0; i < table_row_n; i++)
            {
                g.DrawLine(p, halfLine, height * i + halfLine, (width * (table_clo_n)) + table_linew, height * i + halfLine);
                for (x = 0; x <= table_clo_n; x++)
                {
                    g.DrawLine(p, width * x + halfLine, height * i, width * x + halfLine, height * (i + 1));
                }
                g.DrawLine(p, halfLine, height  * (i + 1) + halfLine, (width * (table_clo_n)) + table_linew, height * (i + 1) + halfLine);
            }

            image.MakeTransparent(Color.White);
            pictureBox1.Image = image;
        }
        /// <summary>
        /// Decodes whatever the PictureBox shows; the cast needs a Bitmap, and ZXing returns null
        /// when it finds no code.
        /// </summary>
        public ZXing.Result Decode(PictureBox pictureBox1)
        {
            ZXing.BarcodeReader reader = new ZXing.BarcodeReader();
            Bitmap bitmap = (Bitmap)pictureBox1.Image;
            return reader.Decode(bitmap);
        }
        /*黑白图片，油漆笔*/
        public Bitmap WhiteAndBlack(Bitmap image, int fz_value, int fb, int huidu, int rotation)
        {
            // Changes image in place and returns a rotated copy, and RotateImg disposes image, so
            // the caller's bitmap is unusable afterwards. If huidu is 1, pixels are error-diffused
            // against fz_value; otherwise each pixel is thresholded. When fb is 1 the result is
            // inverted, so dark source pixels end up white.
            bool needConvert = false;
            /*检测当前图片是否是黑白图片*/

             if (huidu == 0)
             {
                int x1, y1;
                for (x1 = 0; x1 < image.Width; x1++)
                {
                    for (y1 = 0; y1 < image.Height; y1++)
                    {
                        Color pixelColor = image.GetPixel(x1, y1);
                        int c = pixelColor.R + pixelColor.G + pixelColor.B;
                        if ((c == 0 && c == 768))
                        {
                            continue;
                        }
                        else
                        {
                            needConvert = true;
                            break;
                        }
                    }
                    if (needConvert)
                        break;
                }
           }
           else
           {
                needConvert = true;
            }
            if (needConvert == true)
            {
                int imageWidth, imageheight, x, y;
                byte tmpBuf1;
                /*将图片转成 24位灰度 24 表示RGB占用多少比特（8bit)*/
                imageWidth = image.Width;
                imageheight = image.Height;

                // pDib has a spare column on each side and a spare row at the bottom, and pixel
                // (x,y) sits at pDib[x+1,y]. Error pushed right or down from the last column or
                // row therefore lands in padding, not out of range.
                byte[,] fImage = new byte[imageWidth, imageheight];
                byte[,] pDib = new byte[imageWidth + 2, imageheight + 1];
                int sign, signtmp, newData;

                //直接使用灰度图片
                if (huidu == 1)
                {
                    for (x = 0; x < imageWidth; x++)
                    {
                        y = 0;
                        while (y < imageheight)
                        {
                            Color pixelColor = image.GetPixel(x, y);
                            if (fb == 1)
                                tmpBuf1 = (byte)((255 - pixelColor.R) * 0.30 + (255 - pixelColor.G) * 0.59 + (255 - pixelColor.B) * 0.11);
                            else
                                tmpBuf1 = (byte)((pixelColor.R) * 0.30 + (pixelColor.G) * 0.59 + (pixelColor.B) * 0.11);
                            fImage[x, y] = tmpBuf1;
                            pDib[x + 1, y] = tmpBuf1;
                            y++;
                        }
                    }

                    for (y = 0; y < imageheight; y++)
                    {
                        x = 1;
                        while (x <= imageWidth)
                        {
                            sign = pDib[x, y];
                            if (sign > fz_value) signtmp = 255;
                            else signtmp = 0;
                            pDib[x, y] = (byte)signtmp;
                            // The error stays signed, so a pixel set to white pushes a negative
                            // error on. For example, 200 - 255 gives -55.
                            int count = sign - signtmp;
                            // Multiplying before the integer division keeps small errors: an error
                            // of -55 adds -20 to the right and lower neighbours and -41
                            // diagonally. The sums are clamped to 0..255 because pDib holds bytes.
                            newData = pDib[x + 1, y] + count * 3 / 8;
                            if (newData > 255) newData = 255;
                            if (newData < 0) newData = 0;
                            pDib[x + 1, y] = (byte)newData;

                            newData = pDib[x, y + 1] + count * 3 / 8;
                            if (newData > 255) newData = 255;
                            if (newData < 0) newData = 0;

                            pDib[x, y + 1] = (byte)newData;

                            newData = pDib[x + 1, y + 1] + count * 3 / 4;
                            if (newData > 255) newData = 255;
                            if (newData < 0) newData = 0;

                            pDib[x + 1, y + 1] = (byte)newData;
                            x++;
                        }
                    }
                    // The final pass shifts back by one column into fImage.
                    for (y = 0; y < imageheight; y++)
                    {
                        for (x = 1; x <= imageWidth; x++)
                        {
                            if (pDib[x, y] > fz_value) fImage[x - 1, y] = 255;
                            else fImage[x - 1, y] = 0;
                        }
                    }

                    for (x = 0; x < imageWidth; x++)
                    {
                        for (y = 0; y < imageheight; y++)
                        {
                            // Writing equal R, G and B leaves the image itself pure black and
                            // white.
                            image.SetPixel(x, y, Color.FromArgb(fImage[x, y], fImage[x, y], fImage[x, y]));
                        }
                    }
                }
                else
                {
                    for (x = 0; x < imageWidth; x++)
                    {
                        for (y = 0; y < imageheight; y++)
                        {
                            Color pixelColor = image.GetPixel(x, y);


                            // The grey value stays a double, and only values strictly above
                            // fz_value count as bright; (100,150,200) gives 140.75, so with
                            // fz_value 128 it turns white, or black when fb is 1.
                            double grey = (pixelColor.R * (0.299) + pixelColor.G * 0.587 + pixelColor.B * 0.114);
                            if (grey > fz_value)
                            {
                                if (fb == 1)
                                    image.SetPixel(x, y, Color.Black);
                                else
                                    image.SetPixel(x, y, Color.White);
                            }
                            else
                            {
                                if (fb == 1)
                                    image.SetPixel(x, y, Color.White);
                                else
                                    image.SetPixel(x, y, Color.Black);
                            }
                        }
                    }
                } 
            }
            // The using disposes RotateImg's canvas once it is copied, so the caller owns only the
            // returned Bitmap.
            using (Image rotated = RotateImg(image, 360 - rotation))
                return new Bitmap(rotated);
        }

        /// <summary>
        /// Rotates b by 360 minus angle degrees about the centre of a canvas just large enough for
        /// the turned bounds. Callers pass 360 minus their rotation, so the image turns by the
        /// caller's rotation. For a 300x100 image turned 90 degrees the canvas is 100x300.
        /// </summary>
        private Image RotateImg(Image b, int angle)
        {
            angle = angle % 360;
            //开始旋转图片
            double radian = angle * Math.PI / 180.0;
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);
            //原图的宽和高
            int w = b.Width;
            int h = b.Height;
            int W = (int)(Math.Max(Math.Abs(w * cos - h * sin), Math.Abs(w * cos + h * sin)));
            int H = (int)(Math.Max(Math.Abs(w * sin - h * cos), Math.Abs(w * sin + h * cos)));
            //目标位图
            System.Drawing.Bitmap dsImage = new System.Drawing.Bitmap(W, H);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(dsImage);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            //计算偏移量
            System.Drawing.Point Offset = new System.Drawing.Point((W - w) / 2, (H - h) / 2);
            //构造图像显示区域：让图像的中心与窗口的中心点一致
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(Offset.X, Offset.Y, w, h);
            // With that example the rectangle starts at (-100,100), so its centre (50,150) is the
            // canvas centre and the turn about it keeps the image centred.
            System.Drawing.Point center = new System.Drawing.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            g.TranslateTransform(center.X, center.Y);
            g.RotateTransform(360 - angle);
            //恢复图像在水平和垂直方向的平移
            g.TranslateTransform(-center.X, -center.Y);
            g.DrawImage(b, rect);
            //重至绘图的所有变换
            g.ResetTransform();
            g.Save();
            g.Dispose();
            // The source is disposed here, so callers must hand over a bitmap they no longer need.
            b.Dispose();
            return dsImage;
        }
    }
    /// <summary>
    /// Both dialogs work on this same document, so page settings chosen in page setup carry into
    /// later previews and prints.
    /// </summary>
    class DocementBase : System.Drawing.Printing.PrintDocument
    {
        public System.Drawing.Font Font = new Font("Verdana", 10f, GraphicsUnit.Point);
        public DialogResult showPrintPreviewDialog()
        {
            using (PrintPreviewDialog ppd = new PrintPreviewDialog())
            {
                ppd.Document = this;
                return ppd.ShowDialog();
            }
        }
        public DialogResult ShowPageSettingsDialog()
        {
            PageSetupDialog psd = new PageSetupDialog();
            psd.Document = this;
            return psd.ShowDialog();
        }
    }
}
