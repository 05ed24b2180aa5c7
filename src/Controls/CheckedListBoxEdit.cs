/*
 * Adds nothing to CheckedListBox and behaves as a plain CheckedListBox.
 */
using System.Windows.Forms;

namespace Garlavel.Controls
{
    public class CheckedListBoxEdit : CheckedListBox
    {
    }
}
