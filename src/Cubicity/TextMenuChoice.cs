/*
 * Holds one menu entry's label and whether it can be picked, on by default.
 */
namespace Cubicity
{
    public class TextMenuChoice
    {
        public string Text;
        public bool Enabled = true;

        public TextMenuChoice(string text)
        {
            this.Text = text;
        }

    }
}
