/*
 * Adds nothing to CheckBox and behaves as a plain CheckBox.
 */
using System.Windows.Forms;

namespace Garlavel.Controls
{
    public class CheckBoxEdit : CheckBox
    {
    }
}
