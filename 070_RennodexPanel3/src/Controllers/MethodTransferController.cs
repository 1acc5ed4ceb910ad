/*
 * Moves instrument methods in and out of the active aggregator over HTTP. Both GET actions read
 * the current mode XML through ModeHelper and send it as a time-stamped .imthx download. SetMethod
 * takes the first uploaded form file. It either pulls the instrument XML out of a .mthx package
 * and gives it to the instrument with the matching plugin id, or treats any other file as raw
 * UTF-8 mode XML. SetMethodZip decompresses its upload and either saves it under a given name or,
 * while the aggregator is idle, applies it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Rennodex.Panel3.Controllers;

[Route("MethodTransfer")] [ApiController]
public class MethodTransferController: ControllerBase
{
	[HttpGet]
	[Route("GetMethod")]
	public IActionResult GetMethod()
	{
		var modeXml =  ModeHelper.GetModeXml( AggregatorManager.Instance.ActiveAggregator );
		var data = Encoding.UTF8.GetBytes( modeXml );

		// The time stamp uses hyphens between hour, minute and second, which keeps colons out of
		// the file name.
		var fileName = "Method_" + DateTime.Now.ToString( "yyyy-MM-dd HH-mm-ss" ) + ".imthx";

		return File( new MemoryStream( data ), "application/xml", fileName );
	}

	[HttpGet]
	[Route("GetNamedMethod")]
	public IActionResult GetNamedMethod(string methodName)
	{
		var modeXml =  ModeHelper.GetModeXml( AggregatorManager.Instance.ActiveAggregator );
		var data = Encoding.UTF8.GetBytes( modeXml );

		var fileName = DiagnosticLog.CorrectFileName(methodName) + "_" + DateTime.Now.ToString( "yyyy-MM-dd HH-mm-ss" ) + ".imthx";

		return File( new MemoryStream( data ), "application/xml", fileName );
	}

	[HttpPost]
	[Route("SetMethod")]
	public IActionResult SetMethod()
	{
		// Every upload here is applied as the user mode.
		var type = ModeType.UserMode;

		var file      = Request.Form.Files[0];
		using var uploading = file.OpenReadStream();

		// Path.GetExtension keeps the case and the switch compares exactly, so a ".MTHX" file
		// falls to the default branch.
		switch (Path.GetExtension(file.FileName))
		{
			case ".mthx":
				try
				{
					var package = Package.Open( uploading );
					var parts   = package.GetParts().ToArray();

					// The part is found by a substring match on its URI, and the first such part
					// wins.
					var chromatogramPart = parts.FirstOrDefault( p => p.Uri.ToString().Contains( "Chromatogram.xml" ) );

					if (chromatogramPart == null)
						return Forbid();

					var stream = chromatogramPart.GetStream();

					using (stream)
					{
						// The chromatogram stores the instrument XML as a string, which is parsed
						// again to read the root PluginId attribute that selects the instrument.
						var chromatogram = Serializer.DeserializeFromStream<Chromatogram>( stream );
						var devices      = Serializer.DeserializeFromString<Devices>( chromatogram.InstrumentXml );

						// When no instrument matches, the default pair has a null Value, so the
						// next call throws and the catch below answers Forbid.
						var instrument = AggregatorManager.Instance.ActiveAggregator.Engine.Instruments.FirstOrDefault( i => i.Value.PluginId == devices.PluginId );

						instrument.Value.SetModeXml( type, chromatogram.InstrumentXml );
					}

					// This branch returns before the popup at the end, so .mthx uploads show no
					// message.
					return Ok();
				}
				catch (Exception ex)
				{
					EventsLogger.Error( this, ex, "{D9C1B47A-997B-4359-A3E9-32C14287DA3F}" );
					return Forbid();
				}
			default:
				// The whole upload is read into a buffer sized from the stream length and decoded
				// as UTF-8 mode XML.
				var buffer = new byte[uploading.Length];
				var read   = uploading.Read( buffer, 0, buffer.Length );

				var modeXml = Encoding.UTF8.GetString( buffer );

				ModeHelper.SetModeXml( AggregatorManager.Instance.ActiveAggregator, modeXml, type );
				break;
		}

		MessageHelper.PopupMessage("Mode loaded from file\r\n{0}", Ph.P( file.FileName ), 0xFFFF0000);
		return Ok();
	}

	[HttpPost]
	[Route("SetMethodZip")]
	public IActionResult SetMethodZip()
	{
		var aggregator = AggregatorManager.Instance.ActiveAggregator;
		if (aggregator == null) return BadRequest("No Active Aggregator");
		
		var type         = ModeType.UserMode;
		var file         = Request.Form.Files[0];
		// The fileName form field is optional, and its presence alone selects saving over
		// applying.
		var hasFileName  = Request.Form.TryGetValue("fileName", out StringValues fullPathMethodName);
		using var uploading = file.OpenReadStream();
		var buffer       = new byte[uploading.Length];
		var read         = uploading.Read(buffer, 0, buffer.Length);
		var modeXml      = Encoding.UTF8.GetString( ZipHelper.Decompress( buffer) );
		
		// Named uploads are stored without the busy check below.
		if (hasFileName)
		{
			if (string.IsNullOrEmpty(fullPathMethodName))
			{
				return BadRequest("File name is empty");
			}
			else
			{
				var fileName = fullPathMethodName;
				InstrumentMethodStorage.SaveMethod( aggregator, fileName, modeXml );
				MessageHelper.PopupMessage("The mode is saved\r\n{0}", Ph.P( file.FileName ), 0xFFFF0000);
				return Ok(new { hasFullPathForName = fileName });
			}
		}

		// The aggregator counts as busy when any start channel is measuring a sample or the
		// scheduler is active, and then nothing is applied.
		var isBusyAggregator = aggregator.Engine.StartChannels.Any( s => s.Stage == InstrumentStage.RunningSampleMeasurement ) || aggregator.Scheduler.GetIsActive();
		if (isBusyAggregator) return BadRequest("Busy");
		
		ModeHelper.SetModeXml( aggregator, modeXml, type );
		MessageHelper.PopupMessage("Mode loaded from file\r\n{0}", Ph.P( file.FileName ), 0xFFFF0000);
		return Ok();
	}

	/// <summary>
	/// Minimal XML shapes that read only the fields SetMethod needs.
	/// </summary>
	public class Devices
	{
		[XmlAttribute] public string PluginId { get; set; }
	}

	public class Chromatogram
	{
		public string InstrumentXml { get; set; }
	}
}
