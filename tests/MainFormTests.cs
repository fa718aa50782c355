/*
 * Tests build MainForm as the program does, show it and drive it by invoking its protected
 * OnKeyPress, OnKeyDown and WndProc through reflection instead of real input. A button counts as
 * pushed when its rendered pixels differ from a snapshot taken once the form has settled. Pump
 * runs the message loop for a while so that timed and deferred work happens between steps. The
 * renderers are checked by drawing straight onto bitmaps and inspecting pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TimeCalc
{
    /// <summary>
    /// Drives the main window as the program builds it, shown under Xvfb.
    /// </summary>
    public class MainFormTests
    {
        /// <summary>
        /// Standard Win32 mouse message identifiers passed to WndProc.
        /// </summary>
        private const int WM_MOUSEMOVE = 0x200;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_RBUTTONDOWN = 0x204;

        [Fact]
        public void TypedKeyEntersDisplayAndFlashesItsButton()
        {
            using (MainForm form = ShowForm())
            {
                ButtonNoFocus seven = Key(form, "7"), delete = Key(form, "Del");
                string normal = Look(seven), deleteNormal = Look(delete);

                // Delete as a typed character and D7 as a key code come through the wrong channels
                // for these buttons, so neither key's look may change.
                Raise(form, "OnKeyPress", new KeyPressEventArgs((char)Keys.Delete));
                Raise(form, "OnKeyDown", new KeyEventArgs(Keys.D7));
                Assert.Equal(deleteNormal, Look(delete));
                Assert.Equal(normal, Look(seven));

                Raise(form, "OnKeyPress", new KeyPressEventArgs('7'));
                Assert.Equal("7", Display(form).Text);
                Assert.NotEqual(normal, Look(seven));
                // Within 150 ms the flash started by the typed '7' must have ended.
                Pump(150);
                Assert.Equal(normal, Look(seven));
            }
        }

        [Fact]
        public void DeleteClearsAndF9TogglesSign()
        {
            using (MainForm form = ShowForm())
            {
                ButtonNoFocus sign = Key(form, "±"), delete = Key(form, "Del");
                string signNormal = Look(sign), deleteNormal = Look(delete);
                Raise(form, "OnKeyPress", new KeyPressEventArgs('1'));

                // F9 turns "1" into "-1", and the second press turns it back.
                Raise(form, "OnKeyDown", new KeyEventArgs(Keys.F9));
                Assert.Equal("-1", Display(form).Text);
                Assert.NotEqual(signNormal, Look(sign));
                Raise(form, "OnKeyDown", new KeyEventArgs(Keys.F9));
                Assert.Equal("1", Display(form).Text);

                Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                Assert.Equal("", Display(form).Text);
                Assert.NotEqual(deleteNormal, Look(delete));
            }
        }

        [Fact]
        public void MouseClickOnKeyPushesEntersKeyAndGivesFocusBack()
        {
            using (MainForm form = ShowForm())
            {
                ButtonNoFocus colon = Key(form, ":");
                string normal = Look(colon);
                bool lostFocus = false;

                // A right press must not push the key; only the left press on the next step does.
                Send(colon, WM_RBUTTONDOWN, 5, 5);
                Assert.Equal(normal, Look(colon));
                Send(colon, WM_LBUTTONDOWN, 5, 5);
                Assert.NotEqual(normal, Look(colon));

                // The handler is attached after the press, so only a focus loss during release is
                // counted.
                colon.LostFocus += delegate { lostFocus = true; };
                Send(colon, WM_LBUTTONUP, 5, 5);
                Assert.Equal(normal, Look(colon));
                Assert.Equal(":", Display(form).Text);
                Assert.True(lostFocus);
            }
        }

        [Fact]
        public void DraggingPastKeyEdgeDrawsItNormal()
        {
            using (MainForm form = ShowForm())
            {
                ButtonNoFocus seven = Key(form, "7");
                string normal = Look(seven);
                Rectangle screen = seven.RectangleToScreen(seven.ClientRectangle);
                Send(seven, WM_LBUTTONDOWN, 5, 5);

                // The real cursor and the message coordinates both move to x = Width, one past the
                // last pixel column, so a check of either sees the pointer outside. The next step
                // moves back to Width - 1, inside.
                Cursor.Position = new Point(screen.Right, screen.Top + 5);
                Send(seven, WM_MOUSEMOVE, seven.Width, 5);
                Assert.Equal(normal, Look(seven));

                Cursor.Position = new Point(screen.Right - 1, screen.Top + 5);
                Send(seven, WM_MOUSEMOVE, seven.Width - 1, 5);
                Assert.NotEqual(normal, Look(seven));
            }
        }

        [Fact]
        public void LeftPressOnDisplayNeitherFocusesNorSelects()
        {
            using (MainForm form = ShowForm())
            {
                TextboxNoFocus display = Display(form);
                display.Text = "12:34";
                // Focus is put on a key first, so the assertion shows that the display did not
                // take it.
                Key(form, "7").Focus();

                Send(display, WM_LBUTTONDOWN, 10, 5);
                Assert.False(display.Focused);
                Assert.Equal(0, display.SelectionLength);
            }
        }

        [Fact]
        public void MenuBarRendererPaintsOnlyDropDownBackground()
        {
            using (MainForm form = ShowForm())
            {
                ToolStripRenderer renderer = form.MainMenuStrip.Renderer;
                ToolStripMenuItem fileMenu = (ToolStripMenuItem)form.MainMenuStrip.Items[0];

                // Background fills with magenta before drawing, so a magenta centre means the
                // renderer painted nothing on the menu bar, while the File drop-down gets painted.
                Assert.Equal(Color.Magenta.ToArgb(), Background(renderer, form.MainMenuStrip).ToArgb());
                Assert.NotEqual(Color.Magenta.ToArgb(), Background(renderer, fileMenu.DropDown).ToArgb());
            }
        }

        [Fact]
        public void ContextRendererDrawsTextLowerInMenuTextColour()
        {
            using (MainForm form = ShowForm())
            {
                ToolStripItem clear = Display(form).ContextMenuStrip.Items[0];
                Color ink, plainInk;

                // The stock professional renderer gives the baseline: the custom one must draw the
                // same text 3 rows lower and in MenuText, although red is requested.
                int top = TextTop(Display(form).ContextMenuStrip.Renderer, clear, out ink);
                int plainTop = TextTop(new ToolStripProfessionalRenderer(), clear, out plainInk);
                Assert.Equal(plainTop + 3, top);
                Assert.Equal(SystemColors.MenuText.ToArgb(), ink.ToArgb());
            }
        }

        static MainForm ShowForm()
        {
            MainForm form = new MainForm();
            form.Show();
            // Lets the handle, layout and first paint finish before any snapshot is taken.
            Pump(100);
            return form;
        }

        static ButtonNoFocus Key(Form form, string text)
        {
            // Single throws if no button, or more than one, carries the text.
            return form.Controls.OfType<ButtonNoFocus>().Single(b => b.Text == text);
        }

        static TextboxNoFocus Display(Form form)
        {
            return form.Controls.OfType<TextboxNoFocus>().Single();
        }

        static void Raise(object target, string method, object argument)
        {
            // Looks up a non-public instance method on the runtime type, which also finds
            // protected methods inherited from WinForms. An exception thrown inside arrives
            // wrapped in TargetInvocationException.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { argument });
        }

        static void Send(Control control, int msg, int x, int y)
        {
            // The wParam mouse-key flags are 0 on left release, 2 for a right press and 1
            // otherwise, so mouse moves are sent as if the left button is held.
            int buttons = msg == WM_LBUTTONUP ? 0 : msg == WM_RBUTTONDOWN ? 2 : 1;
            // The lParam packs y in the high word and x in the low word, so (5, 5) becomes
            // 0x50005.
            Raise(control, "WndProc", Message.Create(control.Handle, msg, (IntPtr)buttons, (IntPtr)((y << 16) | x)));
        }

        static void Pump(int milliseconds)
        {
            // Busy-waits on the message loop with 5 ms sleeps, not a single DoEvents, so that
            // timers get time to fire.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// What the control paints, as a string to compare.
        /// </summary>
        static string Look(Control control)
        {
            // Saving as BMP keeps every pixel exact, and Base64 turns the image into a string that
            // Assert.Equal can compare.
            using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
            using (MemoryStream stream = new MemoryStream())
            {
                control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                bitmap.Save(stream, ImageFormat.Bmp);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        static Color Background(ToolStripRenderer renderer, ToolStrip strip)
        {
            using (Bitmap bitmap = new Bitmap(strip.Width, strip.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Magenta);
                    renderer.DrawToolStripBackground(new ToolStripRenderEventArgs(g, strip));
                }
                // Only the centre pixel is sampled, away from borders and edges.
                return bitmap.GetPixel(strip.Width / 2, strip.Height / 2);
            }
        }

        /// <summary>
        /// Draws the item's text in red on white and returns its first inked row and its darkest
        /// colour.
        /// </summary>
        static int TextTop(ToolStripRenderer renderer, ToolStripItem item, out Color ink)
        {
            using (Bitmap bitmap = new Bitmap(60, 30))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    renderer.DrawItemText(new ToolStripItemTextRenderEventArgs(g, item, item.Text,
                        new Rectangle(0, 0, 60, 20), Color.Red, item.Font, TextFormatFlags.Left));
                }
                // Stays -1 if nothing was drawn.
                int top = -1;
                ink = Color.White;
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        Color pixel = bitmap.GetPixel(x, y);
                        // The first row with any non-white pixel marks the top of the text.
                        if (pixel.ToArgb() != Color.White.ToArgb() && top < 0) top = y;
                        // Darkness is the sum of R, G and B, starting from white's 765, so the
                        // darkest pixel seen wins.
                        if (pixel.R + pixel.G + pixel.B < ink.R + ink.G + ink.B) ink = pixel;
                    }
                }
                return top;
            }
        }
    }
}
