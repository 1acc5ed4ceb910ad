/*
 * Checks one chromatograph parameter, found by instrument, device, device number and parameter
 * ids, against the Min-Max range. It reads the selected kind of value, records it as the current
 * number or as raw text, and turns it into an error flag. Range decides whether an error means the
 * value is inside the bounds or outside them.
 */
using System;
using System.Globalization;
using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Параметр хроматографа
/// </summary>
public class ChromatographParam : DiagnosticParam
{
    public override string Name => "Параметр хроматографа";
    public override string Id => "ChromatographParam";
    public override void Dispose ()
    {
    }

    /// <summary>
    /// Example with Min 10 and Max 20: a value of 15 is an error only when Range is Inside, and a
    /// value of 25 is an error for any other Range.
    /// </summary>
    public override bool GetIsError ( IInstrument instrument, IScheduler scheduler )
    {
        var param = FindParam ( instrument );

        // If the parameter cannot be located, the current value is cleared and no error is
        // reported.
        if ( param == null )
        {
            SetCurrent ();
            return false;
        }

        var value = ReadValue ( param );

        // A reading that does not convert to a number is stored as text so the raw value can still
        // be shown. The Wrong type always yields 0 or 1, so it never reaches this branch.
        if ( double.IsNaN ( value ) && ValueType != ChromatographParamValueType.Wrong )
        {
            var text = ReadText ( param );
            SetCurrent ( text: text );
        }
        else
        {
            SetCurrent ( value );
        }

        // NaN cannot be compared with the bounds, so an unreadable value never raises the error.
        if ( double.IsNaN ( value ) )
            return false;

        var inside = value >= Min && value <= Max;

        return Range == ChromatographParamRange.Inside ? inside : !inside;
    }

    private Param FindParam ( IInstrument instrument )
    {
        // An empty instrument, device or parameter id means nothing is searched. DeviceNumber is
        // not checked here and defaults to 1.
        if ( string.IsNullOrEmpty ( InstrumentId ) || string.IsNullOrEmpty ( DeviceId ) || string.IsNullOrEmpty ( ParameterId ) )
            return null;

        var id = new ParamId
        {
            InstrumentId = InstrumentId,
            DeviceId = DeviceId,
            DeviceNumber = DeviceNumber,
            ParameterId = ParameterId
        };

        return ParamFinder.Find ( id );
    }

    private double ReadValue ( Param param )
    {
        switch ( ValueType )
        {
            case ChromatographParamValueType.Measured:
                return ToDouble ( ParamValueHelper.GetValue<object> ( param, p => p.Measured ) );
            case ChromatographParamValueType.Assigned:
                return ToDouble ( ParamValueHelper.GetValue<object> ( param, p => p.Assigned ) );
            case ChromatographParamValueType.Controlled:
                return ToDouble ( ParamValueHelper.GetValue<object> ( param, p => p.Controlled ) );
            case ChromatographParamValueType.Wrong:
                // Any value of the Wrong flag other than false reads as 1, and false reads as 0.
                return param.Wrong != false ? 1 : 0;
            default:
                // An unknown value type gives NaN, which GetIsError treats as no error.
                return double.NaN;
        }
    }

    /// <summary>
    /// Reads the same source as ReadValue once more, but only to get display text. The Wrong type
    /// and unknown types give null.
    /// </summary>
    private string ReadText ( Param param )
    {
        var value = ValueType switch
        {
            ChromatographParamValueType.Measured   => ParamValueHelper.GetValue<object> ( param, p => p.Measured ),
            ChromatographParamValueType.Assigned   => ParamValueHelper.GetValue<object> ( param, p => p.Assigned ),
            ChromatographParamValueType.Controlled => ParamValueHelper.GetValue<object> ( param, p => p.Controlled ),
            _                                      => null,
        };

        return value == null ? null : Convert.ToString ( value, CultureInfo.InvariantCulture );
    }

    /// <summary>
    /// Strings are parsed in invariant culture without thousands separators: "3.5" gives 3.5, while
    /// "3,5" gives NaN. Other types go through Convert, and any conversion failure gives NaN rather
    /// than an exception.
    /// </summary>
    private static double ToDouble ( object value )
    {
        if ( value == null )
            return double.NaN;

        if ( value is bool b )
            return b ? 1 : 0;

        if ( value is string s )
            return double.TryParse ( s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d ) ? d : double.NaN;

        try
        {
            return Convert.ToDouble ( value, CultureInfo.InvariantCulture );
        }
        catch
        {
            return double.NaN;
        }
    }

    /// <summary>
    /// Each property name constant is passed to SetProperty so the setter identifies which property
    /// it changed.
    /// </summary>
    public const string InstrumentIdPropertyName = nameof ( InstrumentId );
    private string _instrumentId;
    public string InstrumentId
    {
        get => _instrumentId;
        set => SetProperty ( ref _instrumentId, value, InstrumentIdPropertyName ); 
    }
    
    public const string DeviceIdPropertyName = nameof ( DeviceId );
    private string _deviceId;
    public string DeviceId
    {
        get => _deviceId;
        set => SetProperty ( ref _deviceId, value, DeviceIdPropertyName ); 
    }
    
    public const string DeviceNumberPropertyName = nameof ( DeviceNumber );
    private int _deviceNumber = 1;
    public int DeviceNumber
    {
        get => _deviceNumber;
        set => SetProperty ( ref _deviceNumber, value, DeviceNumberPropertyName ); 
    }
    
    public const string ParameterIdPropertyName = nameof ( ParameterId );
    private string _parameterId;
    public string ParameterId
    {
        get => _parameterId;
        set => SetProperty ( ref _parameterId, value, ParameterIdPropertyName ); 
    }
    
    public const string ValueTypePropertyName = nameof ( ValueType );
    private ChromatographParamValueType _valueType;
    public ChromatographParamValueType ValueType
    {
        get => _valueType;
        set => SetProperty ( ref _valueType, value, ValueTypePropertyName ); 
    }
    
    public const string MinPropertyName = nameof ( Min );
    private double _min;
    public double Min
    {
        get => _min;
        set => SetProperty ( ref _min, value, MinPropertyName ); 
    }
    
    public const string MaxPropertyName = nameof ( Max );
    private double _max;
    public double Max
    {
        get => _max;
        set => SetProperty ( ref _max, value, MaxPropertyName ); 
    }
    
    public const string RangePropertyName = nameof ( Range );
    private ChromatographParamRange _range;
    public ChromatographParamRange Range
    {
        get => _range;
        set => SetProperty ( ref _range, value, RangePropertyName ); 
    }
}
