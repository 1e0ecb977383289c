using System;
using System.IO;
using ActionRunner.Properties;

namespace ActionRunner
{
    /// <summary>
    /// Builds the path that a processed image is saved to, from the naming and directory
    /// conventions chosen in the Options window.
    /// </summary>
    public class NamingHelper
    {
        /// <summary>
        /// Convention 1 keeps the source's name, 2 gives name_action, 3 action_name and 4 name_N
        /// with the first N from 1 up whose file does not exist yet; any other value acts as 1. The
        /// source's extension is always kept. With the directory convention the file goes into a
        /// subfolder named after the action, and a file of a queued folder into a subfolder named
        /// after its folder. Missing subfolders are created.
        /// </summary>
        public String GetExportName(FileInfo fileInfo, String outputDirectory, String actionName, Boolean isDirectory)
        {
            var directory = outputDirectory;
            if (Settings.Default.DirectoryConvention)
            {
                directory = Path.Combine(directory, actionName);
            }
            if (isDirectory)
            {
                directory = Path.Combine(directory, fileInfo.Directory.Name);
            }
            Directory.CreateDirectory(directory);

            var name = Path.GetFileNameWithoutExtension(fileInfo.Name);
            switch (Settings.Default.NamingConvention)
            {
                case 2:
                    name = name + "_" + actionName;
                    break;
                case 3:
                    name = actionName + "_" + name;
                    break;
                case 4:
                    var number = 1;
                    while (File.Exists(Path.Combine(directory, name + "_" + number + fileInfo.Extension)))
                    {
                        number++;
                    }
                    name = name + "_" + number;
                    break;
            }
            return Path.Combine(directory, name + fileInfo.Extension);
        }
    }
}
