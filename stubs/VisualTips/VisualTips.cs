// Stand-in for Skybound.VisualTips (a commercial tip library that no package registry serves), with
// the members FSPropertyGrid uses: a provider that shows a tip (title, image and text) in a small
// borderless top-most window below given screen bounds.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Skybound.VisualTips.Rendering;

namespace Skybound.VisualTips
{
    /// <summary>
    /// Single: showing a tip closes the provider's other tips. MultipleSameLocation: tips stay open
    /// together.
    /// </summary>
    public enum VisualTipDisplayMode
    {
        Single,
        MultipleSameLocation
    }

    /// <summary>
    /// Show must be set for ShowTip to show the tip; the arrow and animation options are carried
    /// as metadata only.
    /// </summary>
    [Flags]
    public enum VisualTipDisplayOptions
    {
        Show = 1,
        DisplayArrow = 2,
        Animate = 4,
        DisplayArrowNE = 8,
        DisplayArrowSE = 16
    }

    /// <summary>
    /// What a tip shows.
    /// </summary>
    public class VisualTip
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public Image Image { get; set; }

        public Font Font { get; set; } = SystemFonts.StatusFont;
    }

    /// <summary>
    /// Shows tips. A tip closes when it is clicked or after a few seconds.
    /// </summary>
    public class VisualTipProvider
    {
        private const int ShowMilliseconds = 5000;

        private readonly List<Form> _shown = new List<Form>();
        private readonly Dictionary<object, VisualTip> _tips = new Dictionary<object, VisualTip>();

        public VisualTipOfficeRenderer Renderer { get; set; } = new VisualTipOfficeRenderer();

        public VisualTipDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// True while a tip of this provider shows.
        /// </summary>
        public bool IsTipDisplayed => _shown.Count > 0;

        /// <summary>
        /// Relates a component to the tip that tells about it.
        /// </summary>
        public void SetVisualTip(object component, VisualTip tip)
        {
            _tips[component] = tip;
        }

        /// <summary>
        /// Shows the tip with its left edge at the left of bounds, just below control, which stands
        /// at the top of bounds.
        /// </summary>
        public void ShowTip(VisualTip tip, Rectangle bounds, Control control, VisualTipDisplayOptions options)
        {
            if ((options & VisualTipDisplayOptions.Show) == 0)
                return;
            if (DisplayMode == VisualTipDisplayMode.Single)
                while (_shown.Count > 0)
                    _shown[0].Close();
            Form form = CreateTipForm(tip);
            form.Location = new Point(bounds.Left, bounds.Top + control.Height);
            Timer timer = new Timer { Interval = ShowMilliseconds };
            timer.Tick += delegate { form.Close(); };
            form.FormClosed += delegate
            {
                timer.Dispose();
                _shown.Remove(form);
            };
            _shown.Add(form);
            form.Show();
            timer.Start();
        }

        private Form CreateTipForm(VisualTip tip)
        {
            Form form = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(6),
                BackColor = Renderer.BackColor
            };
            form.Paint += (sender, e) => Renderer.DrawBackground(e.Graphics, form.ClientRectangle);
            FlowLayoutPanel body = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, BackColor = Color.Transparent };
            body.Controls.Add(new Label { Text = tip.Title, Font = new Font(tip.Font, FontStyle.Bold), AutoSize = true, BackColor = Color.Transparent });
            FlowLayoutPanel line = new FlowLayoutPanel { AutoSize = true, BackColor = Color.Transparent };
            if (tip.Image != null)
                line.Controls.Add(new PictureBox { Image = tip.Image, SizeMode = PictureBoxSizeMode.AutoSize });
            line.Controls.Add(new Label { Text = tip.Text, Font = tip.Font, AutoSize = true, BackColor = Color.Transparent });
            body.Controls.Add(line);
            form.Controls.Add(body);
            foreach (Control c in new Control[] { form, body, line }.Concat(body.Controls.Cast<Control>()))
                c.Click += delegate { form.Close(); };
            return form;
        }
    }
}
