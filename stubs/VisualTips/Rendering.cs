// Stand-in for Skybound.VisualTips.Rendering (part of a commercial tip library that no package
// registry serves): the Office-style renderer FSPropertyGrid gives its tip providers.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Skybound.VisualTips.Rendering
{
    public enum VisualTipOfficePreset
    {
        DeepBlue,
        Brown
    }

    /// <summary>
    /// Gleam lights the upper part of the tip; None leaves it flat.
    /// </summary>
    public enum VisualTipOfficeBackgroundEffect
    {
        Gleam,
        None
    }

    /// <summary>
    /// Draws a tip's background in the colour of its Preset.
    /// </summary>
    public class VisualTipOfficeRenderer
    {
        public VisualTipOfficePreset Preset { get; set; }

        public VisualTipOfficeBackgroundEffect BackgroundEffect { get; set; }

        public Color BackColor => Preset == VisualTipOfficePreset.DeepBlue ? Color.FromArgb(200, 218, 242) : Color.FromArgb(240, 226, 200);

        public void DrawBackground(Graphics graphics, Rectangle bounds)
        {
            if (BackgroundEffect == VisualTipOfficeBackgroundEffect.Gleam && bounds.Height > 1)
            {
                Rectangle upper = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2);
                using (Brush brush = new LinearGradientBrush(upper, Color.White, BackColor, LinearGradientMode.Vertical))
                    graphics.FillRectangle(brush, upper);
            }
            using (Pen pen = new Pen(ControlPaint.Dark(BackColor)))
                graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        }
    }
}
