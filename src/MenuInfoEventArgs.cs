/*
 * Event data carrying one read-only integer icon identifier, set at construction.
 */
using System;
using System.Windows.Forms;

namespace Garlavel
{
  public class MenuInfoEventArgs : EventArgs
  {
    private int fIconeID;

    public MenuInfoEventArgs(int iconeID)
    {
      fIconeID = iconeID;
    }

    public int IconeID
    {
      get { return fIconeID; }
    }
  }
}
