using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
   // The chat bubbles' colours and their rounded painting, shared by the chat
   // control and the proposal cards.
   public static class AiBubbleStyle
   {
      // The App bubble's grey (AiChatUserControl.AddBubble) with white text.
      public static readonly Color AppFill = Color.FromArgb(80, 80, 80);
      public static readonly Color AppText = Color.White;
      // The status ("thinking") row: a light box with dark grey text and outline.
      public static readonly Color ThinkingFill = Color.FromArgb(242, 242, 242);
      public static readonly Color ThinkingInk = Color.FromArgb(90, 90, 90);

      // A rounded rectangle of radius r filled in Fill and, if given, outlined.
      public static void PaintRounded(Graphics G, Rectangle Bounds, Color Fill, Color? Outline, int r)
      {
         G.SmoothingMode = SmoothingMode.AntiAlias;
         // One pixel less in width and height, so the right and bottom arcs stay inside.
         Rectangle rect = new Rectangle(Bounds.X, Bounds.Y, Bounds.Width - 1, Bounds.Height - 1);
         if (rect.Width < r || rect.Height < r)
            return;
         using (GraphicsPath path = new GraphicsPath())
         {
            path.AddArc(rect.X, rect.Y, r, r, 180, 90);
            path.AddArc(rect.Right - r, rect.Y, r, r, 270, 90);
            path.AddArc(rect.Right - r, rect.Bottom - r, r, r, 0, 90);
            path.AddArc(rect.X, rect.Bottom - r, r, r, 90, 90);
            path.CloseFigure();
            using (SolidBrush B = new SolidBrush(Fill))
               G.FillPath(B, path);
            if (Outline.HasValue)
               using (Pen P = new Pen(Outline.Value))
                  G.DrawPath(P, path);
         }
      }
   }

   // A flat button drawn in a bubble's colours: Ink for text and border, Surface behind.
   public class AiBubbleButton : Button
   {
      public AiBubbleButton()
      {
         FlatStyle = FlatStyle.Flat;
         Ink = AiBubbleStyle.AppText;
         Surface = AiBubbleStyle.AppFill;
      }

      public Color Ink
      {
         get { return ForeColor; }
         set { ForeColor = value; FlatAppearance.BorderColor = value; }
      }

      public Color Surface
      {
         get { return BackColor; }
         set { BackColor = value; FlatAppearance.MouseOverBackColor = ControlPaint.Light(value, 0.2f); FlatAppearance.MouseDownBackColor = ControlPaint.Dark(value, 0.05f); }
      }
   }
}
