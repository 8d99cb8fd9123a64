/*
 * Reads, writes, checks and deletes plain text files in the app's private Personal folder, and is
 * registered as the Xamarin.Forms dependency for IFileService. Each call rebuilds the full path
 * from the folder and the given name, and holds no state between calls.
 */
using System;
using System.IO;
using System.Text;
using Plugin.CurrentActivity;
using RemoteBusinessManager.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidFileService))]
namespace RemoteBusinessManager.Droid
{
    public class AndroidFileService : IFileService
    {
        public AndroidFileService()
        {
        }

        /// <summary>
        /// Each method resolves the file name against the app's Personal folder.
        /// </summary>
        public void DeleteUserFile(string fileName)
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(documentsPath, fileName);

            // IsFileExist runs Path.Combine again on this full path, and since the path is already
            // rooted, Path.Combine returns it unchanged. Deleting a file that is not there is
            // therefore a quiet no-op.
            if (IsFileExist(path))
            {
                File.Delete(path);
            }
        }

        public string GetUserFile(string fileName)
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(documentsPath, fileName);
            // File.OpenText throws if the file is missing, so callers can check IsFileExist first.
            using (StreamReader sr = File.OpenText(path))
            {
                StringBuilder s = new StringBuilder();
                string line = "";

                // ReadLine removes the line breaks and they are not put back, so the text "a",
                // newline, "b" comes back as "ab".
                while ((line = sr.ReadLine()) != null)
                {
                    s.Append(line);
                }
                return s.ToString();
            }

        }

        public bool IsFileExist(string fileName)
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(documentsPath, fileName);
            if (File.Exists(path))
            {
                return true;
            }
            return false;
        }

        public string WriteUserFile(string info, string fileName)
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			var path = Path.Combine(documentsPath, fileName);


            // CreateText replaces any existing file, and WriteLine adds one trailing newline after
            // info.
            using (StreamWriter outputFile = File.CreateText(path))
            {
                outputFile.WriteLine(info);
                outputFile.Close();
            }

            // Failures surface as exceptions, so a call that returns always returns "ok".
            return "ok";
        }
    }
}
