/*
 * Reads and writes a calibration mixture as XML. The root element CalibrationMixture holds one
 * Version element and a Component element per component. Serialize always writes version 2, with
 * digit counts. Deserialize accepts version 2, or version 1 without digit counts, and throws for
 * any other version. Element names come straight from the Nodes member names, so renaming a member
 * changes the file format.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	internal static class CalibrationMixtureIO
	{
		/// <summary>
		/// Versions are compared as text against the Version element's content.
		/// </summary>
		public const int SupportedVersion = 1;
		public const int CurrentVersion = 2;

		public const string Extension = "cmx";

		private const string ErrorMessage = "Файл поверочной газовой смеси имеет неверный формат или версию.";

		private enum Nodes
		{
			CalibrationMixture,
			Component,
			Version,
			Passport,
			Name,
			Group,
			Part,
			PartDigits,
			Inaccuracy,
			InaccuracyDigits
		}

		public static void Serialize(Calibration mix, string path)
		{
			var doc = new XmlDocument();
			// The document itself is passed as the parent. AppendChild then uses the document as
			// owner, because its OwnerDocument is null.
			XmlNode main = AppendChild(doc, Nodes.CalibrationMixture);
			AppendChild(main, Nodes.Version, CurrentVersion.ToString());
			foreach (CalibrationComponent comp in mix.Components)
			{
				XmlNode data = AppendChild(main, Nodes.Component);
				AppendChild(data, Nodes.Name, comp.Name);
				AppendChild(data, Nodes.Group, comp.Group);
				// Doubles are written with the "r" round-trip format in invariant culture. The
				// same value reads back whatever the machine's locale.
				AppendChild(data, Nodes.Part, comp.Concentration);
				AppendChild(data, Nodes.PartDigits, comp.ConcentrationDigits);
				AppendChild(data, Nodes.Inaccuracy, comp.PassportUncertainty);
				AppendChild(data, Nodes.InaccuracyDigits, comp.PassportUncertaintyDigits);
			}

			doc.Save(path);
		}

		public static Calibration Deserialize(string path)
		{
			// A missing file raises AlgorithmException; format or version problems raise a plain
			// Exception with ErrorMessage.
			if (!System.IO.File.Exists(path))
			{
				throw new AlgorithmException("Не найден файл поверочной газовой смеси.");
			}

			var doc = new XmlDocument();
			// With no resolver, external DTDs or entities named in the file are not fetched.
			doc.XmlResolver = null;
			doc.Load(path);
			XmlElement main = doc.DocumentElement;
			if (!main.Name.Equals(Nodes.CalibrationMixture.ToString()))
			{
				throw new Exception(ErrorMessage);
			}

			// Needs exactly one Version element anywhere under the root, because the search covers
			// all descendants.
			string version = GetStringValue(main, Nodes.Version);
			if (!CurrentVersion.ToString().Equals(version))
			{
				if (!SupportedVersion.ToString().Equals(version))
				{
					throw new Exception(ErrorMessage);
				}

				return ReadSupportedVersionFile(main);
			}

			return ReadCurrentVersionFile(main);
		}

		static Calibration ReadSupportedVersionFile(XmlElement main)
		{
			var result = new Calibration();
			foreach (XmlNode el in GetNodes(main, Nodes.Component))
			{
				var data = el as XmlElement;
				CalibrationComponent comp = null;
				// If reading any field fails, the component is read again with an empty group. If
				// Name, Part or Inaccuracy was the cause, the retry throws again and Deserialize
				// fails.
				try
				{
					comp = new CalibrationComponent(
						GetStringValue(data, Nodes.Name),
						GetStringValue(data, Nodes.Group),
						GetDoubleValue(data, Nodes.Part),
						GetDoubleValue(data, Nodes.Inaccuracy));
				}
				catch
				{
					comp = new CalibrationComponent(
						GetStringValue(data, Nodes.Name),
						string.Empty,
						GetDoubleValue(data, Nodes.Part),
						GetDoubleValue(data, Nodes.Inaccuracy));
				}

				result.Components.Add(comp);
			}

			return result;
		}

		static Calibration ReadCurrentVersionFile(XmlElement main)
		{
			var result = new Calibration();
			// Component elements are found at any depth under the root.
			foreach (XmlNode el in GetNodes(main, Nodes.Component))
			{
				var data = el as XmlElement;
				CalibrationComponent comp = null;
				try
				{
					comp = new CalibrationComponent(
						GetStringValue(data, Nodes.Name),
						GetStringValue(data, Nodes.Group),
						GetDoubleValue(data, Nodes.Part),
						GetShortValue(data, Nodes.PartDigits),
						GetDoubleValue(data, Nodes.Inaccuracy),
						GetShortValue(data, Nodes.InaccuracyDigits));
				}
				catch
				{
					comp = new CalibrationComponent(
						GetStringValue(data, Nodes.Name),
						string.Empty,
						GetDoubleValue(data, Nodes.Part),
						GetShortValue(data, Nodes.PartDigits),
						GetDoubleValue(data, Nodes.Inaccuracy),
						GetShortValue(data, Nodes.InaccuracyDigits));
				}

				result.Components.Add(comp);
			}

			return result;
		}

		#region Методы для работы с XmlDocument

		static void AppendChild(XmlNode node, Enum tag, double value)
		{
			AppendChild(node, tag, value.ToString("r", CultureInfo.InvariantCulture));
		}

		static void AppendChild(XmlNode node, Enum tag, short value)
		{
			AppendChild(node, tag, value.ToString(CultureInfo.InvariantCulture));
		}

		static void AppendChild(XmlNode node, Enum tag, string value)
		{
			AppendChild(node, tag).InnerText = value;
		}

		static XmlElement AppendChild(XmlNode node, Enum tag)
		{
			XmlDocument owner = node.OwnerDocument ?? node as XmlDocument;
			var el = owner.CreateElement(tag.ToString());
			return node.AppendChild(el) as XmlElement;
		}

		static double GetDoubleValue(XmlElement node, Enum tag)
		{
			// Parsed in invariant culture, so the text must use '.' as the decimal point.
			return Convert.ToDouble(GetStringValue(node, tag), CultureInfo.InvariantCulture);
		}

		static short GetShortValue(XmlElement node, Enum tag)
		{
			return Convert.ToInt16(GetStringValue(node, tag), CultureInfo.InvariantCulture);
		}

		static string GetStringValue(XmlElement node, Enum tag)
		{
			return GetElement(node, tag).InnerText;
		}

		static XmlElement GetElement(XmlElement node, Enum tag)
		{
			XmlNodeList nodelist = GetNodes(node, tag);
			// Zero or several matching elements both count as a format error.
			if (nodelist.Count != 1)
			{
				throw new Exception(ErrorMessage);
			}

			return nodelist[0] as XmlElement;
		}

		static XmlNodeList GetNodes(XmlElement node, Enum tag)
		{
			return node.GetElementsByTagName(tag.ToString());
		}
		#endregion
	}
}
