/*
 * Declares the enumerations for concentration units, limit calculation modes, module, detector and
 * chromatograph types; each is tagged with ResourceEnumConverter as its TypeConverter, so
 * TypeDescriptor-based conversion of these values goes through that converter.
 */
using System.ComponentModel;
using Analytic3Core.CheckupCalc.Helpers;

namespace Analytic3Core.CheckupCalc
{
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ConcentrationUnits
    {
        mgml = 0,
        ob = 1
    }

    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum CalcLimitsMode
    {
        NotCalc = 0,
        Standard = 1,
        VolumePercents = 2
    }

    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ModuleType
    {
        /// <summary>
        /// These members have no explicit values, so each takes its declaration index starting at
        /// 0; inserting or reordering members changes their stored numbers.
        /// </summary>
        Pid12EzdPfd,
        PidEzdPfd,
        EzdTid,
        Fid, 
        Dtp,      
        PidDtp,
        Pid12,
        Pid,
        Dtp12,  
        PidTidEzd,
        PidFid,
        FidDtp,
        External,
        Pid12Dtp12,
        PfdDtp,
        Ezd12,  
        EzdFid,
        PfdFid
    }


    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum DetectorType
    {
        None = 0,
        Pid = 1,
        Ezd = 2,
        Pfd = 3,
        Dtp = 4,
        Fid = 5,
        Tid = 6,
        Dtx = 7,
        Pdd = 8,
        Hid = 9
    }

    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ChromatographType
    {
        Crystal2000M = 0, 
        Crystal5000 = 1, 
        Crystal7000 = 2, 
        Crystal9000 = 3, 
        GasChrom2000 = 4, 
        BsdCrystal = 5
    }
}
