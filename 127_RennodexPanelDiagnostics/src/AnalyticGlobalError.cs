using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Analytic;
using Rennodex.DataManager.Analytic.Report;
using Rennodex.GlobalError.Storage;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Диагностика типа аналитика.<para/>
/// Ошибки диагностируются на базе соответствующего файла аналитики
/// (хроматограммы или отчета) как выход его значения за пределы Min-Max
/// по параметрам <see cref="AnalyticDiagnosticParam"/>.
/// </summary>
public class AnalyticGlobalError : IDisposable
{
    private readonly Func<int> _channel;
    private uint _ownBits;

    /// <summary>
    /// The channel is a delegate, so a change of channel takes effect on the next Update without
    /// re-creating this object.
    /// </summary>
    public AnalyticGlobalError ( string settings, Func<int> channel )
    {
        _channel = channel;

        Params = Load ( settings );

        // Every chromatogram or report update re-checks all parameters, whatever its project.
        // Dispose must run to drop these subscriptions.
        AnalyticDataManager.Instance.ChromatogramUpdated += ChromatogramUpdated;
        ReportDataManager.Instance.ResultUpdated += ResultUpdated;
    }

    /// <summary>
    /// Параметры на основе которых выполняется диагностика
    /// </summary>
    public List<AnalyticDiagnosticParam> Params { get; private set; }
    /// <summary>
    /// Требуемый канал глобальной ошибки
    /// </summary>
    public int Channel => _channel ();

    /// <summary>
    /// Сохранить текущие параметры
    /// </summary>
    public string Store ()
    {
        try
        {
            return Serializer.SerializeToStrig ( Params );
        }
        catch ( Exception e )
        {
            EventsLogger.Error ( this, e, "{3B1F86C4-2D77-4E58-9C0A-5E7A3D9F41B2}" );
            return null;
        }
    }

    /// <summary>
    /// Empty, null or unreadable settings give an empty list, so construction never fails on bad
    /// XML.
    /// </summary>
    private List<AnalyticDiagnosticParam> Load ( string settings )
    {
        if ( string.IsNullOrEmpty ( settings ) )
            return [];

        try
        {
            return Serializer.DeserializeFromString<List<AnalyticDiagnosticParam>> ( settings ) ?? [];
        }
        catch ( Exception e )
        {
            EventsLogger.Error ( this, e, "{7D4A0E23-98B6-4C11-A5F3-0C62B8D7E9A4}" );
            return [];
        }
    }

    /// <summary>
    /// Пересчитать состояния ошибок параметров, обновить биты глобальной ошибки канала,
    /// сделать уведомление
    /// </summary>
    public void Update ()
    {
        try
        {
            var clog = GlobalErrorsBuses.Instance.Get ( Channel );

            if ( clog == null )
                return;

            var errorBits = 0u;

            // The list is copied first, so it can be edited from elsewhere while this runs.
            foreach ( var param in Params.ToArray () )
            {
                param.Process ();

                if ( param.IsError )
                    errorBits |= (uint)param.Bit;
            }

            // Bits of all parameters, plus bits set last time, are cleared first. A bit is then
            // dropped when its parameter is deactivated, removed or moved to another bit. Bits of
            // the same owner that belong to no parameter are left alone.
            var clearBits = GetParamsBits () | _ownBits;

            // Clearing and setting happen in one update delegate, so a bit shared by two
            // parameters stays set if either is in error.
            clog.Update ( GlobalErrorOwner.Diagnostic, current => ( current & ~clearBits ) | errorBits );
            // Only remembered after the bus update succeeds, so a failed update clears the same
            // bits again next time.
            _ownBits = errorBits;

            Updated?.Invoke ();
        }
        catch ( Exception e )
        {
            EventsLogger.Error ( this, e, "{5C8E1A96-64D3-4B07-8F2A-1D9B7E4C0A35}" );
        }
    }

    /// <summary>
    /// Произошло обновление и можно перерисовать
    /// </summary>
    public event Action Updated;

    /// <summary>
    /// Погасить ошибки собственных битов прямо сейчас, когда диагностика выводится из работы.
    /// </summary>
    public void ClearOwnBits ( int channel )
    {
        // The channel is passed in, because Channel may already point elsewhere when the
        // diagnostic is taken out of work.
        var clog = GlobalErrorsBuses.Instance.Get ( channel );

        var clearBits = GetParamsBits () | _ownBits;
        _ownBits = 0;

        clog?.SetBits ( GlobalErrorOwner.Diagnostic, clearBits, false );
    }

    /// <summary>
    /// Собрать все биты параметров - не только выставленных этим экземпляром
    /// </summary>
    private uint GetParamsBits () => Params.ToArray ().Aggregate ( (uint)0, ( bits, param ) => bits | (uint)param.Bit );

    private void ChromatogramUpdated ( string project, Chromatogram chromatogram )
    {
        Update ();
    }

    private void ResultUpdated ( string project )
    {
        Update ();
    }

    public void Dispose ()
    {
        ReportDataManager.Instance.ResultUpdated -= ResultUpdated;
        AnalyticDataManager.Instance.ChromatogramUpdated -= ChromatogramUpdated;
    }
}
