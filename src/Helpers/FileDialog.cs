/*
 * Shows Windows Forms open-file, folder and save-file dialogs from any calling thread and returns
 * the chosen path as an F# option. Each method starts a new STA thread that shows the dialog. That
 * thread completes a TaskCompletionSource with the path, or with null on cancel, while the caller
 * blocks on Task.Result. A null result is returned as null, which C# callers see as None.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

namespace Helpers
{
    public static class FileDialog
    {
        /// <summary>
        /// Blocks the caller until the dialog closes and returns the chosen FileName; a cancelled
        /// dialog yields None.
        /// </summary>
        public static FSharpOption<string> openDialog(string filter)
        {
            var tcs = new TaskCompletionSource<System.String>();
            // The dialog runs on its own thread so it gets the single-threaded apartment that
            // Windows Forms dialogs need, whatever apartment the caller is in.
            var thread = new System.Threading.Thread(() =>
            {
                var filterString = filter;
                var dia = new System.Windows.Forms.OpenFileDialog();
                dia.Filter = filterString;
                tcs.TrySetResult(dia.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dia.FileName : null);
            });
            // The apartment state has to be set before Start, because the runtime rejects the
            // change on a thread that is already running.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            try
            {
                // Result blocks until the dialog thread calls TrySetResult. Example: pressing
                // Cancel stores null, so this returns null (None), while OK with a chosen file
                // returns Some of that path.
                return tcs.Task.Result == null ? null : FSharpOption<string>.Some(tcs.Task.Result);
            }
            catch (Exception e)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Same blocking pattern as openDialog, returning SelectedPath (None when cancelled).
        /// </summary>
        public static FSharpOption<string> openFolder()
        {
            var tcs = new TaskCompletionSource<System.String>();
            var thread = new System.Threading.Thread(() =>
            {
                var dial = new System.Windows.Forms.FolderBrowserDialog();
                tcs.TrySetResult(dial.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dial.SelectedPath : null);
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            try {
                return tcs.Task.Result == null ? null : FSharpOption<string>.Some(tcs.Task.Result);
            }
            catch (Exception e)
            {
                return null;
            }
            
        }

        /// <summary>
        /// Uses the same pattern for a save dialog. The filter takes the Windows Forms
        /// "Description|*.ext" format, and the result is the chosen file name, or None when the
        /// dialog is cancelled.
        /// </summary>
        public static FSharpOption<string> openSaveDialog(string filter)
        {
            var tcs = new TaskCompletionSource<System.String>();
            var thread = new System.Threading.Thread(() =>
            {
                var filterString = filter;
            
                var dia = new System.Windows.Forms.SaveFileDialog();
                dia.Filter = filterString;
                tcs.TrySetResult(dia.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dia.FileName : null);
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            try
            {
                return tcs.Task.Result == null ? null : FSharpOption<string>.Some(tcs.Task.Result);
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
