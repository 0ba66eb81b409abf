namespace App.Rendering
{
    internal static partial class AppState
    {
        /// <summary>
        /// The settings page's values: the page name of the transfer-function editor, ids of this
        /// run, and the page's scripts and styles.
        /// </summary>
        static AppState()
        {
            ApplicationTitle = "transferFunction";
            WindowGuid = System.Guid.NewGuid();
            SessionGuid = System.Guid.NewGuid();
            References = Comparison.ReferenceList.References;
        }
    }
}
