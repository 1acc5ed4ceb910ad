/*
 * Holds MSD method settings for the UI: a segment whose nullable emission current, detector gain
 * and scan list are set through the inherited SetProperty, and a method wrapper whose members
 * start with non-null defaults.
 */
using System;

namespace Rennodex.Panel.MSD.Model.Mode
{
  public class MethodSegmentUi : MethodSegment
  {
      private double? _emissionCurrent;
      
      /// <summary>
      /// A plain auto-property, so unlike the members below it does not go through SetProperty.
      /// </summary>
      public ScanType ScanType { get; set; }
      
      public double? EmissionCurrent
      {
          get => _emissionCurrent;
          set => SetProperty(ref _emissionCurrent, value);
      }

      private double? _detectorGain;
      
      public double? DetectorGain
      {
          get => _detectorGain;
          set => SetProperty(ref _detectorGain, value);
      }
      public MethodScanUi[] Scans
      {
          get => _scans;
          set => SetProperty(ref _scans, value);
      }
      /// <summary>
      /// Starts empty rather than null, so Scans reads as zero scans until assigned.
      /// </summary>
      private MethodScanUi[] _scans = new MethodScanUi[0];
  }
  public class UiMsdMethod
  {
    public MethodUi MsdMethod { get; set; }
    public string CurrentScanMode { get; set; }
    public Common.MSDType Type { get; set; }
    public IonizationType IonizationType { get; set; } = new IonizationType();

    public bool IsChromAnalysisTime { get; set; } = true;

    public MrmScan MrmScan { get; set; } = new MrmScan();

    /// <summary>
    /// Defaults to an unused direct input of type 1 with no isoterms.
    /// </summary>
    public A4MSD.Model.Classes.DirectInput DirectInput { get; set; } = new A4MSD.Model.Classes.DirectInput
    {
      Type = 1,
      IsUse = false,
      Isoterms = new A4MSD.Model.Classes.Isoterm[] { }
    };
  }
}
