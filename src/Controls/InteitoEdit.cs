/*
 * A TextBox for an integer, bound to a database field through DataField. Keystrokes other than
 * digits and control keys are dropped, and the text is read back as an int or as a nullable
 * object.
 */
using System;
using System.Windows.Forms;

namespace Garlavel.Controls
{
    /// <summary>
    /// Edição de um número inteiro
    /// </summary>
    public class InteitoEdit : TextBox, IDataField
    {
        private string fDataField;

        [System.ComponentModel.Category("Data")]
        public string DataField
        {
            get { return fDataField; }
            set { fDataField = value; }
        }

        public int Value
        {
            get
            {
                int valor;
                // Text that does not parse gives 0, e.g. "" or "99999999999", which overflows int.
                int.TryParse(Text, out valor);
                return valor;
            }
            set { Text = value.ToString(); }
        }

        public object EditValue
        {
            get { return String.IsNullOrEmpty(Text) ? null : (object)Value; }
            set { Text = (value == null) ? String.Empty : Convert.ToInt32(value).ToString(); }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // No minus sign gets through, so a negative number can't be typed.
            if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
    }
}
