/*
 * Puts typed methods in front of a data service. Each method combines path segments from the
 * constants below with project and item ids through ReqArg, adds query parameters or a payload,
 * and hands the request to BaseClient's Send, which returns a Response of the requested type.
 * Projects, data packs, injections (chromatograms), methods and sample channels are read and
 * written this way. The V41 variants nest sample, MSD and device-method resources under the
 * injection's id instead of at project level. Binary files go up in chunks of at most maxDataSize
 * bytes through a Begin (POST), Continue (PATCH at a byte offset) and Finish (PATCH with an empty
 * payload at the final offset) sequence, which the Upload...FromStream methods drive from a
 * Stream.
 */
using Analytic4.Model;
using System;
using System.IO;
using System.Linq;

namespace Analytic4.DBClient
{
    public class A4DBClient : BaseClient
    {
        /// <summary>
        /// Path segment names passed to ReqArg's Get, Post, Put, Patch and Delete in the order the
        /// resource nests, for example projects, projectId, injections.
        /// </summary>
        const string projects = "projects";
        const string dataPacks = "data-packs";
        const string msd = "msd";
        const string device_method = "device-method";
        const string time = "time";
		const string injections = "injections";    
		const string injections_part = "injections-part";
		const string channels = "channels";
		const string samples = "samples";
		const string samples_bundle = "samples-bundle";
        const string msd_v41 = "msd-v41";
        const string methods = "methods";
        const string info = "info";

        //cmd
        const string createMethodFromDataPack = "planner/create-method-from-data-pack";
        /// <summary>
        /// These command endpoints are posted to without a project segment; the project id travels
        /// inside the payload instead (projId on each args type).
        /// </summary>
        const string addInjectionToDataPack = "planner/add-injection-to-data-pack";
        const string recalcDataPack = "recalc-data-pack";
        const string recalcDataPackGraduation = "update-grad-point-data-pack";

        /// <summary>
        /// Chunk size in bytes for the stream uploads: every chunk but the last is exactly this
        /// long, and a shorter read ends the upload loop.
        /// </summary>
        public const int maxDataSize = 1000000;

        //А*Дата Проекты
        public Response<A4Project> GetProjects()
        {
            return Send<A4Project>(ReqArg.Get(projects));
        }
        public Response<DBInfo> GetInfo()
        {
            return Send<DBInfo>(ReqArg.Get(info));
        }

        public Response<IdItem> CreateDataPack(string projectId, A4DataPack dataPack)
        {
            return Send<IdItem>(ReqArg
                .Post(projects, projectId, dataPacks)
                .AddPayload(dataPack));
        }

        /// <summary>
        /// Addresses the existing pack by its own id, so dataPack.id must already hold that pack's
        /// id.
        /// </summary>
        public Response<Empty> SaveDataPack(string projectId, A4DataPack dataPack)
        {
            return Send<Empty>(ReqArg
                .Put(projects, projectId, dataPacks, dataPack.id.ToString())
                .AddPayload(dataPack));
        }

        public Response<A4S_DataPackCalcResponse> RecalcDataPack(A4S_RecalcDataPackArgs args)
        {
            return Send<A4S_DataPackCalcResponse>(ReqArg
                .Post(recalcDataPack)
                .AddPayload(args));
        }
        /// <summary>
        /// Posts the same args type as RecalcDataPack, but to the grad-point endpoint, and expects
        /// no response body.
        /// </summary>
        public Response<Empty> RecalcDataPackGraduation(A4S_RecalcDataPackArgs args)
        {
            return Send<Empty>(ReqArg
                .Post(recalcDataPackGraduation)
                .AddPayload(args));
        }

        /// <summary>
        /// Lists the pack collection filtered through GetById as flt=id={dataPackId}, rather than
        /// addressing the pack by path.
        /// </summary>
        public Response<A4DataPack> GetDataPackById(string projectId, int dataPackId)
        {
            return Send<A4DataPack>(ReqArg
                .Get(projects, projectId, dataPacks)
                .AddQueryParam(GetById(dataPackId)));
        }

        /// <summary>
        /// A null dataPackId interpolates to an empty string, leaving the last path segment empty;
        /// the other Delete...ById methods behave the same way.
        /// </summary>
        public Response<Empty> DeleteDataPackById(string projectId, int? dataPackId)
        {
            return Send<Empty>(ReqArg.Delete(projects, projectId, dataPacks, $"{dataPackId}"));
        }

        public Response<IdItem> CreateMethodFromDataPack(string projId, string name, string sampleProjId, int sampleDataPackId)
        {
            var obj = new A4S_CreateMethodFromDataPack
            {
                sampleProjId = sampleProjId,
                sampleDataPackId = sampleDataPackId,
                projId = projId,
                name = name,
            };
            return Send<IdItem>(ReqArg.Post(createMethodFromDataPack).AddPayload(obj));
        }

        public Response<IdItem> AddInjectionToDataPack(A4S_AddInjectionToDataPack obj)
        {
            return Send<IdItem>(ReqArg.Post(addInjectionToDataPack).AddPayload(obj));
        }

        public Response<A4S_TimeResponse> Time()
        {
            return Send<A4S_TimeResponse>(ReqArg.Get(time));
        }

        //А*Дата Инъекции
        public Response<A4InjectionData> GetAllChromatograms(string projectId)
        {
            return Send<A4InjectionData>(ReqArg
                .Get(projects, projectId, injections)
                .Columns("id", "method", "date", "passport", "extra")
                .OrderBy("date", "id"));
        }

        public Response<A4InjectionData> GetChromatogramsInRecord(string projectId)
        {
            // Returns only injections whose recording flag is true, with just the id and recording
            // columns, in the same date-then-id order as GetAllChromatograms.
            return Send<A4InjectionData>(ReqArg
                .Get(projects, projectId, injections)
                .Columns("id", "recording")
                .Filter(SqlParams.Boolean("recording", true))
                .OrderBy("date", "id")
                );
        }

        /// <summary>
        /// A null chromatogramId yields the filter flt=id= with no value.
        /// </summary>
        public Response<A4InjectionData> GetChromatogramById(string projectId, int? chromatogramId)
        {
            return Send<A4InjectionData>(ReqArg
                .Get(projects, projectId, injections)
                .AddQueryParam(GetById(chromatogramId)));
        }

        public Response<A4InjectionData> GetLastChromatogram(string projectId)
        {
            // "last" is sent as a literal path segment after injections.
            return Send<A4InjectionData>(ReqArg
                .Get(projects, projectId, injections, "last"));
        }

        //А*Дата Методы
        public Response<A4Method> GetAllMethods(string projectId)
        {
            return Send<A4Method>(ReqArg
                .Get(projects, projectId, methods)
                .Columns("id","name", "date"));
        }

        public Response<A4Method> GetMethodById(string projectId, int methodId)
        {
            return Send<A4Method>(ReqArg
                .Get(projects, projectId, methods)
                .AddQueryParam(GetById(methodId))
                .Columns("id", "name", "date")
                .AddQueryParam("passport", "1"));
        }

        public Response<IdItem> SendInjection(string projectId, A4InjectionData analysisData, bool force)
        {
            // The injection is wrapped in a one-element array, while SendInjectionPart sends the
            // bare object; force=1 is added only when force is true, and no force parameter at all
            // is sent for false.
            var args = ReqArg
                .Post(projects, projectId, injections)
                .AddPayload(new[] { analysisData });

            if (force)
            {
                args.AddQueryParam("force", 1);
            }

            return Send<IdItem>(args);
        }
			
		/// <summary>
		/// Posts to injections-part tagged with the caller's guid; ConfirmSendInjectionPart later
		/// PUTs that same guid together with the injection id to the same segment, which pairs the
		/// confirmation with this upload.
		/// </summary>
		public Response<IdItem> SendInjectionPart(string projectId, A4InjectionData analysisData, string guid, bool force)
		{
			var args = ReqArg
				.Post(projects, projectId,injections_part)
				.AddPayload(analysisData);

			if (force)
			{
				args.AddQueryParam("force", 1);
			}
            args.AddQueryParam("guid", guid);

			return Send<IdItem>(args);
		}

		public Response<IdItem> ConfirmSendInjectionPart(string projectId, int injectionId, string guid)
		{
			var args = ReqArg
				.Put(projects, projectId, injections_part)
				.AddPayload(new{guid, injectionId});

			return Send<IdItem>(args);
		}

		public Response<Empty> UpdateInjection(string projectId, A4InjectionData injection)
        {
            return Send<Empty>(ReqArg
                .Put(projects, projectId, injections, injection.id.ToString())
                .AddPayload(injection));
        }
    
        /// <summary>
        /// Same path as UpdateInjection, but the payload is an InjectionPart carrying only id and
        /// method, such as one built by InjectionPart.Create.
        /// </summary>
        public Response<Empty> UpdateInjectionPart(string projectId, InjectionPart injectionPart)
        {
            return Send<Empty>(ReqArg
                .Put(projects, projectId, injections, injectionPart.id.ToString())
                .AddPayload(injectionPart));
        }

        public Response<IdItem> SendMethod(string projectId, A4Method method)
        {
            return Send<IdItem>(ReqArg
                .Post(projects, projectId, methods)
                .AddPayload(method));
        }
        public Response<IdItem> SendMethodDummy(string projectId)
        {
            return Send<IdItem>(ReqArg
                .Post(projects, projectId, methods)
                .AddPayload(new MethodDummy()));
        }

        public Response<Empty> UpdateMethod(string projectId, A4Method method)
        {
            return Send<Empty>(ReqArg
                .Put(projects, projectId, methods, method.id.ToString())
                .AddPayload(method));
        }
        /// <summary>
        /// Данные (Samples). На один канал шлем один запрос. ChannelId: "1","2","3","4"  (Пока что при создании до 4-х каналов шлем!!!)
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="chromId"></param>
        /// <param name="channelId"> "ms", "1","2","3","4"</param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Response<Empty> SendSamplesData(string projectId, int chromId, string channelId, double[] data, SamplesType samplesType = SamplesType.y)
        {
            // A null or empty channelId throws before any request. The last segment joins chromId,
            // the enum name of samplesType and channelId with underscores: chromId 7,
            // SamplesType.y and channel "2" give "7_y_2". If any value is NaN the whole series is
            // replaced by an empty array; a null data array makes Any throw ArgumentNullException.
            if (string.IsNullOrEmpty(channelId))
            {
                throw new Exception("SendSamplesData channelId=null");
            }
            return Send<Empty>(
               ReqArg.Post(projects, projectId, samples, $"{chromId}_{samplesType}_{channelId}")
               .AddPayload(data.Any(a => double.IsNaN(a)) ? new double[] { } : data));
        }

        [Obsolete]
        // Этот метод устаревший. Используйте SendSamplesDataBundleV41 вместо него.
        public Response<Empty> SendSamplesDataBundle(string projectId, int chromId, DBV2ChannelSamples[] samplesBundle)
        {
            return Send<Empty> (
                ReqArg.Post(projects, projectId, samples_bundle, chromId.ToString())
                .AddPayload(samplesBundle));
        }

        /// <summary>
        /// V41 layout: the bundle goes under injections/{chromId}/samples-bundle instead of the
        /// project-level samples-bundle/{chromId} used by SendSamplesDataBundle.
        /// </summary>
        public Response<Empty> SendSamplesDataBundleV41(string projectId, int chromId, DBV2ChannelSamples[] samplesBundle)
        {
            return Send<Empty> (
                ReqArg.Post(projects, projectId, injections, chromId.ToString(), samples_bundle)
                .AddPayload(samplesBundle));
        }

        public Response<Empty> UpdateSamplesData(string projectId, int chromId, string channelId, double[] data, int position, SamplesType samplesType = SamplesType.y)
        {
            // Patches the series starting at index position via Skp, using the same segment name
            // as SendSamplesData; unlike SendSamplesData, it sends data as given, NaN values
            // included.
            if (string.IsNullOrEmpty(channelId))
            {
                throw new Exception("UpdateSamplesData channelId=null");
            }

            return Send<Empty>(
                ReqArg.Patch(projects, projectId, samples, $"{chromId}_{samplesType}_{channelId}")
                .Skp(position)
                .AddPayload(data));
        }

        public Response<Empty> UpdateSamplesDataBundle(string projectId, int chromId, DBV2ChannelSamples[] samplesBundle)
        {
            return Send<Empty>(
                ReqArg.Patch(projects, projectId, samples_bundle, chromId.ToString())
                .AddPayload(samplesBundle));
        }

        /// <summary>
        /// PATCH counterpart of SendSamplesDataBundleV41 at the same nested path.
        /// </summary>
        public Response<Empty> UpdateSamplesDataBundleV41(string projectId, int chromId, DBV2ChannelSamples[] samplesBundle)
        {
            return Send<Empty> (
                ReqArg.Patch(projects, projectId, injections, chromId.ToString(), samples_bundle)
                .AddPayload(samplesBundle));
        }

        public Response<Empty> DeleteChromatogramById(string projectId, int? chromatogramId)
        {
            return Send<Empty>(ReqArg.Delete(projects, projectId, injections, $"{chromatogramId}"));
        }

        public Response<Empty> DeleteMethodById(string projectId, int? methodId)
        {
            return Send<Empty>(ReqArg.Delete(projects, projectId, methods, $"{methodId}"));
        }

        public Response<IdItemStr> CreateProject(A4Project project)
        {
            return Send<IdItemStr>(ReqArg
                .Post(projects)
                .AddPayload(project));
        }

        public Response<Empty> DeleteProject(string projectId)
        {
            return Send<Empty>(ReqArg.Delete(projects, projectId));
        }

        /// <summary>
        /// Builds the flt query parameter: GetById(42) gives flt=id=42, and with chromatogram false
        /// it names chromatogram_id instead, though every call here uses the default. A null id
        /// produces flt=id= because null interpolates as empty.
        /// </summary>
        private QueryParam GetById(int? id, bool chromatogram = true)
        {
            var name = chromatogram ? "id" : "chromatogram_id";
            return new QueryParam("flt", $"{name}={id}");
        }

        /// <summary>
        /// First chunk of a chunked upload; it carries no Skp position, unlike the Continue and
        /// Finish calls that follow.
        /// </summary>
        public Response<Empty> BeginSaveMSDData(string projId, int injId, byte[] data)
        {
            return Send<Empty>(
                ReqArg
                    .Post(projects, projId, msd, injId.ToString())
                    .AddPayload(data, true));
        }

        /// <summary>
        /// The V41 Begin, Continue and Finish calls nest msd under injections/{injId} instead of at
        /// project level.
        /// </summary>
        public Response<Empty> BeginSaveMSDDataV41(string projId, int injId, byte[] data)
        {
            return Send<Empty>(
                ReqArg
                .Post(projects, projId, injections, injId.ToString(), msd)
                .AddPayload(data, true));
        }

        /// <summary>
        /// offset goes to Skp; the Upload methods pass the running total of bytes already sent, so
        /// each offset equals the sum of the earlier chunk lengths.
        /// </summary>
        public Response<Empty> ContinueSaveMSDData(string projId, int injId, int offset, byte[] data)
        {
            return Send<Empty>(
                ReqArg
                .Patch(projects, projId, msd, injId.ToString())
                .Skp(offset)
                .AddPayload(data, true));
        }

        public Response<Empty> ContinueSaveMSDDataV41(string projId, int injId, int offset, byte[] data)
        {
            return Send<Empty>(
                ReqArg
                .Patch(projects, projId, injections, injId.ToString(), msd)
                .Skp(offset)
                .AddPayload(data, true));
        }

        /// <summary>
        /// Closes the sequence with an empty byte payload; the Upload methods pass the total number
        /// of bytes sent as offset.
        /// </summary>
        public Response<Empty> FinishSaveMSDData(string projId, int injId, int offset)
        {
            return Send<Empty>(
                ReqArg
                .Patch(projects, projId, msd, injId.ToString())
                .Skp(offset)
                .AddPayload(new byte[] { }, true));
        }

        public Response<Empty> FinishSaveMSDDataV41(string projId, int injId, int offset)
        {
            return Send<Empty>(
                ReqArg
                .Patch(projects, projId, injections, injId.ToString(), msd)
                .Skp(offset)
                .AddPayload(new byte[] { }, true));
        }

        /// <summary>
        /// Device-method files follow the same Begin/Continue/Finish sequence as the MSD methods,
        /// at the device-method segment.
        /// </summary>
        public Response<Empty> BeginSaveDeviceMethod(string projId, int injId, byte[] data)
        {
            return Send<Empty>(
                ReqArg
                .Post(projects, projId, device_method, injId.ToString())
                .AddPayload(data, true));
        }

        public Response<Empty> BeginSaveDeviceMethodV41(string projId, int injId, byte[] data)
        {
            return Send<Empty>(
                ReqArg
                .Post(projects, projId, injections, injId.ToString(), device_method)
                .AddPayload(data, true));
        }

        public Response<Empty> ContinueSaveDeviceMethod(string projId, int injId, int offset, byte[] data)
        {
            return Send<Empty>(
                ReqArg
                .Patch(projects, projId, device_method, injId.ToString())
                .Skp(offset)
                .AddPayload(data, true));
        }

        public Response<Empty> ContinueSaveDeviceMethodV41(string projId, int injId, int offset, byte[] data)
        {
            return Send<Empty>(
                ReqArg
                .Patch(projects, projId, injections, injId.ToString(), device_method)
                .Skp(offset)
                .AddPayload(data, true));
        }

        public Response<Empty> FinishSaveDeviceMethod(string projId, int injId, int offset)
        {
            return Send<Empty>(
                ReqArg
                .Patch(projects, projId, device_method, injId.ToString())
                .Skp(offset)
                .AddPayload(new byte[] { }, true));
        }

        public Response<Empty> FinishSaveDeviceMethodV41(string projId, int injId, int offset)
        {
            return Send<Empty>(
                ReqArg
                .Patch(projects, projId, injections, injId.ToString(), device_method)
                .Skp(offset)
                .AddPayload(new byte[] { }, true));
        }

        /// <summary>
        /// Trims buf to the bytes actually read, so a short last chunk carries no leftover bytes.
        /// Array.Resize allocates a new array, which is why buf is passed by ref. A count equal to
        /// the length leaves the array untouched, and 0 yields an empty array.
        /// </summary>
        void Resize(ref byte[] buf, int count)
        {
            if (count != buf.Length)
            {
                Array.Resize(ref buf, count);
            }
        }

        /// <summary>
        /// Full follow-up chunks go through ContinueSaveMSDData at the running offset, and
        /// FinishSaveMSDData receives the total. For 2,500,000 bytes: Begin sends 1,000,000 bytes,
        /// Continue at 1,000,000 and at 2,000,000 sends 1,000,000 and then 500,000, and Finish is
        /// sent at 2,500,000. An empty stream sends an empty Begin and then Finish at 0. Only
        /// Finish's response reaches the caller.
        /// </summary>
        public Response<Empty> UploadMsdFileFromStream(string projId, int injId, Stream stream)
        {
            byte[] buf = new byte[maxDataSize];
            // Each read fills the chunk unless the stream ends first.
            var copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
            Resize(ref buf, copied);

            BeginSaveMSDData(projId, injId, buf);
            // Counts bytes already sent; after Begin it equals the first chunk's length.
            var offset = buf.Length;
            // buf shrinks only on a short read, which also ends the loop, so every read inside the
            // loop still asks for a full maxDataSize.
            while (copied == maxDataSize)
            {
                copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
                Resize(ref buf, copied);
                // A stream whose length is an exact multiple of maxDataSize ends with a 0-byte
                // read; that empty chunk is not sent, offset stays the same and the loop breaks.
                if (copied > 0)
                {
                    ContinueSaveMSDData(projId, injId, offset, buf);
                }

                offset += copied;
                if (copied < maxDataSize)
                {
                    break;
                }
            }

            return FinishSaveMSDData(projId, injId, offset);
        }

        /// <summary>
        /// Same chunking as UploadMsdFileFromStream, sent through the V41 Begin, Continue and
        /// Finish calls.
        /// </summary>
        public Response<Empty> UploadMsdFileFromStreamV41(string projId, int injId, Stream stream)
        {
            byte[] buf = new byte[maxDataSize];
            var copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
            Resize(ref buf, copied);

            BeginSaveMSDDataV41(projId, injId, buf);
            var offset = buf.Length;
            while (copied == maxDataSize)
            {
                copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
                Resize(ref buf, copied);
                if (copied > 0)
                {
                    ContinueSaveMSDDataV41(projId, injId, offset, buf);
                }

                offset += copied;
                if (copied < maxDataSize)
                {
                    break;
                }
            }

            return FinishSaveMSDDataV41(projId, injId, offset);
        }

        /// <summary>
        /// Same chunking as UploadMsdFileFromStream, applied to the device-method file endpoints.
        /// </summary>
        public Response<Empty> UploadDeviceMethodFileFromStream(string projId, int injId, Stream stream)
        {
            byte[] buf = new byte[maxDataSize];
            var copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
            Resize(ref buf, copied);

            BeginSaveDeviceMethod(projId, injId, buf);
            var offset = buf.Length;
            while (copied == maxDataSize)
            {
                copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
                Resize(ref buf, copied);
                if (copied > 0)
                {
                    ContinueSaveDeviceMethod(projId, injId, offset, buf);
                }

                offset += copied;
                if (copied < maxDataSize)
                {
                    break;
                }
            }

            return FinishSaveDeviceMethod(projId, injId, offset);
        }

        /// <summary>
        /// Device-method chunking through the V41 nested path.
        /// </summary>
        public Response<Empty> UploadDeviceMethodFileFromStreamV41(string projId, int injId, Stream stream)
        {
            byte[] buf = new byte[maxDataSize];
            var copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
            Resize(ref buf, copied);

            BeginSaveDeviceMethodV41(projId, injId, buf);
            var offset = buf.Length;
            while (copied == maxDataSize)
            {
                copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
                Resize(ref buf, copied);
                if (copied > 0)
                {
                    ContinueSaveDeviceMethodV41(projId, injId, offset, buf);
                }

                offset += copied;
                if (copied < maxDataSize)
                {
                    break;
                }
            }

            return FinishSaveDeviceMethodV41(projId, injId, offset);
        }

        /// <summary>
        /// Posts the MS data object to injections/{injId}/msd-v41; a null msData throws before any
        /// request is built.
        /// </summary>
        public Response<Empty> createMsd41Data(string projectId, int injId, A4MSDataV41 msData)
        {
            if (msData == null)
            {
                throw new Exception("SendSamplesData msData=null");
            }
            return Send<Empty>(
                ReqArg.Post(projects, projectId, injections, injId.ToString(), msd_v41)
                    .AddPayload(msData));
        }

        /// <summary>
        /// writedScanCount goes to Skp, the same position mechanism the byte uploads use for
        /// offsets, so here it counts scans rather than bytes; type is attached through
        /// MsdSourceType.
        /// </summary>
        public Response<Empty> appendMSDV41Scans(string projectId, int injId, string type, A4ScanV41[] scans, int writedScanCount)
        {
            return Send<Empty>(
                ReqArg.Patch(projects, projectId, injections, injId.ToString(), msd_v41)
                .Skp(writedScanCount)
                .MsdSourceType(type)
                .AddPayload(scans));
        }
    }
}
