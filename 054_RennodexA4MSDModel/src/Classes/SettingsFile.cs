/*
 * Settings-file entry whose Name is the file name without its folder or extension, so "dir/a.cfg"
 * gives "a". Null or empty input gives a null Name.
 */
using System.IO;

namespace Rennodex.A4MSD.Model.Classes
{
   public class SettingsFile
   {
      public SettingsFile(string fileName)
      {
         FileName = fileName;
         Name     = string.IsNullOrEmpty(fileName) ? null : Path.GetFileNameWithoutExtension(fileName);
      }

      public string Name { get; private set; }

      public string FileName { get; private set; }
   }
}
