/*
 * Uploads MSD files to a separate msd-file endpoint in chunks, sending project, injection, offset
 * and file number as query parameters rather than path segments. FillReqArg checks and fills every
 * request: data must be non-null and no longer than maxDataSize bytes. UploadMsdFileFromStream
 * drives the Begin, Continue and Finish calls from a stream. Unlike the A4DBClient version, it
 * stops at the first unsuccessful response and returns that response.
 */
using System;
using System.IO;

namespace Analytic4.DBClient
{
    public class A4MSDClient : BaseClient
    {
        const string info = "info";
        const string msdFile = "msd-file";

        public const int maxDataSize = 1000000;

        /// <summary>
        /// Sets the inherited _isMsd flag at construction, so it is in place before any request.
        /// </summary>
        public A4MSDClient()
        {
            _isMsd = true;
        }

        /// <summary>
        /// Hides BaseClient.Connect; only calls made through an A4MSDClient-typed reference reach
        /// this version.
        /// </summary>
        public new Response<A4Info> Connect()
        {
            return Send<A4Info>(ReqArg.Get(info)).SetMsd(true);
        }


        /// <summary>
        /// Throws for null data or for more than maxDataSize bytes, so a 1,000,001-byte array fails
        /// before any request is sent; an empty array passes, and it is what Finish and Delete
        /// send.
        /// </summary>
        ReqArg FillReqArg(ReqArg arg, string projId, int injId, int offset, byte[] data, int msNum)
        {
            if(data==null)
            {
                throw new Exception(string.Format("Попытка записи пустого массива МСД-данных"));
            }

            if(data.Length > maxDataSize)
            {
                throw new Exception(string.Format("Размер данных мсд не должен превышать {0} байт отправляемый размер - {1} байт", maxDataSize, data.Length));
            }
            return arg
                .AddQueryParam("projId", projId)
            .AddQueryParam("injId", injId)
            .AddQueryParam("offset", offset)
            .AddQueryParam("msNum", msNum)
            .AddPayload(data, true);
        }

        public Response<MsdFileResponse> BeginSaveMSDData(string projId, int injId, byte[] data, int msNum = 0)
        {
            return Send<MsdFileResponse>(
                FillReqArg(ReqArg.Post(msdFile), projId, injId, 0, data, msNum));
        }

        public Response<MsdFileResponse> ContinueSaveMSDData(string projId, int injId, int offset, byte[] data, int msNum = 0)
        {
            return Send<MsdFileResponse>(
                FillReqArg(ReqArg.Patch(msdFile), projId, injId, offset, data, msNum));
        }

        public Response<MsdFileResponse> FinishSaveMSDData(string projId, int injId, int offset, int msNum = 0)
        {
            return Send<MsdFileResponse>(
                FillReqArg(ReqArg.Patch(msdFile), projId, injId, offset, new byte[] { }, msNum));
        }

        /// <summary>
        /// injId.Value throws InvalidOperationException when injId is null, before FillReqArg runs;
        /// offset is fixed at 0 and the payload is empty.
        /// </summary>
        public Response<MsdFileResponse> DeleteMSDData(string projId, int? injId, int msNum = 0)
        {
            return Send<MsdFileResponse>(
                FillReqArg(ReqArg.Delete(msdFile), projId, injId.Value, 0, new byte[] { }, msNum));
        }

        void Resize(ref byte[] buf, int count)
        {
            if (count != buf.Length)
            {
                Array.Resize(ref buf, count);
            }
        }

        /// <summary>
        /// msNum is always 0 here. Each read asks for a full chunk; a short or zero-length read
        /// ends the loop, and a zero-length read sends no Continue.
        /// </summary>
        public Response<MsdFileResponse> UploadMsdFileFromStream(string projId, int injId, Stream stream)
        {
            byte[] buf = new byte[maxDataSize];
            var copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
            Resize(ref buf, copied);

            Response<MsdFileResponse> res = BeginSaveMSDData(projId, injId, buf, 0);
            if (!res.IsSuccessful)
            {
                return res;
            }

            var offset = buf.Length;
            while (copied == maxDataSize)
            {
                copied = stream.ReadAtLeast(buf, buf.Length, throwOnEndOfStream: false);
                Resize(ref buf, copied);
                if (copied > 0)
                {
                    res = ContinueSaveMSDData(projId, injId, offset, buf, 0);
                    if (!res.IsSuccessful)
                    {
                        return res;
                    }
                }

                offset += copied;
                if (copied < maxDataSize)
                {
                    break;
                }
            }

            return FinishSaveMSDData(projId, injId, offset);
        }
    }

    //Структура info
    public class MsdFileResponse
    {
        public string projId { get; set; }
        public int injId { get; set; }
        public int offset { get; set; }
    }
}
