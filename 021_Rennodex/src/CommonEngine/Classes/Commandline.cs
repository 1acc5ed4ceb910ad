/*
 * Reads the process command line once and exposes each recognised switch as a typed static
 * property. CommandLineParser turns the raw arguments into a lowercase-keyed dictionary.
 * CommandLine builds a single parser in its static constructor on first use and answers every
 * property from that parser. Switches are true when their key is present with a non-empty value.
 * Guid values have their outer characters stripped before parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.CommonEngine.Classes
{
	public class CommandLineParser
	{
		public const string ExeName = "exename";
		public const string ChromPath = "chrompath";
		public const string Deviceid = "deviceid";
		public const string Sessionid = "sessionid";
		public const string ReadOnly = "readonly";
		public const string ManualConditions = "manualconditions";
		public const string FullLogMode = "fulllog";
		public const string TestMode = "test";
		public const string ProjectPath = "projectpath";
		public const string InjectionId = "injectionid";
		public const string ExecuteCalc = "executecalc";
		public const string Ru = "ru";
		public const string Rus = "rus";
		public const string En = "en";
		public const string Eng = "eng";

		/// <summary>
		/// Static, so every parser instance reads and writes this one set of entries.
		/// </summary>
		private static readonly Dictionary<string, string> commandLineParams = new Dictionary<string, string>();

		/// <summary>
		/// Example: "app.exe /ReadOnly DeviceId={x} C:\a.chr C:\b.chr" gives exename=app.exe,
		/// readonly=1, deviceid={x} and chrompath=C:\a.chr; "C:\b.chr" is dropped. Dictionary.Add
		/// throws if the same key comes twice.
		/// </summary>
		public CommandLineParser()
		{
			string[] args = Environment.GetCommandLineArgs();

			for (int i = 0; i < args.Count(); i++)
			{
				if (i == 0)
				{
					commandLineParams.Add(ExeName, args[i]);
				}
				else
				{
					// Only a slash in the first position makes a flag; "a/b" falls through to the
					// "=" test.
					int index = args[i].IndexOf("/");
					if (index == 0)
					{
						commandLineParams.Add(args[i].Substring(index + 1).ToLower(), "1");
					}
					else
					{
						int indexvalue = args[i].IndexOf("=");
						// Requiring a position above zero means "=x" has no key and is treated as
						// a bare argument.
						if (indexvalue > 0)
						{
							commandLineParams.Add(args[i].Substring(0, indexvalue).ToLower(), args[i].Substring(indexvalue + 1));
						}
						else if (!commandLineParams.ContainsKey(ChromPath))
						{
							commandLineParams.Add(ChromPath, args[i]);
						}
					}
				}
			}
		}

		public string this[string key]
		{
			get
			{
				// Lowercasing the key makes lookups case-insensitive, matching the lowercased keys
				// stored above; an absent key gives null.
				return commandLineParams.ContainsKey(key.ToLower()) ? commandLineParams[key.ToLower()] : null;
			}
		}
	}

	public static class CommandLine
	{
		public static string ExeName
		{
			get { return commandLineParser[CommandLineParser.ExeName]; }
		}

		public static Guid DeviceId
		{
			get { return GetGuid(commandLineParser[CommandLineParser.Deviceid]); }
		}

		public static Guid SessionId
		{
			get { return GetGuid(commandLineParser[CommandLineParser.Sessionid]); }
		}

		public static string ProjectPath
		{
			get { return commandLineParser[CommandLineParser.ProjectPath]; }
		}

		public static string InjectionId
		{
			get { return commandLineParser[CommandLineParser.InjectionId]; }
		}

		public static bool ExecuteCalc
		{
			// A "/executecalc" flag is stored as "1", which is non-empty and so true;
			// "executecalc=" stores an empty value and reads as false.
			get { return !string.IsNullOrEmpty(commandLineParser[CommandLineParser.ExecuteCalc]); }
		}
		
		public static bool IsStartFromPanel
		{
			// Checks only that both raw strings are present, not that they parse as Guids.
			get { return !string.IsNullOrEmpty(SessionIdStr) && !string.IsNullOrEmpty(DeviceIdStr); }
		}

		public static string ChromatogramPath
		{
			get { return commandLineParser[CommandLineParser.ChromPath]; }
		}

		public static string SessionIdStr
		{
			get { return commandLineParser[CommandLineParser.Sessionid]; }
		}

		public static string DeviceIdStr
		{
			get { return commandLineParser[CommandLineParser.Deviceid]; }
		}

		public static bool ReadOnly
		{
			get { return !string.IsNullOrEmpty(commandLineParser[CommandLineParser.ReadOnly]); }
		}

		public static bool ManualConditions
		{
			get { return !string.IsNullOrEmpty(commandLineParser[CommandLineParser.ManualConditions]); }
		}

		public static bool FullLogMode
		{
			get { return !string.IsNullOrEmpty(commandLineParser[CommandLineParser.FullLogMode]); }
		}

		/// <summary>
		/// The raw value, for example "1" when given as "/fulllog".
		/// </summary>
		public static string FullLogModeStr
		{
			get { return commandLineParser[CommandLineParser.FullLogMode]; }
		}

		public static bool TestMode
		{
			get { return !string.IsNullOrEmpty(commandLineParser[CommandLineParser.TestMode]);  }
		}

		public static bool Rus { get; private set; }

		public static bool Eng { get; private set; }

		private static readonly CommandLineParser commandLineParser;

		public static CommandLineParser CommandLineParser
		{
			get { return commandLineParser; }
		}

		/// <summary>
		/// Runs once, on first access to any member, so the command line is parsed a single time.
		/// Rus and Eng are computed here from their two spellings each, and both can be true.
		/// </summary>
		static CommandLine()
		{
			commandLineParser = new CommandLineParser();
			Rus = !string.IsNullOrEmpty(CommandLineParser[CommandLineParser.Ru]) || !string.IsNullOrEmpty(CommandLineParser[CommandLineParser.Rus]);
			Eng = !string.IsNullOrEmpty(CommandLineParser[CommandLineParser.En]) || !string.IsNullOrEmpty(CommandLineParser[CommandLineParser.Eng]);
		}

		public static Guid GetGuid(string stringGuid)
		{
			try
			{
				// Drops the first and last characters, such as surrounding braces, before parsing.
				// A null string, one shorter than two characters or an invalid Guid throws, and
				// the catch turns that into Guid.Empty.
				return Guid.Parse(stringGuid.Substring(1, stringGuid.Length - 2));
			}
			catch (Exception)
			{
				return Guid.Empty;
			}
		}
	}
}
