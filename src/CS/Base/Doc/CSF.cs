using System;
using System.IO;

namespace CS.Base.Doc
{
    /// <summary>
    /// The program's own folders.
    /// </summary>
    public enum CSFolder
    {
        /// <summary>
        /// Scratch files, e.g. the robots' copies of their AI libraries.
        /// </summary>
        Temp,
        /// <summary>
        /// Meshes and other entity files.
        /// </summary>
        Entity,
        /// <summary>
        /// Settings, e.g. the colour ranges.
        /// </summary>
        Config,
    }

    /// <summary>
    /// Finds the program's folders.
    /// </summary>
    public static class CSF
    {
        /// <summary>
        /// The folder named after the value, in the folder of the running program; it is created
        /// when missing. The path ends with a directory separator, so a file name can be appended.
        /// </summary>
        public static string Get(CSFolder folder)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder.ToString());
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }
    }
}
