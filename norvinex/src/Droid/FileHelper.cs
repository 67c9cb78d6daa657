/*
 * Android implementation of IFileHelper, registered with the Xamarin.Forms DependencyService, that
 * joins a file name onto the app's Personal folder path.
 */
using System;
using System.IO;

using Xamarin.Forms;

using norvinex.Droid;

[assembly: Dependency(typeof(FileHelper))]

namespace norvinex.Droid
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(path, filename);
        }
    }
}
