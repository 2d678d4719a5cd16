/*
 * Renders a designed label into a white-backed bitmap, reduces it to one bit per pixel by
 * luminance, and wraps the packed bits in printer command streams. Great_HB produces the bitmap.
 * One of the GetBytesByBMP packers turns it into a byte matrix: either rows with 8 horizontal
 * pixels per byte, or bands with 8 vertical pixels per byte. The printPicture methods then add
 * headers and trailers. printPicture and printbmp also send the stream over USB through USBCLASS,
 * while the other builders only return it, and every public builder shows a message box and
 * returns null on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


namespace WindowsFormsApplication1
{
    /// <summary>
    /// Holds no instance state of its own, so every method works only from its arguments; the one
    /// exception is the static allCtrls queue, which all instances share.
    /// </summary>
    class myPrint
    {

        /// <summary>
        /// Paints the PictureBox children of pictureBox1 onto a new bitmap of the same size, whose
        /// background is first filled white. The result is never null.
        /// </summary>
        public Bitmap Great_HB(MyPicture pictureBox1)
        {
            Bitmap bmp = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            Graphics g = Graphics.FromImage(bmp);
            Brush bru = new SolidBrush(Color.White);
            g.FillRectangle(bru, 0, 0, pictureBox1.Width, pictureBox1.Height);

            // In WinForms, child index 0 is the front of the z-order, so sorting by descending
            // index paints the backmost control first and lets front controls paint over it.
            List<Control> ctrl = pictureBox1.Controls.Cast<Control>().OrderByDescending(c => pictureBox1.Controls.GetChildIndex(c)).ToList();

            // With no children at all, the picture box itself is drawn over the whole bitmap
            // instead, covering the white fill.
            if (ctrl.Count > 0)
            {
                foreach(var item in ctrl)
                {
                    // Children whose name contains Shadow_Pic or VerPic, and any child that is not
                    // a PictureBox, are left out of the output.
                    if (!item.Name.Contains("Shadow_Pic"))
                    {
                        if (!item.Name.Contains("VerPic"))
                        {
                            if ((item) is PictureBox)
                            {
                                Rectangle rectangle = item.Bounds;//定义和控件同样大小的矩形

                                // A negative X or Y is moved to 0 while the size is kept. For
                                // example, a control at X = -20 and 100 wide is drawn from X 0,
                                // still 100 wide, so it shifts right rather than being cropped.
                                if (item.Bounds.X < 0)//X超出了文档则修正
                                {
                                    rectangle.X = 0;
                                    rectangle.Width = item.Bounds.Width;
                                }
                                if (item.Bounds.Y < 0)
                                {
                                    rectangle.Y = 0;
                                    rectangle.Height = item.Bounds.Height;
                                }
                                item.DrawToBitmap(bmp, rectangle);//将控件绘制为Bitmap，实际上控件可以是任意的继承自Control的类

                            }
                        }
                    }

                }
            }
            else
            {
                pictureBox1.DrawToBitmap(bmp, new Rectangle(0, 0, pictureBox1.Width, pictureBox1.Height));
            }

            // The Graphics object is used only for the white fill; DrawToBitmap writes into bmp
            // directly.
            bru.Dispose();
            g.Dispose();


            return bmp;
        }


        /// <summary>
        /// Rewrites the bitmap in place and returns the same object: each fully opaque pixel
        /// becomes white and every other pixel becomes black, with the alpha byte left unchanged.
        /// The 4-byte step and alpha at offset 3 hold for a 32-bit ARGB bitmap, whose bytes lie in
        /// B, G, R, A order.
        /// </summary>
        private Bitmap AlphaBitmap_to_Bitmap(Bitmap bmp)
        {
            BitmapData bmpData;
            IntPtr ptr;
            byte[] rgbValues;
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            
            bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            ptr = bmpData.Scan0;
            int bytes = Math.Abs(bmpData.Stride) * bmp.Height;
            rgbValues = new byte[bytes];
            Marshal.Copy(ptr, rgbValues, 0, bytes);

            for (int i = 0; i < rgbValues.Length; i += 4)
            {
                if(rgbValues[i + 3] == 255)
                {
                    rgbValues[i] = 255;
                    rgbValues[i + 1] = 255;
                    rgbValues[i + 2] = 255;

                }
                else
                {
                    rgbValues[i] = 0;
                    rgbValues[i + 1] = 0;
                    rgbValues[i + 2] = 0;
                }                        
            }

            Marshal.Copy(rgbValues, 0, ptr, bytes);
            bmp.UnlockBits(bmpData);

            return bmp;
        }
        


        /// <summary>
        /// Static, so it is shared by all instances. CheckAllCtrls only ever adds to it, so entries
        /// from earlier calls remain.
        /// </summary>
        private static Queue<Control> allCtrls = new Queue<Control>();
        /// <summary>
        /// Walks the control tree recursively and enqueues only leaf controls; a control that has
        /// children is descended into but not queued itself. The returned value counts only the
        /// direct children of item, and the results of the recursive calls are discarded.
        /// </summary>
        private int CheckAllCtrls(Control item)//算下有几个picturebox
        {
            if (item.Controls.Count == 0) return 0;
            else
            {       
                for (int i = 0; i < item.Controls.Count; i++)
                {
                    if (item.Controls[i].HasChildren)
                    {
                        this.CheckAllCtrls(item.Controls[i]);
                    }
                    else
                    {
                        allCtrls.Enqueue(item.Controls[i]);
                    }
                }
                return item.Controls.Count;
            }
        }


        private byte[,] GetBytesByBMP_TSPL(Bitmap bmp)
        {
            

            // Columns are padded up to a multiple of 8 so each row splits into whole bytes. For
            // example, width 10 gives 16 columns, and the padding columns stay false.
            bool[,] bools = new bool[bmp.Height, bmp.Width % 8 == 0 ? bmp.Width : (bmp.Width / 8 + 1) * 8];
            for (int i = 0; i < bmp.Width; i++)
            {
                for (int j = 0; j < bmp.Height; j++)
                {
                    Color c;
                    c = bmp.GetPixel(i, j);
                    // Uses weighted luminance. Below 192 counts as dark and gives false, so in
                    // this layout light pixels become 1 bits and dark pixels and padding become 0.
                    double a = c.R * 0.299 + c.G * 0.587 + c.B * 0.114;//对灰度进行处理，再加个判断（黑白）
                    if (a < 192) bools[j, i] = false;
                    else bools[j, i] = true;
                }
            }
            // One row per pixel row and one byte per 8 padded columns, so width 10 gives 2 bytes
            // per row.
            byte[,] bytes = new byte[bools.GetLength(0), bools.GetLength(1) / 8];
            int h1 = 0;
            for (int ii = 0; ii < bmp.Height; ii++)//行循环
            {
                int h2 = 0;
                for (int jj = 0; jj < bmp.Width;)
                {
                    byte bb = 0;
                    // Reads columns jj+7 down to jj with weights 1 up to 128, so the leftmost
                    // pixel of each group is the high bit. A group in which only column jj is set
                    // packs to 128.
                    for (int m = jj + 7, mi = 0; m > jj - 1; m--)
                        bb += (byte)((bools[ii, m] ? 1 : 0) * Math.Pow(2, mi++));
                    bytes[h1, h2++] = bb;
                    jj = jj + 8;
                }
                h1++;
            }
            return bytes;
        }

        /// <summary>
        /// Same row-major layout and padding as GetBytesByBMP_TSPL but with the bits inverted: dark
        /// pixels become 1 and light pixels 0. A luminance of exactly 192 gives a 1 bit in both
        /// methods, and padding columns stay 0.
        /// </summary>
        private byte[,] GetBytesByBMP_V10(Bitmap bmp)
        {
           
           
            bool[,] bools = new bool[bmp.Height, bmp.Width % 8 == 0 ? bmp.Width : (bmp.Width / 8 + 1) * 8];
            for (int i = 0; i < bmp.Width; i++)
            {
                for (int j = 0; j < bmp.Height; j++)
                {
                    Color c;
                    c = bmp.GetPixel(i, j);
                    double a = c.R * 0.299 + c.G * 0.587 + c.B * 0.114;//对灰度进行处理，再加个判断（黑白）
                    if (a > 192) bools[j, i] = false;
                    else bools[j, i] = true;
                }
            }
            byte[,] bytes = new byte[bools.GetLength(0), bools.GetLength(1) / 8];
            int h1 = 0;
            for (int ii = 0; ii < bmp.Height; ii++)//行循环
            {
                int h2 = 0;
                for (int jj = 0; jj < bmp.Width;)
                {
                    byte bb = 0;
                    for (int m = jj + 7, mi = 0; m > jj - 1; m--)
                        bb += (byte)((bools[ii, m] ? 1 : 0) * Math.Pow(2, mi++));
                    bytes[h1, h2++] = bb;
                    jj = jj + 8;
                }
                h1++;
            }
            return bytes;
        }

        /// <summary>
        /// Builds a single 44-byte header, then the whole raster from GetBytesByBMP_V10, then a
        /// 2-byte trailer. Nothing is sent; the list is only returned.
        /// </summary>
        public List<byte> printPicture_v10(Bitmap bmp, int label_w, int label_h, int label_gap, int nongdu, int paper_type)//打印机型 10-8
        {
            try
            {
                // A null bitmap becomes an exception that the catch below turns into a message box
                // and a null return, so callers must check for null.
                if (bmp == null) throw new ArgumentOutOfRangeException("NON");

                int ii = 0;
                byte[,] bytes = GetBytesByBMP_V10(bmp);
                List<byte> l = new List<byte>();

                byte[] bb1 = new byte[44];

                // Header bytes are written strictly in order through ii. The 44 assignments fill
                // the array exactly, so adding a field means enlarging the array as well.
                bb1[ii++] = 28;
                bb1[ii++] = 33;
                bb1[ii++] = (byte)nongdu;
                bb1[ii++] = 28;
                bb1[ii++] = 41;

                // Height and width are scaled by 10 and stored low byte first. For example, 40
                // becomes 400, stored as 144, 1.
                label_h = label_h * 10;
                bb1[ii++] = (byte)(label_h % 256);
                bb1[ii++] = (byte)(label_h / 256);

                label_w = label_w * 10;
                bb1[ii++] = (byte)(label_w % 256);
                bb1[ii++] = (byte)(label_w / 256);

                bb1[ii++] = (byte)paper_type;
                // These fifteen zero bytes fill header positions 10 through 24.
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                bb1[ii++] = 0;
                // The gap is scaled by 10 into a single byte, so values above 25 wrap; a gap of 26
                // gives 260, stored as 4.
                bb1[ii++] = (byte)(label_gap * 10);

                bb1[ii++] = 27;
                bb1[ii++] = 17;

                bb1[ii++] = 27;
                bb1[ii++] = 52;
                bb1[ii++] = 0;
                bb1[ii++] = 0;


                bb1[ii++] = 27;
                bb1[ii++] = 53;
                bb1[ii++] = 0;
                bb1[ii++] = 0;




                bb1[ii++] = 28;
                bb1[ii++] = 114;
                bb1[ii++] = 0;
                bb1[ii++] = 0;

                // The row byte count, as packed above, goes in a single byte with the high byte
                // fixed at 0.
                bb1[ii++] = (byte)bytes.GetLength(1);
                bb1[ii++] = 0;

                // Bitmap height in pixel rows, low byte first; it matches the row count of bytes.
                bb1[ii++] = (byte)(bmp.Height % 256);
                bb1[ii++] = (byte)(bmp.Height / 256);


                l.AddRange(bb1);

                // Rows are appended back to back with no per-row prefix, so the count and height
                // in the header are the only framing.
                for (int i = 0; i < bytes.GetLength(0); i++)
                {
                    for (int j = 0; j < bytes.GetLength(1); j++)
                    {
                        l.Add(bytes[i, j]);
                    }
                }

                byte[] bb2 = new byte[] { 27, 12 };
                l.AddRange(bb2);

                return l;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds a 25-byte header and then a framed line for each pixel row, using the same
        /// dark-is-1 packing as printPicture_v10. The result is only returned.
        /// </summary>
        public List<byte> printPicture_v300(Bitmap bmp, int label_w, int label_h, int label_gap, int nongdu, int paper_type)//打印机型 300-24
        {
            try
            {
                if (bmp == null) throw new ArgumentOutOfRangeException("NON");

                int ii = 0;
                byte[,] bytes = GetBytesByBMP_V10(bmp);
                List<byte> l = new List<byte>();

                // The assignments below fill exactly 25 bytes.
                byte[] bb1 = new byte[25];

                bb1[ii++] = 28;
                bb1[ii++] = 33;
                bb1[ii++] = (byte)nongdu;
                bb1[ii++] = 27;
                bb1[ii++] = 41;

                label_h = label_h * 10;
                bb1[ii++] = (byte)(label_h % 256);
                bb1[ii++] = (byte)(label_h / 256);

                label_w = label_w * 10;
                bb1[ii++] = (byte)(label_w % 256);
                bb1[ii++] = (byte)(label_w / 256);


                // The already scaled label height is written a second time here.
                bb1[ii++] = (byte)(label_h % 256);
                bb1[ii++] = (byte)(label_h / 256);

                bb1[ii++] = (byte)(label_gap * 10);


                bb1[ii++] = 28;
                bb1[ii++] = 37;
                // Any positive paper_type is sent as 2; zero or a negative value is sent as 0.
                bb1[ii++] = (byte)(paper_type > 0 ? 2 : 0);



                bb1[ii++] = 27;
                bb1[ii++] = 51;

                bb1[ii++] = 27;
                bb1[ii++] = 52;
                bb1[ii++] = 0;
                bb1[ii++] = 0;


                bb1[ii++] = 27;
                bb1[ii++] = 53;
                bb1[ii++] = 0;
                bb1[ii++] = 0;


                l.AddRange(bb1);


                for (int i = 0; i < bytes.GetLength(0); i++)
                {
                    // Each pixel row gets its own prefix. The count byte is one more than the row
                    // length: a 384-pixel-wide image packs to 48 bytes per row and sends 49,
                    // followed by 0.
                    byte[] bbImageRow = new byte[] { 27, 0x19, 1 };
                    l.AddRange(bbImageRow);
                    l.Add((byte)(bytes.GetLength(1) + 1));
                    l.Add(0);

                    for (int j = 0; j < bytes.GetLength(1); j++)
                    {
                        l.Add(bytes[i, j]);
                    }
                }

                // The trailer is sent once, after the last row.
                byte[] bb2 = new byte[] { 27, 74, 0, 27, 105 };
                l.AddRange(bb2);

                return l;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Packs in vertical bands: height is padded to a multiple of 8, and each byte holds 8
        /// stacked pixels of one column, dark = 1. Height 20 gives 24 rows and 3 bands, with the
        /// padding rows as 0 bits.
        /// </summary>
        private byte[,] GetBytesByBMP(Bitmap bmp)
        {
            

            bool[,] bools = new bool[bmp.Height % 8 == 0 ? bmp.Height : (bmp.Height / 8 + 1) * 8, bmp.Width];
            for (int i = 0; i < bmp.Width; i++)
            {
                for (int j = 0; j < bmp.Height; j++)
                {
                    Color c;
                    c = bmp.GetPixel(i, j);
                    double a = c.R * 0.299 + c.G * 0.587 + c.B * 0.114;//对灰度进行处理，再加个判断（黑白）
                    if (a < 192) bools[j, i] = true;
                    else bools[j, i] = false;
                }
            }
            byte[,] bytes = new byte[bools.GetLength(0) / 8, bools.GetLength(1)];
            int h1 = 0;
            int h2 = 0;
            for (int ii = 0; ii < bmp.Height; ii += 8)//行循环
            {
                h2 = 0;
                for (int jj = 0; jj < bmp.Width; ++jj)
                {
                    byte bb = 0;
                    // Rows ii+7 down to ii get weights 1 up to 128, so the top pixel of each band
                    // is the high bit.
                    for (int m = ii + 7, mi = 0; m > ii - 1; m--)
                        bb += (byte)((bools[m, jj] ? 1 : 0) * Math.Pow(2, mi++));
                    bytes[h1, h2++] = bb;
                }
                h1++;
            }
            return bytes;
        }

        /// <summary>
        /// Renders the picture box, packs it into vertical bands, frames each band, then opens the
        /// USB device and sends the whole stream in one call.
        /// </summary>
        public List<byte> printPicture(MyPicture pictureBox1)//旧机型 58线上底部
        {
            USBCLASS mycls = new USBCLASS();

            try
            {
                Bitmap bmp = Great_HB(pictureBox1);
                if (bmp == null) throw new ArgumentOutOfRangeException("NON");

                byte[,] bytes = GetBytesByBMP(bmp);

                List<byte> l = new List<byte>();

                for (int i = 0; i < bytes.GetLength(0); ++i)
                {
                    // The byte cast keeps the low byte, and temp2 holds the high byte. A width of
                    // 300 gives 44 and 1.
                    byte temp1 = (byte)bytes.GetLength(1);
                    byte temp2 = (byte)(bytes.GetLength(1) >> 8);
                    // The full 13-byte prefix is repeated before every band, not only once at the
                    // start.
                    byte[] before = new byte[] { 27, 0x40, 27, 0x57, 0, 27, 0x31, 0, 27, 0x2a, 0, temp1, temp2 };
                    l.AddRange(before);
                    for (int j = 0; j < bytes.GetLength(1); ++j)
                    {
                        l.Add(bytes[i, j]);
                    }
                    // Byte 13 closes each band's data.
                    l.Add(13);
                }

                bool flag = false;
                // Treats a return of 1 from OpenUsbDevice as opened. It tries the first ID pair
                // and falls back to the second only if the first fails.
                if (mycls.OpenUsbDevice(2501, 1416) == 1)//只支持26补丁后的机型的VID和PID
                {
                    flag = true;
                }
                else if (mycls.OpenUsbDevice(2245, 774) == 1)
                {
                    flag = true;
                }
                

                if (flag == true)
                {
                    mycls.Send_Byte(l.ToArray(), l.Count);
                    mycls.CloseDevice();
                }
                else
                {
                    // Thrown when neither device opened. The catch then shows it and returns null,
                    // so the built stream is not returned in that case.
                    throw new ArgumentOutOfRangeException("端口未打开");
                }

                return l;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds a complete TSPL text job, meaning setup commands, a BITMAP command with raw
        /// row-major data (light = 1), and PRINT, encoded with Encoding.Default. The stream is only
        /// returned, not sent.
        /// </summary>
        public List<byte> printPicture_TSPL(MyPicture pictureBox1, int label_w, int label_h, int label_gap, int zhangshu, int density, bool IsA100)//标准指令集里的 new
        {
            USBCLASS mycls = new USBCLASS();

            try
            {
                Bitmap  bmp = Great_HB(pictureBox1);
                if (bmp == null) throw new ArgumentOutOfRangeException("NON");

                byte[,] bytes = GetBytesByBMP_TSPL(bmp);

                List<byte> l = new List<byte>();

                string str_w = Convert.ToString(label_w);
                string str_h = Convert.ToString(label_h);
                string str_gap = Convert.ToString(label_gap);

                // The byte count per row, as GetBytesByBMP_TSPL packs it.
                string str_x = Convert.ToString(bytes.GetLength(1));
                string str_y = Convert.ToString(bmp.Height);
                string str_zhangshu = Convert.ToString(zhangshu);
                string str_density = Convert.ToString(density);

                string str_cmd = "SIZE "+ str_w + " mm, "+ str_h + " mm\r\nGAP "+ str_gap + " mm,0 mm\r\nDENSITY "+ str_density +"\r\n";
                // IsA100 selects DIRECTION 0,0; otherwise DIRECTION 1,0 is used.
                if(IsA100)
                {
                    str_cmd += "DIRECTION 0,0\r\n";
                }
                else
                {
                    str_cmd += "DIRECTION 1,0\r\n";
                }
                // The BITMAP command ends at its final comma, and the raw bytes follow
                // immediately. Its width (bytes per row) and height must therefore match the data
                // exactly, which holds because both come from the same packed matrix.
                str_cmd += "REFERENCE 0,0\r\nOFFSET 0mm\r\nSET PEEL OFF\r\nSET CUTTER OFF\r\nSET PARTIAL_CUTTER OFF\r\nSET TEAR ON\r\nCLS\r\nBITMAP 0,0," + str_x + ","+ str_y +",1,";
                byte[] temp_bytes = System.Text.Encoding.Default.GetBytes(str_cmd);
                l.AddRange(temp_bytes);


                for (int i = 0; i < bytes.GetLength(0); i++)
                {
                    for (int j = 0; j < bytes.GetLength(1); j++)
                    {
                        l.Add(bytes[i, j]);
                    }
                }

                // zhangshu becomes the second PRINT argument. For example, 3 gives "PRINT 1,3".
                str_cmd = "PRINT 1,"+ str_zhangshu +"\r\n";

                temp_bytes = System.Text.Encoding.Default.GetBytes(str_cmd);
                l.AddRange(temp_bytes);

                return l;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns only a BITMAP command placed at pic_x, pic_y plus its data, with no SIZE, CLS or
        /// PRINT around it.
        /// </summary>
        public List<byte> Picture_to_TSPLBMP_Data(MyPicture pictureBox1, int pic_x, int pic_y)//标准指令集里的 new
        {
            try
            {
                Bitmap bmp = Great_HB(pictureBox1);
                if (bmp == null) throw new ArgumentOutOfRangeException("NON");

                byte[,] bytes = GetBytesByBMP_TSPL(bmp);

                List<byte> l = new List<byte>();

                string str_x = Convert.ToString(pic_x);
                string str_y = Convert.ToString(pic_y);
                string str_bmp_x, str_bmp_y;//兼容8点阵的TSPL机型

                // pro_x / 8 equals the packer's bytes per row. For example, width 100 pads to 104,
                // which gives 13.
                int pro_x = bmp.Width % 8 == 0 ? bmp.Width : (bmp.Width / 8 + 1) * 8;
                str_bmp_x = Convert.ToString(pro_x / 8);
                str_bmp_y = Convert.ToString(bmp.Height);
                 string str_cmd = "BITMAP " + str_x + ", " + str_y + ", " + str_bmp_x + "," + str_bmp_y + ",1,";

                byte[] temp_bytes = System.Text.Encoding.Default.GetBytes(str_cmd);
                l.AddRange(temp_bytes);

                for (int i = 0; i < bytes.GetLength(0); i++)
                {
                    for (int j = 0; j < bytes.GetLength(1); j++)
                    {
                        l.Add(bytes[i, j]);
                    }
                }

                return l;
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same vertical-band packing as GetBytesByBMP (dark = 1, padded height, top pixel as the
        /// high bit), written with clearer names.
        /// </summary>
        private byte[,] GetBytesByBMP1(Bitmap bmp)
        {
            int rows = bmp.Height % 8 == 0 ? bmp.Height : (bmp.Height / 8 + 1) * 8;
            bool[,] bools = new bool[rows, bmp.Width];
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color c = bmp.GetPixel(x, y);
                    double gray = c.R * 0.299 + c.G * 0.587 + c.B * 0.114;//对灰度进行处理，再加个判断（黑白）
                    bools[y, x] = gray < 192;
                }
            }
            byte[,] bytes = new byte[bools.GetLength(0) / 8, bools.GetLength(1)];
            int row = 0;
            for (int top = 0; top < bmp.Height; top += 8)//行循环
            {
                int col = 0;
                for (int x = 0; x < bmp.Width; x++)
                {
                    byte bb = 0;
                    int bit = 0;
                    for (int m = top + 7; m >= top; m--)
                    {
                        bb += (byte)((bools[m, x] ? 1 : 0) * Math.Pow(2, bit++));
                    }
                    bytes[row, col++] = bb;
                }
                row++;
            }
            return bytes;
        }

        /// <summary>
        /// Frames each 8-row band like printPicture but with a shorter 8-byte prefix, then sends
        /// the stream to one fixed USB ID pair. A null bmp fails inside the packer and ends in the
        /// catch, which returns null.
        /// </summary>
        public List<byte> printbmp(Bitmap bmp)
        {
            USBCLASS mycls = new USBCLASS();
            try
            {
                byte[,] bytes = GetBytesByBMP1(bmp);
                List<byte> l = new List<byte>();
                for (int i = 0; i < bytes.GetLength(0); i++)
                {
                    byte temp1 = (byte)bytes.GetLength(1);
                    byte temp2 = (byte)(bytes.GetLength(1) >> 8);
                    // The width goes low byte first in temp1 and temp2; it is repeated for every
                    // band.
                    byte[] before = new byte[] { 27, 0x31, 0, 27, 0x2a, 0, temp1, temp2 };
                    l.AddRange(before);
                    for (int j = 0; j < bytes.GetLength(1); j++)
                    {
                        l.Add(bytes[i, j]);
                    }
                    l.Add(13);
                }

                // If the device does not open, the throw below makes the method return null even
                // though the stream was built.
                if (mycls.OpenUsbDevice(1193, 22352) == 1)
                {
                    mycls.Send_Byte(l.ToArray(), l.Count);
                    mycls.CloseDevice();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("端口未打开");
                }
                return l;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Writes each byte as two hex digits followed by a space, for example 27 as "1B ", to
        /// v300cmd.txt in the startup folder, replacing any earlier content. An empty list leaves
        /// the file untouched.
        /// </summary>
        private void SaveListToTxt(List<byte> list)
        {
            if (list.Count > 0)
            {
                StreamWriter sw = new StreamWriter(Application.StartupPath + "/v300cmd.txt");
                foreach (var item in list)
                {
                    sw.Write(item.ToString("X2") + " ");
                }
                sw.Close();
            }
        }

    }



}
