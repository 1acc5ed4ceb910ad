/*
 * Reports on a fixed list of module DLLs that sit next to the assembly. GetInfo looks for each
 * file, fills in its lowercase hex MD5 hash and file version when it is present, and leaves both
 * null when it is not. It then adds the free space on the data_dir command-line folder, or 0 if
 * that folder is unset or missing. The result is returned as JSON together with a fixed mode and
 * version string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Rennodex.Analytic4.Calculations.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Analytic4.Calculations.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class InfoController : Controller
    {
        private readonly IWebHostEnvironment _appEnvironment;

        /// <summary>
        /// The expected hashes are sent beside the computed ones; this class never compares them,
        /// so any comparison is left to the caller.
        /// </summary>
        private readonly InfoItem[] _modules =
        {
            new InfoItem {name = "Analytic3Core.dll", hashOriginal = "183cfadacae1872240739164795ebcb4"},
            new InfoItem
            {
                name = "Rennodex.Analytic31.Gost31371_7_2020.dll", hashOriginal = "785f319ac4379775d37162131f6bc771"
            },
            new InfoItem
            {
                name = "Rennodex.Analytic31.Gost31369_2021.dll", hashOriginal = "8fc9f1b0984c50c24f510c8bf9b87f1b"
            },
            new InfoItem {name = "Rennodex.Analytic31.Gost34704_2020.dll", hashOriginal = "9acca8c5f2b704c49a69708eb737a7e4"},
            new InfoItem
            {
                name = "Rennodex.Analytic31.Gost34723_2021.dll", hashOriginal = "c894d5ca5b319ab264133f715a129eb6"
            }
        };

        public InfoController(IWebHostEnvironment appEnvironment)
        {
            _appEnvironment = appEnvironment;
        }

        /// <summary>
        /// Сведения о модулях и свободном месте.
        /// </summary>
        [HttpGet]
        public IActionResult GetInfo()
        {
            var path = Path.GetDirectoryName(Assembly.GetAssembly(typeof(InfoController)).Location);

            // Each item is mutated in place; because the array is an instance field, every new
            // controller instance starts from a fresh list.
            foreach (var module in _modules)
            {
                var path2 = Path.Combine(path, module.name);

                // A missing module keeps a null hash and version, and these appear as null in the
                // JSON.
                if (System.IO.File.Exists(path2))
                {
                    module.hash = CalcMd5Checksum(path2);
                    module.version = FileVersion(path2);
                }
            }

            // Without a data_dir argument, or when it names no existing directory, DriveInfo is
            // never built and freeSpace is reported as 0.
            var freeSpace = !string.IsNullOrEmpty(CommandLine.data_dir) &&
                            Directory.Exists(CommandLine.data_dir)
                ? new DriveInfo(CommandLine.data_dir).AvailableFreeSpace
                : 0;

            Console.WriteLine("data_dir=" + CommandLine.data_dir);
            Console.WriteLine($"directory exists={Directory.Exists(CommandLine.data_dir)}");
            Console.WriteLine($"freeSpace={freeSpace}");
            
            // The mode and version strings are constants; only the modules and freeSpace vary
            // between calls.
            var result = new
            {
                mode = "calcs", version = "2023.12.26.1510", modules = _modules,
                freeSpace = freeSpace
            };

            return Ok(result);
        }

        private static string
            CalcMd5Checksum(string path)
        {
            // An absent file yields an empty string rather than an exception.
            if (!System.IO.File.Exists(path))
            {
                return string.Empty;
            }

            using var file = System.IO.File.OpenRead(path);

            var md5 = new MD5CryptoServiceProvider();
            // The whole file is read into a single buffer sized by its length before hashing.
            var buffer = new byte[file.Length];
            file.Read(buffer, 0, (int) file.Length);
            var retVal = md5.ComputeHash(buffer);

            // BitConverter gives "1F-A0-…"; removing the dashes and lowercasing gives "1fa0…",
            // which is 32 characters for MD5, the same form as hashOriginal.
            return BitConverter.ToString(retVal).Replace("-", string.Empty).ToLower();
        }

        private static string FileVersion(string path)
        {
            var version = FileVersionInfo.GetVersionInfo(path);
            // FileVersion is null when the file carries no version resource.
            return version.FileVersion;
        }
    }
}
