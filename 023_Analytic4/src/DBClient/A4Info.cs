/*
 * Receives the fields returned by the info endpoint, which A4CalcClient.Connect and
 * A4MSDClient.Connect deserialize into; count arrives as a string here.
 */
namespace Analytic4.DBClient
{
    //Структура info
    public class A4Info
    {
        public string program { get; set; }
        public string version { get; set; }
    
        public string ip { get; set; }
        public string count { get; set; }
    
        public bool debug { get; set; }
        public string dbPath { get; set; }
        public string msgPath { get; set; }
        public string lokiPath { get; set; }
    }
}
