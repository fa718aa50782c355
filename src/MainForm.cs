/*
 * Builds the calculator window: a read-only, right-aligned display with a Clear context menu, a
 * grid of key buttons and a File menu with Exit. Every key reaches DoKey by one of three paths:
 * typed keypad characters through KeyPress, Delete and F9 through KeyDown, and button clicks
 * through the char stored in each button's Tag. The display's text is the only state the keys
 * change, and DoKey appends to it, clears it or toggles a leading minus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TimeCalc
{
    /// <summary>
    /// The main window: the display, its keypad, the menu bar and the display's context menu.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// The order sets the keypad grid: index i goes to column i % 3, row i / 3, so "789" fills
        /// row 0 and '0' and ':' sit in columns 0 and 1 of row 3. KeyPress also uses this string to
        /// decide which typed characters count.
        /// </summary>
        private const string KEYPAD_CHARS = "7894561230:";

        private TextboxNoFocus m_display = new TextboxNoFocus();

        public MainForm()
        {
            Text = "TimeCalc";
            // Lets the form's KeyPress and KeyDown handlers see keys before any child control that
            // has focus.
            KeyPreview = true;
            ClientSize = new Size(176, 176);

            m_display.ReadOnly = true;
            m_display.TabStop = false;
            m_display.TextAlign = HorizontalAlignment.Right;
            m_display.SetBounds(8, 32, 160, 20);
            // Mono gives a text box its own ContextMenu, which would be shown instead of the strip.
            m_display.ContextMenu = null;
            m_display.ContextMenuStrip = new ContextMenuStrip();
            m_display.ContextMenuStrip.Renderer = new CustomProfessionalRendererContext();
            m_display.ContextMenuStrip.Items.Add("Clear", null, new EventHandler(clear_Click));
            Controls.Add(m_display);

            for (int i = 0; i < KEYPAD_CHARS.Length; i++)
            {
                // For example, '5' is index 4, so it lands in column 1, row 1.
                AddKey(KEYPAD_CHARS[i].ToString(), KEYPAD_CHARS[i], ButtonNoFocus.KeyType.KeyChar, i % 3, i / 3);
            }
            // Delete and F9 have no typed character, so their Keys values are stored as chars and
            // matched as key values instead.
            AddKey("±", (char)Keys.F9, ButtonNoFocus.KeyType.KeyValue, 2, 3);
            AddKey("Del", (char)Keys.Delete, ButtonNoFocus.KeyType.KeyValue, 3, 0);

            MenuStrip menuStrip = new MenuStrip();
            menuStrip.Renderer = new CustomProfessionalRenderer();
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
            fileMenu.DropDownItems.Add("Exit", null, new EventHandler(exit_Click));
            menuStrip.Items.Add(fileMenu);
            MainMenuStrip = menuStrip;
            Controls.Add(menuStrip);

            KeyPress += new KeyPressEventHandler(MainForm_KeyPress);
            KeyDown += new KeyEventHandler(MainForm_KeyDown);
        }

        private void AddKey(string text, char key, ButtonNoFocus.KeyType keyType, int column, int row)
        {
            ButtonNoFocus button = new ButtonNoFocus();
            button.Text = text;
            button.Tag = key;
            // Cells are 40 by 28 pixels with 36 by 24 buttons, leaving 4-pixel gaps. Del in column
            // 3 spans x 128 to 164, inside the 176-pixel client width.
            button.SetBounds(8 + column * 40, 60 + row * 28, 36, 24);
            button.Set(this, key, keyType);
            button.Click += new EventHandler(key_Click);
            Controls.Add(button);
        }

        /// <summary>
        /// Does what the key does: Delete clears the display, F9 toggles its sign and a keypad
        /// character is appended.
        /// </summary>
        private void DoKey(char key)
        {
            if (key == (char)Keys.Delete)
            {
                m_display.Text = "";
            }
            else if (key == (char)Keys.F9)
            {
                // "12" becomes "-12" and "-12" becomes "12"; an empty display becomes "-".
                m_display.Text = m_display.Text.StartsWith("-") ? m_display.Text.Substring(1) : "-" + m_display.Text;
            }
            else
            {
                // No check on what is built, so "1", ":" and "2" give "1:2".
                m_display.Text += key;
            }
        }

        void MainForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Characters outside the keypad set are ignored.
            if (KEYPAD_CHARS.IndexOf(e.KeyChar) >= 0) DoKey(e.KeyChar);
        }

        void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete and F9 raise no KeyPress character, so they are taken here from the key code.
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.F9) DoKey((char)e.KeyCode);
        }

        void key_Click(object sender, EventArgs e)
        {
            // Tag holds the boxed char set in AddKey, and DoKey receives that char.
            DoKey((char)((Control)sender).Tag);
        }

        void clear_Click(object sender, EventArgs e)
        {
            // Uses the same path as the Delete key, so clearing behaves identically.
            DoKey((char)Keys.Delete);
        }

        void exit_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
