/*
 * Sends one file from the folder that holds the compiled assembly, named by a relative fileName
 * query value, as a binary attachment. The requested path is resolved to a full path and must lie
 * under that folder, or the request gets a 400. Otherwise the whole file is read into memory and
 * returned.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Analytic4.Calculations.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class DownloadController : ControllerBase
    {
        private readonly IWebHostEnvironment _appEnvironment;

        public DownloadController(IWebHostEnvironment appEnvironment)
        {
            _appEnvironment = appEnvironment;
        }

        /// <summary>
        /// Скачивание файла модуля.
        /// </summary>
        [HttpGet]
        public IActionResult DownloadModule(string fileName)
        {
            var baseDir = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetAssembly(typeof(InfoController)).Location));
            // The trailing separator stops sibling folders from matching: with base "/app/bin",
            // "../bin2/x.dll" resolves to "/app/bin2/x.dll", which starts with "/app/bin" but not
            // with "/app/bin/".
            var basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments before the prefix test, so escapes are judged on
            // the final path.
            var path = Path.GetFullPath(Path.Combine(baseDir, fileName));
            if (!path.StartsWith(basePrefix, StringComparison.Ordinal))
            {
                return BadRequest();
            }

            var net = new WebClient();
            var fileBytes = net.DownloadData(path);
            var fileStream = new MemoryStream(fileBytes);
            var mimeType = "APPLICATION/octet-stream";

            // The download name is fileName exactly as requested.
            return File(fileStream, mimeType, fileName);
        }
    }
}
