/*
 * Argument and result shapes for A4DBClient. DBV2ChannelSamples is one channel's entry in a
 * samples bundle, and DBInfo is the reply to GetInfo. The data-pack args all inherit projId and id
 * from A4S_DataPackArgs, so the command endpoints receive the project inside the payload.
 */
using Analytic4.Model;
using Analytic4.DBClient;

namespace Analytic4.DBClient
{
    //Структура пачки данных
    public class DBV2ChannelSamples
    {
        public string id { get; set; }
        /// <summary>
        /// skp, skpX and lim are nullable, so a bundle entry can leave them unset.
        /// </summary>
        public int? skp { get; set; }
        public int? skpX { get; set; }
        public int? lim { get; set; }
        public double[] arX { get; set; }
        public double[] arY { get; set; }
    }


    //Структура info
    public class DBInfo
    {
        public string program { get; set; }
        public string date { get; set; }
        public int count { get; set; }
        public string ip { get; set; }
        /// <summary>
        /// version is a nullable int here, whereas A4Info carries it as a string.
        /// </summary>
        public int? version { get; set; }
    }

    public class A4S_CreateMethodFromDataPack
    {
        public string sampleProjId { get; set; }
        public int sampleDataPackId { get; set; }
        public string projId { get; set; }
        public string name { get; set; }
    }
    public class A4S_DataPackArgs
    {
        public string projId { get; set; }
        public int? id { get; set; }
    }

    public class A4S_AddInjectionToDataPack : A4S_DataPackArgs
    {
        public int? injId { get; set; }
        public string gradLevelId { get; set; }
        public string name { get; set; }
        public int? methodId { get; set; }
        public int? dataPackMethodId { get; set; }
    }

    public class A4S_RecalcDataPackArgs : A4S_DataPackArgs
    {
        public bool? force { get; set; }
        public string reportId { get; set; }
    }

    public class A4S_DataPackCalcResponse
    {
        //Результат обработки
        public int id { get; set; }
        public object payload { get; set; }
    }
}
