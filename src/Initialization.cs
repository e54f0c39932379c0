/*
 * Announces that the extension is loaded once a document is active: Initialize hooks
 * Application.Idle, and the first idle event that finds an active document unhooks the handler and
 * writes the message.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace ClipDetail
{
    public class Initialization : IExtensionApplication
    {
        public void Initialize()
        {
            Application.Idle += new EventHandler(OnIdle);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            if (doc != null)
            {
                Application.Idle -= new EventHandler(OnIdle);

                doc.Editor.WriteMessage("\nClipDetailView loaded.\n");
            }
        }

        public void Terminate()
        {
        }
    }
}
