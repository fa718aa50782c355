/*
 * Draws a calculator-style button that takes no focus and can be "pressed" from the keyboard of
 * its owning form. Set hooks the form's KeyPress and KeyDown events. A matching key shows the
 * pushed state until a one-shot 50 ms timer restores it. Mouse handlers track press, drag and
 * hover in shared state fields that OnPaint reads. OnPaint draws either a themed or a classic
 * button, chosen by whether a theme is active.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace TimeCalc
{
    class ButtonNoFocus : Button
    {
        public enum KeyType
        {
            KeyValue,
            KeyChar
        }

        /// <summary>
        /// Extended window styles merged in CreateParams: the control does not activate its window
        /// when clicked and is created topmost.
        /// </summary>
        public const int WS_EX_NOACTIVATE = 0x08000000;
        public const int WS_EX_TOPMOST = 0x00000008;

        public const int WM_MOUSELEAVE = 0x02A3;

        /// <summary>
        /// True only between a left-button press and the next mouse-up; while true, OnMouseMove
        /// ties the pushed look to whether the cursor is inside.
        /// </summary>
        private bool m_bMouseDown;
        private ButtonState m_buttonState;
        private char m_key;
        /// <summary>
        /// Set must run before any mouse-up or themed paint, because OnMouseUp and DrawButtonXP use
        /// this field without a null check.
        /// </summary>
        private Form m_form;
        private KeyType m_keyType;

        private Timer m_timerClick = new Timer();

        [DllImport("UxTheme.dll")]
        internal static extern int IsThemeActive();

        private bool m_bVisualStyleEnabled;

        private bool m_bMouseOver;

        public ButtonNoFocus()
            : base()
        {
            m_bVisualStyleEnabled = VisualStylesEnabled();

            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.DoubleBuffer,true);
            // One-shot flash: each key match starts the timer, and the first tick stops it, so the
            // pushed look lasts about 50 ms.
            m_timerClick.Interval = 50;
            m_timerClick.Tick += new EventHandler(m_timerClick_Tick);
        }

        public void Set(Form form, char key,KeyType keyType)
        {
            m_key = key;
            m_keyType = keyType;
            m_form = form;
            m_form.KeyPress += new KeyPressEventHandler(form_KeyPress);
            m_form.KeyDown += new KeyEventHandler(m_form_KeyDown);
        }

        void m_form_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Delete and F9 go through this path, and only when they equal the key given to
            // Set; other keys are left to form_KeyPress.
            if (m_keyType != KeyType.KeyValue) return;
            if (e.KeyValue == (char)Keys.Delete || e.KeyValue == (char)Keys.F9)
            {
                if (e.KeyValue == m_key)
                {
                    m_buttonState = ButtonState.Pushed;
                    Invalidate();
                    m_timerClick.Start();
                }
            }
        }

        void m_timerClick_Tick(object sender, EventArgs e)
        {
            m_buttonState = ButtonState.Normal;
            Invalidate();
            m_timerClick.Stop();
        }

        void form_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (m_keyType != KeyType.KeyChar) return;
            // Skipping when already pushed keeps a held, auto-repeating key from restarting the
            // flash.
            if (e.KeyChar == m_key && m_buttonState != ButtonState.Pushed)
            {
                m_buttonState = ButtonState.Pushed;
                Invalidate();
                m_timerClick.Start();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= WS_EX_NOACTIVATE | WS_EX_TOPMOST;
                return cp;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_bVisualStyleEnabled)
            {
                DrawButtonXP(e.Graphics);
            }
            else
            {
                DrawButton(e.Graphics);
            }
        }

        protected override void OnStyleChanged(EventArgs e)
        {
            m_bVisualStyleEnabled = VisualStylesEnabled();
            base.OnStyleChanged(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_bMouseDown)
            {
                // Dragging off the button shows it released and dragging back shows it pushed,
                // matching a normal button's press feedback.
                bool bHit = IsHit();
                if (bHit && (m_buttonState == ButtonState.Normal)) m_buttonState = ButtonState.Pushed;
                else if (!bHit && (m_buttonState == ButtonState.Pushed)) m_buttonState = ButtonState.Normal;
            }
            else
            {
                m_bMouseOver = true;
            }
            Invalidate();
            base.OnMouseMove(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            m_bMouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            m_bMouseOver = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        private bool IsHit()
        {
            // Hit test in screen coordinates, excluding the right and bottom edges: with X=100 and
            // Width=40, cursor X 100 to 139 hits and 140 misses.
            Rectangle rect = RectangleToScreen(new Rectangle(new Point(0, 0), Size));

            if (Cursor.Position.X >= rect.X && Cursor.Position.Y >= rect.Y
                && Cursor.Position.X < rect.X + rect.Width && Cursor.Position.Y < rect.Y + rect.Height)
            {
                return true;
            }

            return false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Right or middle presses neither push the button nor reach the base handler.
            if (e.Button != MouseButtons.Left) return;

            m_bMouseDown = true;
            m_buttonState = ButtonState.Pushed;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any button release clears the pushed state, then focus goes back to the form, which
            // the key handlers listen on.
            m_bMouseDown = false;
            m_buttonState = ButtonState.Normal;
            Invalidate();
            base.OnMouseUp(e);
            m_form.Focus();
        }

        private void DrawButton(Graphics g)
        {
            SizeF size = g.MeasureString(Text, Font);
            SolidBrush brush = new SolidBrush(ForeColor);

            ControlPaint.DrawButton(g, 0, 0, Width, Height, m_buttonState);
            // Text is centred from its measured size: Width 40 and text width 10 give x = (40 -
            // 10) / 2 = 15.
            g.DrawString(Text, Font, brush, (Width - size.Width) / 2, (Height - size.Height) / 2);
            brush.Dispose();
        }

        private void DrawButtonXP(Graphics g)
        {
            System.Windows.Forms.VisualStyles.PushButtonState buttonState = System.Windows.Forms.VisualStyles.PushButtonState.Normal;

            // Pushed outranks hover, so a pressed button under the cursor draws Pressed, not Hot.
            if (m_buttonState == ButtonState.Pushed) buttonState = System.Windows.Forms.VisualStyles.PushButtonState.Pressed;
            else if (m_bMouseOver) buttonState = System.Windows.Forms.VisualStyles.PushButtonState.Hot;

            SizeF size = g.MeasureString(Text, Font);
            SolidBrush brush = new SolidBrush(ForeColor);

            Rectangle rect = new Rectangle(0, 0, Width, Height);
            SolidBrush backBrush = new SolidBrush(m_form.BackColor);
            // Filling with the form's back colour first means any area the themed button leaves
            // unpainted shows the form, not leftover pixels.
            g.FillRectangle(backBrush, rect);
            backBrush.Dispose();
            ButtonRenderer.DrawButton(g, rect, buttonState);

            g.DrawString(Text, Font, brush, (Width - size.Width) / 2, (Height - size.Height) / 2);
            brush.Dispose();
        }

        protected static bool VisualStylesEnabled()
        {
            try
            {
                // Only a return of 1 counts as themed; any other value, or a missing UxTheme.dll,
                // selects the classic drawing path.
                if (IsThemeActive() == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }
    }
}
