/*
 * Gives each command a 16-bit code. Members are listed out of numeric order: GetTuneAsStr = 2
 * comes after code 14. So only the assigned values fix each code, and Execute_Cancel shares code 0
 * with Cancel.
 */
namespace Rennodex.Panel.MSD
{
    public enum BaseCommand_Code : ushort
    {
        Cancel = 0,
        GetTuneAsParams = 1,
        Initialization = 10,
        GetIP = 11,
        GetScanDelay = 12,
        GetDateTime = 13,
        GetProtocolVersion = 14,
        GetTuneAsStr = 2,
        WriteTune = 3,
        StartScan = 4,
        GetMethod = 5,
        GetStage = 6,
        GetMaxPumpSpeed = 7,
        ResetAlarms = 8,
        Shutdown = 9,
        Restore_Tune = 15,
        Backup_Tune = 16,
        Save_Tune = 17,
        Execute_FilamentOn = 18,
        Execute_FilamentOff = 19,
        Execute_FlushPurgeDegasAndBackflush = 20,
        /// <summary>
        /// The name the MSD channel gives Cancel.
        /// </summary>
        Execute_Cancel = Cancel
    }
}
