using System.ComponentModel;
using System.Windows.Forms;

namespace dorredex
{
    /// <summary>
    /// TextBox with a TextType that marks the kind of text it holds.
    /// </summary>
    public class TextBoxEx : TextBox
    {
        public TextBoxEx(IContainer container)
        {
            container.Add(this);
        }

        [Browsable(true)]
        [Description("文本类型")]
        public int TextType { get; set; }
    }
}
