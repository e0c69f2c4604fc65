/*
 * On-screen numeric keypad. Its buttons use SendKeys to type into whichever control holds focus,
 * and they never take focus themselves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dorredex
{
    /// <summary>
    /// 数字小键盘：按键发送到当前焦点所在的输入框，按键本身不取得焦点。
    /// 右侧中间留给窗体上的退出图标(pictureBox1)。
    /// </summary>
    public class NumKeyBoard : UserControl
    {
        private const int KeyWidth = 56;
        private const int KeyHeight = 50;

        public NumKeyBoard()
        {
            string digits = "1234567890";
            for (int i = 0; i < digits.Length; i++)
            {
                // The ten digits sit in rows of four, 60 px apart across and 55 px down. For
                // example, i = 9, the 0 key, lands at x 64, y 112, level with the confirm key.
                AddKey(digits[i].ToString(), digits[i].ToString(), 4 + (i % 4) * 60, 2 + (i / 4) * 55);
            }
            AddKey("←", "{BACKSPACE}", 245, 2);
            AddKey("确认", "{ENTER}", 245, 112);
        }

        private void AddKey(string text, string keys, int x, int y)
        {
            KeyButton btn = new KeyButton();
            btn.Text = text;
            btn.Font = new Font("宋体", 14F);
            btn.Location = new Point(x, y);
            btn.Size = new Size(KeyWidth, KeyHeight);
            btn.Click += delegate(object sender, EventArgs e) { SendKeys.Send(keys); };
            this.Controls.Add(btn);
        }

        /// <summary>
        /// 不取得焦点的按键
        /// </summary>
        private class KeyButton : Button
        {
            public KeyButton()
            {
                // Because the button cannot be selected, a click leaves focus on the input box,
                // and that box is where SendKeys types.
                this.SetStyle(ControlStyles.Selectable, false);
            }
        }
    }
}
