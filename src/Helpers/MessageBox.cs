/*
 * Shows a Windows Forms message box with the given text on a new STA thread and returns at once,
 * without waiting for the box to close.
 */
using System.Threading;
using Microsoft.FSharp.Core;

namespace Helpers
{
    public static class MessageBox
    {
        public static void show(string s)
            {
                var thread = new Thread(() =>
                {
                    var dia = System.Windows.Forms.MessageBox.Show(s);
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
    }
}
