using Autodesk.AutoCAD.ApplicationServices;
using coreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace User_Functions
{
    public static class User_Handler
    {
        // Writes the message and a line end on the drawing's command line.
        public static void WriteLine(string message, Document document)
        {
            document.Editor.WriteMessage(message + "\n");
        }

        public static void WriteLine(string message)
        {
            WriteLine(message, coreApp.DocumentManager.MdiActiveDocument);
        }
    }
}
