using System;
using System.Windows.Forms;

namespace Solmevex
{
    class NumericTextBox: TextBox
    {
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Allows only digits and backspace. Every other key press is marked handled.
            if (Char.IsDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
            {
                return;
            }
            else
            {
                // Stop the character from being entered into the control since it is illegal.
                e.Handled = true;
            }
        }
    }
}
