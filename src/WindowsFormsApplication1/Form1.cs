/*
 * Builds a label designer: a side panel of inputs and buttons, where each button fills a new
 * PictureBox element through BarCodeClass from the inputs' current values and lays it on the
 * MyPicture canvas, which is sized from the label's millimetres at 8 dots per mm. Printing either
 * flattens the canvas with myPrint.Great_HB or passes it to a myPrint job builder picked by
 * printer model, then writes the returned bytes to a USB device file through USBCLASS. The field
 * current holds the element last added or clicked, which recognition and rotation act on. The
 * static hard_ziku_bmp is refilled on each call of LCD_SHOW_CN24x24_String.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// The main window: a label canvas and the controls that add its elements, preview and print it.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// The largest element box in dots, in either direction.
        /// </summary>
        public const int MaxDots = 800;

        /// <summary>
        /// The printer font's dots, indexed [x, y]: 1 where a dot is set.
        /// </summary>
        public static byte[,] hard_ziku_bmp = new byte[MaxDots, MaxDots];

        /// <summary>
        /// Controls flow left to right; Add sets flow breaks so each captioned control gets a row
        /// of its own.
        /// </summary>
        readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 250, AutoScroll = true };
        /// <summary>
        /// ResizeCanvas sets its size from the label size inputs, so any size set here is replaced.
        /// </summary>
        readonly MyPicture canvas = new MyPicture { BackColor = Color.White };
        readonly BarCodeClass barCode = new BarCodeClass();
        readonly myPrint printer = new myPrint();
        readonly DocementBase document = new DocementBase();
        readonly TextBox content = new TextBox { Text = "123456" };
        /// <summary>
        /// Assigned in the constructor because they are readonly; their values are read when a
        /// button is clicked, not when it is made.
        /// </summary>
        readonly NumericUpDown boxX, boxY, boxW, boxH, fontW, fontH, lineWidth, rows, columns, threshold, labelW, labelH, labelGap, density, copies, paperType;
        readonly ComboBox rotation, codeType, ziti, model;
        readonly CheckBox showText, logo, invert, dither;
        /// <summary>
        /// Null until the first element is added, so the recognise and rotate buttons do nothing
        /// before then.
        /// </summary>
        PictureBox current;
        /// <summary>
        /// Starts as the form's own font; only PickFont replaces it.
        /// </summary>
        Font textFont;

        public Form1()
        {
            Text = "标签设计";
            Size = new Size(1000, 700);
            textFont = Font;
            // Each call appends to the panel, so the order of these calls is the order on screen.
            Add("内容", content);
            boxX = Number("X", 0, 0, MaxDots);
            boxY = Number("Y", 0, 0, MaxDots);
            boxW = Number("宽", 200, 1, MaxDots);
            boxH = Number("高", 80, 1, MaxDots);
            rotation = Choice("旋转角度", "0", "90", "180", "270");
            showText = Add(null, new CheckBox { Text = "显示文字", Checked = true });
            logo = Add(null, new CheckBox { Text = "Logo" });
            // The logo flag goes in as 1 or 0, and Rotation is read at click time, not when the
            // handler is made.
            Button("条码", (s, e) => AddElement(box => barCode.CreateBarCode(box, content.Text, logo.Checked ? 1 : 0, Rotation, showText.Checked)));
            codeType = Choice("二维码类型", "QR", "PDF417", "DataMatrix");
            // The array follows the item order of codeType, so an item added to that Choice needs
            // its constant here too, or the index runs past the array.
            Button("二维码", (s, e) => AddElement(box => barCode.CreateQuickMark(box, content.Text, logo.Checked ? 1 : 0,
                new[] { BarCodeClass.QR_CODE, BarCodeClass.PDF_417, BarCodeClass.DataMatrix }[codeType.SelectedIndex], Rotation)));
            fontW = Number("字宽倍数", 1, 1, 8);
            fontH = Number("字高倍数", 1, 1, 8);
            Button("字体", (s, e) => PickFont());
            Button("文本", (s, e) => AddElement(box => barCode.CreateText(box, content.Text, textFont, (int)fontW.Value, (int)fontH.Value, Rotation)));
            ziti = Choice("点阵字体", "0 宋体", "1 黑体");
            Button("点阵文本", (s, e) => AddElement(box => barCode.CreateVerText(box, content.Text, ziti.SelectedIndex, (int)fontW.Value, (int)fontH.Value, Rotation)));
            lineWidth = Number("线宽", 2, 1, 20);
            Button("线条", (s, e) => AddElement(AddLine));
            rows = Number("行数", 2, 1, 50);
            columns = Number("列数", 3, 1, 50);
            Button("表格", (s, e) => AddElement(box => barCode.CreateTable(box, (int)lineWidth.Value, (int)rows.Value, (int)columns.Value)));
            threshold = Number("阈值", 128, 0, 255);
            invert = Add(null, new CheckBox { Text = "反色" });
            dither = Add(null, new CheckBox { Text = "抖动" });
            Button("图片", (s, e) => AddPicture());
            Button("识别", (s, e) => DecodeCurrent());
            // The element's image is turned by 90 degrees on each click, but its bounds stay the
            // same.
            Button("旋转", (s, e) => { if (current != null) current.Image = BarCodeClass.picRotate((Bitmap)current.Image, 90); });

            model = Choice("打印机型号", "58旧机型", "TSPL", "TSPL A100", "TSPL 8点", "10-8", "300-24", "位图打印机");
            // MaxDots / 8 is 100 mm, so at 8 dots a mm the canvas never exceeds MaxDots in either
            // direction.
            labelW = Number("标签宽(mm)", 50, 1, MaxDots / 8);
            labelH = Number("标签高(mm)", 30, 1, MaxDots / 8);
            labelGap = Number("间隙(mm)", 2, 0, 25);
            density = Number("浓度", 8, 0, 15);
            copies = Number("份数", 1, 1, 999);
            paperType = Number("纸张类型", 0, 0, 2);
            labelW.ValueChanged += (s, e) => ResizeCanvas();
            labelH.ValueChanged += (s, e) => ResizeCanvas();
            // Each page of the preview or print dialog draws the flattened canvas at the page's
            // top left.
            document.PrintPage += (s, e) => e.Graphics.DrawImage(printer.Great_HB(canvas), 0, 0);
            Button("预览", (s, e) => document.showPrintPreviewDialog());
            Button("页面设置", (s, e) => document.ShowPageSettingsDialog());
            Button("打印", (s, e) => Print());

            Panel view = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Gray };
            view.Controls.Add(canvas);
            Controls.Add(view);
            Controls.Add(panel);
            // Sets the first size: the defaults of 50 x 30 mm give a 400 x 240 canvas.
            ResizeCanvas();
        }

        int Rotation
        {
            // SelectedIndex 0 to 3 becomes 0, 90, 180 or 270; Choice always selects an item, so it
            // is never -1.
            get { return rotation.SelectedIndex * 90; }
        }

        /// <summary>
        /// Adds a control to the side panel, under its caption when it has one.
        /// </summary>
        T Add<T>(string caption, T control) where T : Control
        {
            // A control with no caption, such as a button or check box, shares a row with its
            // neighbours.
            if (caption != null)
            {
                // A captioned control takes a row of its own.
                if (panel.Controls.Count > 0)
                    panel.SetFlowBreak(panel.Controls[panel.Controls.Count - 1], true);
                panel.Controls.Add(new Label { Text = caption, Width = 90 });
            }
            panel.Controls.Add(control);
            // The flow break goes after a captioned control, so the next control starts a new row.
            panel.SetFlowBreak(control, caption != null);
            return control;
        }

        NumericUpDown Number(string caption, int value, int min, int max)
        {
            // The initializer assigns Minimum and Maximum before Value, so a default inside
            // min..max is accepted; one outside throws.
            return Add(caption, new NumericUpDown { Minimum = min, Maximum = max, Value = value });
        }

        ComboBox Choice(string caption, params string[] items)
        {
            ComboBox box = Add(caption, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            box.Items.AddRange(items);
            // A selected first item keeps SelectedIndex valid for the array index and the switch
            // that read it.
            box.SelectedIndex = 0;
            return box;
        }

        void Button(string text, EventHandler click)
        {
            Add(null, new Button { Text = text }).Click += click;
        }

        void ResizeCanvas()
        {
            // 8 dots per mm: 50 mm becomes 400 pixels.
            canvas.Size = new Size((int)labelW.Value * 8, (int)labelH.Value * 8);
        }

        /// <summary>
        /// Fills a new element box and puts it on the canvas as the current element.
        /// </summary>
        void AddElement(Action<PictureBox> fill)
        {
            // The element box comes from the X, Y, W and H inputs; its transparent background lets
            // the elements under it show through.
            PictureBox box = new PictureBox { Bounds = new Rectangle((int)boxX.Value, (int)boxY.Value, (int)boxW.Value, (int)boxH.Value), BackColor = Color.Transparent };
            fill(box);
            // If fill set no image, the box is dropped and current stays as it was.
            if (box.Image == null)
                return;
            box.Click += (s, e) => current = box;
            canvas.Controls.Add(box);
            // The newest element goes on top of the z-order, so it covers earlier ones where they
            // overlap.
            box.BringToFront();
            current = box;
        }

        void AddLine(PictureBox box)
        {
            int w = box.Width, h = box.Height;
            // A box taller than wide gets a vertical line down its middle; otherwise a horizontal
            // one, e.g. 200 x 80 gives (0, 40) to (200, 40).
            if (h > w)
                barCode.CreateLine(box, (int)lineWidth.Value, w / 2, 0, w / 2, h);
            else
                barCode.CreateLine(box, (int)lineWidth.Value, 0, h / 2, w, h / 2);
        }

        void AddPicture()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "图片|*.bmp;*.png;*.jpg;*.jpeg;*.gif|所有文件|*.*" };
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            // The values are read once so the threshold pass and the second black-and-white pass
            // both use the same ones.
            int fz = (int)threshold.Value, fb = invert.Checked ? 1 : 0, huidu = dither.Checked ? 1 : 0;
            AddElement(box =>
            {
                barCode.CreatePicture(box, dialog.FileName, fz, fb, huidu, Rotation);
                // Mono's MakeTransparent leaves the white it takes out black, so lay it on white again.
                Bitmap picture = new Bitmap(box.Image.Width, box.Image.Height);
                // The image is drawn at the size of the new bitmap, which matches the image's own
                // size, so it is not scaled.
                using (Graphics g = Graphics.FromImage(picture))
                {
                    g.Clear(Color.White);
                    g.DrawImage(box.Image, 0, 0, picture.Width, picture.Height);
                }
                box.Image = barCode.WhiteAndBlack(picture, fz, fb, huidu, Rotation);
            });
        }

        void PickFont()
        {
            FontDialog dialog = new FontDialog { Font = textFont };
            if (dialog.ShowDialog() == DialogResult.OK)
                textFont = dialog.Font;
        }

        void DecodeCurrent()
        {
            if (current == null)
                return;
            // A null result means nothing was recognised, and the message below reports that.
            ZXing.Result result = barCode.Decode(current);
            MessageBox.Show(result != null ? result.Text : "未识别到条码");
        }

        void Print()
        {
            // All inputs are read once, before any job is built.
            int w = (int)labelW.Value, h = (int)labelH.Value, gap = (int)labelGap.Value, d = (int)density.Value, n = (int)copies.Value, paper = (int)paperType.Value;
            List<byte> job;
            switch (model.SelectedIndex)
            {
                // The old model and the bitmap printer send their own output and return, so no job
                // goes through USBCLASS here.
                case 0:
                    printer.printPicture(canvas);
                    return;
                case 1:
                case 2:
                    // Both TSPL models share one builder; the flag is true only for the A100.
                    job = printer.printPicture_TSPL(canvas, w, h, gap, n, d, model.SelectedIndex == 2);
                    break;
                case 3:
                    // The BITMAP data needs the setup and PRINT commands around it.
                    List<byte> bitmap = printer.Picture_to_TSPLBMP_Data(canvas, 0, 0);
                    if (bitmap == null)
                        return;
                    // The label size and gap go in whole millimetres, matching the form's inputs.
                    job = Encoding.Default.GetBytes("SIZE " + w + " mm, " + h + " mm\r\nGAP " + gap + " mm,0 mm\r\nCLS\r\n").ToList();
                    job.AddRange(bitmap);
                    job.AddRange(Encoding.Default.GetBytes("PRINT 1," + n + "\r\n"));
                    break;
                case 4:
                    // Models 4 and 5 take the flattened bitmap, not the canvas.
                    job = printer.printPicture_v10(printer.Great_HB(canvas), w, h, gap, d, paper);
                    break;
                case 5:
                    job = printer.printPicture_v300(printer.Great_HB(canvas), w, h, gap, d, paper);
                    break;
                default:
                    printer.printbmp(printer.Great_HB(canvas));
                    return;
            }
            // A builder that gives no job sends nothing and opens no device.
            if (job == null)
                return;
            USBCLASS usb = new USBCLASS();
            // The second printer is tried only when the first device file fails to open, because
            // || short-circuits.
            if (usb.OpenUsbDevice(2501, 1416) == 1 || usb.OpenUsbDevice(2245, 774) == 1)
            {
                usb.Send_Byte(job.ToArray(), job.Count);
                usb.CloseDevice();
            }
            else
            {
                MessageBox.Show("端口未打开");
            }
        }

        /// <summary>
        /// Draws data, decoded with Encoding.Default, into hard_ziku_bmp from (x, y) in the printer's
        /// 24-dot font: 24x24 for a full-width character, 12x24 for an ASCII one. Each dot takes
        /// font_w x font_h cells; ziti 0 is 宋体, 1 is 黑体. Cells past the buffer are dropped.
        /// </summary>
        public static void LCD_SHOW_CN24x24_String(int x, int y, byte[] data, int font_w, int font_h, int ziti)
        {
            // The whole buffer is cleared first, so it holds only this call's text; a caller must
            // read it before the next call.
            Array.Clear(hard_ziku_bmp, 0, hard_ziku_bmp.Length);
            // The font size is in pixels, so one glyph fills a 24-dot-high cell.
            using (Font font = new Font(ziti == 1 ? "SimHei" : "SimSun", 24, GraphicsUnit.Pixel))
            {
                foreach (char ch in Encoding.Default.GetString(data))
                {
                    // A char below 128 gets a 12-dot cell; any other gets 24.
                    int width = ch < 128 ? 12 : 24;
                    using (Bitmap glyph = new Bitmap(width, 24))
                    using (Graphics g = Graphics.FromImage(glyph))
                    {
                        g.Clear(Color.White);
                        // GenericTypographic draws without the extra padding, so the glyph starts
                        // at the cell's top left.
                        g.DrawString(ch.ToString(), font, Brushes.Black, 0, 0, StringFormat.GenericTypographic);
                        for (int gx = 0; gx < width; gx++)
                            for (int gy = 0; gy < 24; gy++)
                                if (glyph.GetPixel(gx, gy).GetBrightness() < 0.5f)
                                    SetDot(x + gx * font_w, y + gy * font_h, font_w, font_h);
                    }
                    // The next char starts one scaled cell on: an ASCII char with font_w 2 moves x
                    // by 24.
                    x += width * font_w;
                }
            }
        }

        static void SetDot(int x, int y, int font_w, int font_h)
        {
            // Cells at or past the buffer's end in either direction are skipped, not written.
            for (int i = x; i < x + font_w && i < hard_ziku_bmp.GetLength(0); i++)
                for (int j = y; j < y + font_h && j < hard_ziku_bmp.GetLength(1); j++)
                    hard_ziku_bmp[i, j] = 1;
        }
    }
}
