// Digital meter renderer. It is not a control: Draw() paints seven text slots into bmp, and the
// caller puts bmp into a PictureBox. Layout, top to bottom:
//   txtTopLeft ........................ txtTopRight     (small captions)
//                     txtTopCntr                        (value font, only if a centre line is set)
//                     txtCnter                          (value font: the main reading)
//                     txtBotCntr                        (value font, only if a centre line is set)
//   txtBotLeft ........................ txtBotRight     (small captions)
using System;
using System.Drawing;
using System.Drawing.Text;

namespace USBMagV2
{
    public class DigMeter
    {
        public Color BckColor = Color.White;

        /// <summary>
        /// Width of the PictureBox at which CntrFontSize applies. The value font scales with
        /// bmpWidth / initPBW. 0 means no scaling.
        /// </summary>
        public int initPBW = 0;

        /// <summary>
        /// Point size of the value lines at a bitmap width of initPBW. The value font is made
        /// smaller if the text would not fit the bitmap.
        /// </summary>
        public float CntrFontSize = 20f;

        public string txtTopLeft = "";
        public string txtTopCntr = "";
        public string txtTopRight = "";
        public string txtCnter = "";
        public string txtBotLeft = "";
        public string txtBotCntr = "";
        public string txtBotRight = "";

        public int bmpWidth = 124;
        public int bmpHeight = 60;

        /// <summary>
        /// The rendered meter.
        /// </summary>
        public Bitmap bmp { get; private set; }

        private const string FontName = "Arial";

        public DigMeter()
        {
            bmp = new Bitmap(bmpWidth, bmpHeight);
        }

        /// <summary>
        /// Makes a new bitmap of bmpWidth x bmpHeight.
        /// </summary>
        public void initMeter()
        {
            // The bitmap handed to the PictureBox before stays its image until the next draw, so
            // it is left to the garbage collector rather than disposed here.
            bmp = new Bitmap(Math.Max(1, bmpWidth), Math.Max(1, bmpHeight));
        }

        /// <summary>
        /// Renders the seven text slots on BckColor.
        /// </summary>
        public void Draw()
        {
            int W = bmp.Width, H = bmp.Height;
            float pad = Math.Max(2f, H / 40f);
            float valueSize = CntrFontSize > 0 ? CntrFontSize : 20f;
            if (initPBW > 0)
            {
                valueSize = valueSize * W / initPBW;
            }
            float capSize = Math.Max(7f, Math.Min(16f, valueSize * 0.3f));

            // One value line, or three (X, Y, Z) when a centre line above or below is set
            bool bThree = !string.IsNullOrEmpty(txtTopCntr) || !string.IsNullOrEmpty(txtBotCntr);
            string[] lines = bThree ? new string[] { txtTopCntr, txtCnter, txtBotCntr } : new string[] { txtCnter };

            using (Graphics g = Graphics.FromImage(bmp))
            using (Font capFont = new Font(FontName, capSize))
            using (Brush capBrush = new SolidBrush(Color.DimGray))
            using (Brush valBrush = new SolidBrush(Color.Black))
            using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
            {
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                g.Clear(BckColor.IsEmpty ? Color.White : BckColor);

                // Caption rows
                float capH = capFont.GetHeight(g);
                RectangleF top = new RectangleF(pad, pad, W - 2 * pad, capH);
                RectangleF bot = new RectangleF(pad, H - pad - capH, W - 2 * pad, capH);
                sf.LineAlignment = StringAlignment.Center;
                DrawIn(g, txtTopLeft, capFont, capBrush, top, sf, StringAlignment.Near);
                DrawIn(g, txtTopRight, capFont, capBrush, top, sf, StringAlignment.Far);
                DrawIn(g, txtBotLeft, capFont, capBrush, bot, sf, StringAlignment.Near);
                DrawIn(g, txtBotRight, capFont, capBrush, bot, sf, StringAlignment.Far);

                // Value lines, shrunk if needed to fit between the caption rows
                RectangleF mid = new RectangleF(pad, top.Bottom, W - 2 * pad, Math.Max(1f, bot.Top - top.Bottom));
                Font valFont = new Font(FontName, Math.Max(5f, valueSize), FontStyle.Bold);
                try
                {
                    float widest = 1f;
                    foreach (string s in lines)
                    {
                        widest = Math.Max(widest, g.MeasureString(s ?? "", valFont).Width);
                    }
                    float fit = Math.Min(mid.Width / widest, mid.Height / (valFont.GetHeight(g) * lines.Length));
                    if (fit < 1f)
                    {
                        float size = Math.Max(5f, valFont.Size * fit * 0.98f);
                        valFont.Dispose();
                        valFont = new Font(FontName, size, FontStyle.Bold);
                    }
                    float lineH = valFont.GetHeight(g);
                    float y = mid.Top + (mid.Height - lineH * lines.Length) / 2f;
                    foreach (string s in lines)
                    {
                        DrawIn(g, s, valFont, valBrush, new RectangleF(mid.X, y, mid.Width, lineH), sf, StringAlignment.Center);
                        y += lineH;
                    }
                }
                finally
                {
                    valFont.Dispose();
                }
            }
        }

        private static void DrawIn(Graphics g, string s, Font f, Brush b, RectangleF rc, StringFormat sf, StringAlignment align)
        {
            if (!string.IsNullOrEmpty(s))
            {
                sf.Alignment = align;
                g.DrawString(s, f, b, rc, sf);
            }
        }
    }
}
