/*
 * Loads record files by their .msdx name. If the current reader raises a mark error, the older
 * format is tried. Any data set can also be converted into the compressed format as an in-memory
 * stream.
 */
using System;
using System.IO;

namespace Rennodex.A4MSD.Data.StoreUtils;

public static class MSDataUtils
{
    public const string MSDExtension = ".msdx";

    public static string GetMsdFileName(string fileName)
    {
        return Path.ChangeExtension(fileName, MSDExtension);
    }

    public static IMSData? LoadFromFile(string fileName, Action<Exception> exAction = null)
    {
        var msdFileName = GetMsdFileName(fileName);
        // A missing file yields null without calling exAction.
        if (!File.Exists(msdFileName))
            return null;
        // Without a handler, errors are swallowed and null is returned.
        exAction ??= e => { };
        try
        {
            return new MSData(msdFileName, 40);
        }
        catch (MSDMarkException)
        {
            try
            {
                // A mark error leads to a second attempt with the older reader; its failure goes
                // to exAction.
                return new MSDataOld(msdFileName);
            }
            catch (Exception e1)
            {
                exAction(e1);
            }
        }
        catch (Exception e)
        {
            exAction(e);
        }

        return null;
    }

    public static Stream? ConvertToNew(IMSData data)
    {
        // Dispose is blocked while recording, because OnFinished disposes its output stream.
        var stream = new  MemoryStreamEx{DisableDispose = true};
        var recordData = new MSRecordCompressed(data.Settings, data.DeviceMethod);
        recordData.BeginSave(stream);
        if (data.DeviceMethod.IsCentroid)
        {
            foreach (var scan in data.EnumerateAllScans())
                recordData.AppendCentroidScan(scan.BeginTime, scan.NumSegment, scan.NumScanInGroup, scan.ArY, scan.ArX);
        }
        else
        {
            foreach (var scan in data.EnumerateAllScans())
                recordData.AppendProfileScan(scan.BeginTime, scan.SamplesPerMass, scan.StartMass, scan.NumSegment,
                    scan.NumScanInGroup, scan.ArY);
        }

        recordData.FinishSave();
        // Dispose is allowed again, so the caller owns and may dispose the returned stream.
        stream.DisableDispose = false;
        // Rewound, so the caller reads from the table at the start.
        stream.Position = 0;
        return stream;
    }
}

/// <summary>
/// While DisableDispose is true, Dispose(bool) returns early and leaves the buffer readable.
/// </summary>
internal class MemoryStreamEx : MemoryStream
{
    /// <summary>
    /// Если false, то Dispose блокируется
    /// </summary>
    public bool DisableDispose { get; set; }

    protected override void Dispose(bool disposing)
    {
        if (DisableDispose)
            return;
        
        base.Dispose(disposing);
    }
}
