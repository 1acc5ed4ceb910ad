/*
 * Maps a project path onto the current projects folder. Relative paths are resolved against that
 * folder, and rooted paths naming it under another drive are moved onto it.
 */
using System.Text.RegularExpressions;
using Rennodex.Chromatogram.Project;
using Rennodex.Chromatogram.Project.Helpers;
using System.IO;
using System;

namespace Rennodex.Panel.Utils
{
    public static class ProjectPathHelper
    {
        public static string ToActualProjectPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            if (!Path.IsPathRooted(path))
            {
                // Relative paths skip the drive handling below.
                return ProjectManager.AdjustToProjectsPath(path);
            }

            var drive = Path.GetPathRoot(Analytic3DataPath.Projects);
            var driveTest = Path.GetPathRoot(path);

            // Without a projects root there is nothing to move onto, so the path stays as given.
            if (string.IsNullOrEmpty(drive))
                return path;

            // The pattern is the input's root plus the projects folder without its root. For
            // example, projects C:\Data\Projects and path D:\Data\Projects\X give the match
            // D:\Data\Projects, which becomes C:\Data\Projects\X.
            var pattern = string.Format("{1}({0})", Regex.Escape(Analytic3DataPath.Projects.Replace(drive, "")), Regex.Escape(driveTest));

            var regOne = new Regex(pattern);
            var math = regOne.Match(path);
            if (!math.Success)
                return path;

            var str = math.Groups[0].Value;
            var fixedPath = path.Replace(str, Analytic3DataPath.Projects).TrimEnd('\\');

            // Goes through the short name to return the full project path.
            return ProjectManager.GetFullProjectName(ProjectManager.GetShortProjectName(fixedPath));
        }
    }

}
