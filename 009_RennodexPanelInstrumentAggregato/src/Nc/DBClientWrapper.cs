/*
 * Wraps an A4DBClient so that each database operation runs the same way. The synchronous client
 * call runs on the thread pool through Run, or inline through Call. Call logs thrown exceptions
 * and unsuccessful responses under the operation's name. Where Is4_1 is set, the V41 variant of an
 * upload or bundle call is used. Every request gets headers from the auth wrapper for AuthUrl.
 * Before sample arrays are sent, non-finite values are replaced through CorrectData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Analytic4.DBClient;
using Analytic4.Model;
using System.Collections.Concurrent;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using System.Runtime.CompilerServices;
using static Rennodex.Panel.Instrument.Aggregator.Nc.Analysing.ChromatogramUploader;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public class DBClientWrapper
	{
		readonly A4DBClient _client;

		/// <summary>
		/// The URL and the header callback are set once here. The callback runs per request, so
		/// each request reads the auth wrapper's headers at send time, not at construction.
		/// </summary>
		public DBClientWrapper(string url)
		{
			_client = new A4DBClient();
			_client.SetupUrl(url);
			_client.SetSetupHeaders((reqArg) => { AuthClientWrappers.Instance[AuthUrl].FillHeaders(reqArg); });
		}

		/// <summary>
		/// Moves the blocking client call onto the thread pool, so async callers do not block while
		/// the request runs. Exceptions and logging come from Call.
		/// </summary>
		Task<Response<T>> Run<T>(Func<Response<T>> request, [CallerMemberName] string operation = "") => Task.Run(() => Call(request, operation));

		/// <summary>
		/// Runs the request on the caller's thread. Every caller here passes nameof explicitly, so
		/// the log names the public method, not Run.
		/// </summary>
		Response<T> Call<T>(Func<Response<T>> request, [CallerMemberName] string operation = "")
		{
			Response<T> response;
			try
			{
				response = request();
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex, "{1BE57AB0-4078-47B9-BF90-C6F54A225585} Запрос к базе " + operation + " завершился исключением");
				// Rethrows after logging, so the caller or the awaiting task still sees the
				// original exception.
				throw;
			}

			// An unsuccessful response is only logged as a warning and still returned, so callers
			// must check IsSuccessful themselves. A null response is returned as is, without a
			// warning.
			if (response != null && !response.IsSuccessful)
			{
				EventsLogger.Warning(this, "Запрос к базе " + operation + " не удался: " + RequestLog.Describe(response));
			}
			return response;
		}

		public async Task<Response<Empty>> SendSamples(string project, int chromatogramId, string channelId, double[] data, SamplesType samplesType)
		{
			// CorrectData runs inside the lambda, so the cleanup happens on the worker thread just
			// before sending.
			return await Run(() => _client.SendSamplesData(project, chromatogramId, channelId, CorrectData(data), samplesType), nameof(SendSamples));
		}

		public async Task<Response<Empty>> UpdateSamples(string project, int chromatogramId, string channelId, double[] data, int channelCount, SamplesType samplesType)
		{
			return await Run(() => _client.UpdateSamplesData(project, chromatogramId, channelId, CorrectData(data), channelCount, samplesType), nameof(UpdateSamples));
		}

		public async Task<Response<Empty>> UpdateSamplesBundle(string project, int chromatogramId,
			 DBV2ChannelSamples[] samplesBundle)
		{
			// Is4_1 chooses the endpoint version. Both branches send the same project,
			// chromatogram id and bundle.
			if (Is4_1)
				return await Run(() => _client.UpdateSamplesDataBundleV41(project, chromatogramId, samplesBundle),
					nameof(UpdateSamplesBundle));
			else
				return await Run(() => _client.UpdateSamplesDataBundle(project, chromatogramId, samplesBundle),
					nameof(UpdateSamplesBundle));
		}

		public async Task<Response<Empty>> UpdateInjection(string project, A4InjectionData wrapperChromatogram)
		{
			return await Run(() => _client.UpdateInjection(project, wrapperChromatogram), nameof(UpdateInjection));
		}

		public async Task<Response<Empty>> UploadDeviceMethod(string project, A4InjectionData wrapperChromatogram, byte[] method)
		{
			// The method bytes are wrapped in a MemoryStream. An injection without an id is sent
			// with id -1.
			if (Is4_1)
			
				return await Run(() => _client.UploadDeviceMethodFileFromStreamV41(project, wrapperChromatogram.id.GetValueOrDefault(-1), new MemoryStream(method)), nameof(UploadDeviceMethod));
			
			else
				return await Run(() => _client.UploadDeviceMethodFileFromStream(project, wrapperChromatogram.id.GetValueOrDefault(-1), new MemoryStream(method)), nameof(UploadDeviceMethod));
		}

		/// <summary>
		/// Rewrites the caller's array in place and returns the same instance. Any NaN, positive
		/// infinity or negative infinity becomes Double.MinValue. For example, [1.5, NaN, Infinity]
		/// becomes [1.5, MinValue, MinValue].
		/// </summary>
		private static double[] CorrectData(double[] source)
		{
			for (int i = 0; i < source.Length; i++)
				if (double.IsNaN(source[i]) || double.IsInfinity(source[i])) source[i] = Double.MinValue;
			return source;
		}

		public async Task<Response<A4Project>> GetProjects()
		{
			return await Run(() => _client.GetProjects(), nameof(GetProjects));
		}

		public async Task<Response<A4Method>> GetAllMethods(string projectId)
		{
			return await Run(() => _client.GetAllMethods(projectId), nameof(GetAllMethods));
		}

		public async Task<Response<A4InjectionData>> GetChromatogramsInRecord(string projectId)
		{
			return await Run(() => _client.GetChromatogramsInRecord(projectId), nameof(GetChromatogramsInRecord));
		}

		public async Task<Response<A4InjectionData>> GetChromatogramById(string projectId, int? id)
		{
			return await Run(() => _client.GetChromatogramById(projectId, id), nameof(GetChromatogramById));
		}

		public async Task<Response<A4InjectionData>> GetLastChromatogram(string projectId)
		{
			return await Run(() => _client.GetLastChromatogram(projectId), nameof(GetLastChromatogram));
		}
		public async Task<Response<IdItemStr>> CreateProject(string project)
		{
			var proj = new A4Project
			{
				name = project,
			};
			return await Run(() => _client.CreateProject(proj), nameof(CreateProject));
		}

		public async Task<Response<IdItem>> SendInjection(string project, A4InjectionData chromatogram)
		{
			// The client's SendInjection is passed true as its final argument.
			return await Run(() => _client.SendInjection(project, chromatogram, true), nameof(SendInjection));
		}

		/// <summary>
		/// A part is sent with a guid, and ConfirmSendInjectionPart later confirms the parts for an
		/// injection id with that same guid.
		/// </summary>
		public async Task<Response<IdItem>> SendInjectionPart(string projectId, A4InjectionData analysisData, string guid)
		{
			return await Run(() => _client.SendInjectionPart(projectId, analysisData, guid, true), nameof(SendInjectionPart));
		}

		public async Task<Response<IdItem>> ConfirmSendInjectionPart(string projectId, int injectionId, string guid)
		{
			return await Run(() => _client.ConfirmSendInjectionPart(projectId, injectionId, guid), nameof(ConfirmSendInjectionPart));
		}

		public async Task<Response<IdItem>> SendGroup(string project, A4Group group)
		{
			// Built as a raw POST to projects/{project}/groups. The payload is a one-element array
			// holding the group.
			return await Run(() => _client.Send<IdItem>(ReqArg.Post(new[] { "projects", project, "groups" }).AddPayload(new[] { group }, false)), nameof(SendGroup));
		}

		public async Task<Response<Empty>> UpdateGroup(string project, A4Group group)
		{
			// A PUT to projects/{project}/groups/{group.id}. Both the path and the one-element
			// payload use the group's own id.
			return await Run(() => _client.Send<Empty>(ReqArg.Put(new[] { "projects", project, "groups", group.id.ToString() }).AddPayload(new[] { group }, false)), nameof(UpdateGroup));
		}
		public async Task<Response<A4Method>> GetMethodById(string projectId, int methodId)
		{
			return await Run(() => _client.GetMethodById(projectId, methodId), nameof(GetMethodById));
		}

		/// <summary>
		/// Synchronous, unlike most operations here. It returns null when the response reports an
		/// exception, and otherwise the server's DateTime.
		/// </summary>
		public DateTime? Time()
		{
			Response<A4S_TimeResponse> resp = Call(() => _client.Time(), nameof(Time));

			if (resp.HasException) return null;

			return resp.item.DateTime;
		}

		/// <summary>
		/// Formats with four fractional-second digits and the local UTC offset, for example
		/// 14:05:07.1234+03:00 after the date part.
		/// </summary>
		public static string ToA4TimeStamp(DateTime dateTime) => dateTime.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzz");
		/// <summary>
		/// Uses DateTime.Parse with the current culture. A timestamp that carries an offset is
		/// converted to local time.
		/// </summary>
		public static DateTime FromA4TimeStamp(string timestamp) => DateTime.Parse(timestamp);

		/// <summary>
		/// Runs synchronously on the caller's thread. The caller keeps ownership of the stream and
		/// must dispose it.
		/// </summary>
		public Response<Empty> UploadMsdFileFromStream(string metadataProject, int chromatogramId, FileStream stream)
		{
			if (Is4_1)
				return Call(() => _client.UploadMsdFileFromStreamV41(metadataProject, chromatogramId, stream),
				nameof(UploadMsdFileFromStream));
			else
				return Call(() => _client.UploadMsdFileFromStream(metadataProject, chromatogramId, stream),
					nameof(UploadMsdFileFromStream));
		}
		public async Task<Response<IdItem>> CreateDataPack(string projectId, A4DataPack pack)
		{
			return await Run(() => _client.CreateDataPack(projectId, pack), nameof(CreateDataPack));
		}
		public async Task<Response<Empty>> SaveDataPack(string projectId, A4DataPack dataPack)
		{
			return await Run(() => _client.SaveDataPack(projectId, dataPack), nameof(SaveDataPack));
		}
		public async Task<Response<A4DataPack>> GetDataPackById(string projectId, int dataPackId)
		{
			return await Run(() => _client.GetDataPackById(projectId, dataPackId), nameof(GetDataPackById));
		}

		public async Task<Response<Empty>> DeleteDataPackById(string projectId, int? dataPackId)
		{
			return await Run(() => _client.DeleteDataPackById(projectId, dataPackId), nameof(DeleteDataPackById));
		}

		public async Task<Response<IdItem>> CreateMethodFromDataPack(string projId, string name, string sampleProjId, int sampleDataPackId)
		{
			return await Run(() => _client.CreateMethodFromDataPack(projId, name, sampleProjId, sampleDataPackId), nameof(CreateMethodFromDataPack));
		}

		public async Task<Response<IdItem>> AddInjectionToDataPack(A4S_AddInjectionToDataPack args)
		{
			return await Run(() => _client.AddInjectionToDataPack(args), nameof(AddInjectionToDataPack));
		}

		public async Task<Response<DBInfo>> GetInfo()
		{
			return await Run(() => _client.GetInfo(), nameof(GetInfo));
		}
		public async Task<Response<A4S_DataPackCalcResponse>> RecalcDataPack(A4S_RecalcDataPackArgs args)
		{
			return await Run(() => _client.RecalcDataPack(args), nameof(RecalcDataPack));
		}
		public async Task<Response<Empty>> RecalcDataPackGraduation(A4S_RecalcDataPackArgs args)
		{
			return await Run(() => _client.RecalcDataPackGraduation(args), nameof(RecalcDataPackGraduation));
		}

		/// <summary>
		/// The V41 MS data is created for an injection first, and appendMSDV41Scans then adds scan
		/// batches to it.
		/// </summary>
		public async Task<Response<Empty>> createMsd41Data(string projectId, int injId,A4MSDataV41 msData)
		{
			return await Run(() => _client.createMsd41Data(projectId, injId, msData), nameof(createMsd41Data));
		}

		public async Task<Response<Empty>> appendMSDV41Scans(string projectId, int injId, string type, A4ScanV41[] scans, int writedScanCount)
		{
			// writedScanCount is passed through to the client unchanged, along with the scan type.
			return await Run(() => _client.appendMSDV41Scans(projectId, injId, type, scans, writedScanCount), nameof(appendMSDV41Scans));
		}
	}
}
