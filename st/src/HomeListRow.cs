using System;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// HomeListRow — a single row of a Home-style list panel: a fixed
    /// 16px icon at a fixed left inset, text just right of it, vertically
    /// centered, and a light-blue background while the row is hovered.
    /// </summary>
    public class HomeListRow : Panel
    {
        public event EventHandler RowClick;

        /// <summary>
        /// The icon is not scaled: an image larger than 16x16 is cropped and a smaller one keeps
        /// its size.
        /// </summary>
        public HomeListRow(Image Icon16, string sText)
        {
            this.BackColor = HomeCardPanel.CardBackgroundColor;

            IconBox = new PictureBox();
            IconBox.Image = Icon16;
            IconBox.SizeMode = PictureBoxSizeMode.Normal;
            IconBox.Size = new Size(16, 16);
            IconBox.Location = new Point(2, 4);
            IconBox.BackColor = Color.Transparent;
            IconBox.Cursor = Cursors.Hand;
            this.Controls.Add(IconBox);

            TextLabel = new Label();
            TextLabel.Text = sText;
            TextLabel.AutoSize = false;
            TextLabel.TextAlign = ContentAlignment.MiddleLeft;
            TextLabel.Location = new Point(22, 0);
            TextLabel.BackColor = Color.Transparent;
            TextLabel.Cursor = Cursors.Hand;
            this.Controls.Add(TextLabel);

            // Both child controls block Panel.MouseEnter/MouseLeave, exactly
            // like HomeCardPanel's own child-tracking — kept in sync by forwarding.
            IconBox.Click += (s, e) => { RowClick?.Invoke(this, EventArgs.Empty); };
            TextLabel.Click += (s, e) => { RowClick?.Invoke(this, EventArgs.Empty); };
            this.Click += (s, e) => { RowClick?.Invoke(this, EventArgs.Empty); };

            // Child enter and leave are forwarded to the row, so hovering the icon or the text
            // still highlights the row.
            IconBox.MouseEnter += (s, e) => { OnMouseEnter(e); };
            IconBox.MouseLeave += (s, e) => { OnMouseLeave(e); };
            TextLabel.MouseEnter += (s, e) => { OnMouseEnter(e); };
            TextLabel.MouseLeave += (s, e) => { OnMouseLeave(e); };

            UpdateLabelSize();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateLabelSize();
        }

        private void UpdateLabelSize()
        {
            // The label takes the remaining width and the full height, clamped at zero for rows
            // narrower than its left offset.
            TextLabel.Size = new Size(Math.Max(this.Width - TextLabel.Left, 0), this.Height);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
                this.BackColor = HomeCardPanel.IconHoverBackColor;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.BackColor = HomeCardPanel.CardBackgroundColor;
        }

        /// <summary>
        /// Search highlight: a slate-gray background with a single-line border
        /// while highlighted, the normal card background otherwise.
        /// </summary>
        public void SetSearchHighlighted(bool bHighlighted)
        {
            this.BorderStyle = bHighlighted ? BorderStyle.FixedSingle : BorderStyle.None;
            // A hover leave afterwards resets the background to the card colour, so the highlight
            // is lost once the pointer passes over the row.
            this.BackColor = bHighlighted ? Color.SlateGray : HomeCardPanel.CardBackgroundColor;
        }

        private readonly PictureBox IconBox;
        private readonly Label TextLabel;

    } // class HomeListRow
} // namespace st
