/*
 * Sends calculation commands through BaseClient.Send. Each public method fills one argument
 * object, stamps it with senderId where the type accepts one, and posts it to a named endpoint.
 * Send deserializes the reply into the response type it is given. The classes in the region are
 * property bags whose property names shape the payload. The setters on A4S_ProcessByMethodArgs
 * return the same instance, so calls to them can be chained.
 */
using Analytic4.Model;
using Analytic4.DBClient;

namespace Analytic4.DBClient
{
    public class A4CalcClient : BaseClient
    {
        /// <summary>
        /// Set on every args object derived from A4S_BaseArgs, so each request names this client as
        /// its sender; A4S_CheckMethodArgs does not derive from it and carries no sender id.
        /// </summary>
        const string senderId = "C#-A4CalcClient";

        /// <summary>
        /// Hides BaseClient.Connect with new, so a call through a BaseClient-typed reference runs
        /// the base version instead; this one queries the info endpoint and passes the response
        /// through SetMsd(true).
        /// </summary>
        public new Response<A4Info> Connect()
        {
            return Send<A4Info>(ReqArg.Get("info")).SetMsd(true);
        }
        public Response<A4S_Response> ProcessByMethod(string projId, int injId, int[] addInjIds, int? metId = null, int? reportId = null, string lang = "ru")
        {
            // SetLang is declared on A4S_BaseArgs and returns that base type, so it has to come
            // last in the chain, and the result is held as A4S_BaseArgs. Passing null for
            // addInjIds replaces the empty-array default with null.
            A4S_BaseArgs a = new A4S_ProcessByMethodArgs(senderId)
                .SetProjId(projId)
                .SetInjId(injId)
                .SetAddInjIds(addInjIds)
                .SetMethodId(metId)
                .SetReportId(reportId)
                .SetLang(lang);
            return Send<A4S_Response>(ReqArg.Post("process-by-method").AddPayload(a, false));
        }
        public Response<IdItem> CreateMethodBySample(string sampleProjId, int sampleMethodId, string projId, string name)
        {
            A4S_BaseArgs a = new A4S_CreateMethodBySampleArgs(senderId) { sampleProjId = sampleProjId, sampleMethodId = sampleMethodId, projId = projId, name = name };
            return Send<IdItem>(ReqArg.Post("create-method-by-sample").AddPayload(a, false));
        }

        /// <summary>
        /// Wraps the single injection in one calibration-level group: level "L2" and injection 15
        /// give glGroups = [{ id: "L2", injIds: [15] }].
        /// </summary>
        public Response<A4S_Response> UpdateGradPoint(string projId, int methodId, int injId, string calibrationLevel)
        {
            var a = new A4S_UpdateGradPointArgs(senderId)
            {
                projId = projId,
                methodId = methodId,
                glGroups = new A4S_GradLevelGroup[] { new A4S_GradLevelGroup { id = calibrationLevel, injIds = new int[] { injId } } }
            };
            return Send<A4S_Response>(ReqArg.Post("update-grad-point").AddPayload(a, false));
        }

        /// <summary>
        /// Builds the same payload as UpdateGradPoint; only the endpoint name tells the two calls
        /// apart.
        /// </summary>
        public Response<A4S_Response> RemoveGradPoint(string projId, int methodId, int injId, string calibrationLevel)
        {
            var a = new A4S_UpdateGradPointArgs(senderId)
            {
                projId = projId,
                methodId = methodId,
                glGroups = new A4S_GradLevelGroup[] { new A4S_GradLevelGroup { id = calibrationLevel, injIds = new int[] { injId } } }
            };
            return Send<A4S_Response>(ReqArg.Post("remove-grad-point").AddPayload(a, false));
        }

        
        public Response<CalibrationResult> CheckMethod(string projId, int methodId, int? reportId)
        {
            // A4S_CheckMethodArgs has no senderId or lang, so this request goes out without them;
            // a null reportId stays null in the args.
            var a = new A4S_CheckMethodArgs()
            {
                projId = projId,
                methodId = methodId,
                reportId = reportId,
            };
            return Send<CalibrationResult>(ReqArg.Post("check-method").AddPayload(a, false));
        }
    }
  
    public class CalibrationResult
    {
        public bool isCalibrationAcceptable { get; set; }
    }

#region Аргументы и результаты
    public abstract class A4S_BaseArgs
    {
        public A4S_BaseArgs(string senderId)
        {
            this.senderId = senderId;
        }

        public string senderId { get; set; }

        public string lang { get; set; }

        public A4S_BaseArgs()
        {
        }

        public A4S_BaseArgs SetLang(string lang)
        {
            this.lang = lang;
            return this;
        }

    }

    public class A4S_ProcessByMethodArgs : A4S_BaseArgs
    {
        public A4S_ProcessByMethodArgs(string senderId)
            : base(senderId)
        {
        }


        public string projId { get; set; }
        public int injId { get; set; }
        /// <summary>
        /// Starts as an empty array, so args built without SetAddInjIds still carry a non-null
        /// list.
        /// </summary>
        public int[] addInjIds { get; set; } = new int[0];
        public int? methodId { get; set; }
        public int? reportId { get; set; }
        public bool? force { get; set; }

        public A4S_ProcessByMethodArgs SetProjId(string projId)
        {
            this.projId= projId;
            return this;
        }
        public A4S_ProcessByMethodArgs SetInjId(int injId)
        {
            this.injId = injId;
            return this;
        }
        public A4S_ProcessByMethodArgs SetAddInjIds(int[] value)
        {
            addInjIds= value;
            return this;
        }
        public A4S_ProcessByMethodArgs SetMethodId(int? metId)
        {
            this.methodId = metId;
            return this;
        }
        public A4S_ProcessByMethodArgs SetReportId(int? reportId)
        {
            this.reportId = reportId;
            return this;
        }
    }

    public class A4S_CreateMethodBySampleArgs : A4S_BaseArgs
    {
        public A4S_CreateMethodBySampleArgs(string senderId)
            : base(senderId)
        {
        }

        public string sampleProjId { get; set; }
        public int sampleMethodId { get; set; }
        public string projId { get; set; }
        public string name { get; set; }
    }

    public class A4S_GradLevelGroup
    {
        public string id { get; set; }
        public int[] injIds { get; set; }
    }

    public class A4S_CheckMethodArgs
    {
        public string projId { get; set; }
        public int methodId { get; set; }
        public int? reportId { get; set; }
    }

    
    public class A4S_UpdateGradPointArgs : A4S_BaseArgs
    {
        public A4S_UpdateGradPointArgs(string senderId)
            : base(senderId)
        {
        }

        public string projId { get; set; }
        public int methodId { get; set; }

        public A4S_GradLevelGroup[] glGroups { get; set; }
    }

    public class LogMessage
    {
        public string level { get; set; }
        public string module { get; set; }
    }

    /// <summary>
    /// payload and errorInfoArgs are typed as object, so callers have to inspect their runtime
    /// shape themselves.
    /// </summary>
    public class A4S_Response
    {
        public string error { get; set; }
        public string errorInfo { get; set; }
        public object errorInfoArgs { get; set; }
        public LogMessage[] logMessages { get; set; }
        public object payload { get; set; }
        public string reportPath { get; set; }
    }

#endregion

}
