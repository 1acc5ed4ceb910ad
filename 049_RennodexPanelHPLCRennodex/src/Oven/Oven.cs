using System;

namespace Rennodex.Panel.HPLC.Rennodex.Oven
{
    public enum InstrumentState
    {
        Analysis,
        Ready,
        Preparing,
        Error,
    }

    /// <summary>
    /// Flags: several oven errors can be reported at once in one byte.
    /// </summary>
    [Flags]
    public enum ErrorCode
    {
        ERR_OVERTEMP = 0x01, //превышение порога отключения нагрева печки
        ERR_FAN = 0x02, //РѕС€РёР±РєР° РІСЂР°С‰РµРЅРёСЏ РІРµРЅС‚РёР»СЏС‚РѕСЂР° 
        ERR_LEAKAGE = 0x04, //РѕС€РёР±РєР° - РїСЂРѕС‚РµРєР°РЅРёРµ С‚РѕРєР°
        ERR_PLTPWR = 0x08, //РѕС€РёР±РєР° Р±Р»РѕРєР° РїРёС‚Р°РЅРёСЏ РїР»Р°С‚С‹ СѓРїСЂР°РІР»РµРЅРёСЏ 
        ERR_HEATPWR = 0x10, // РѕС€РёР±РєР° Р±Р»РѕРєР° РїРёС‚Р°РЅРёСЏ РїР»Р°С‚С‹ РЅР°РіСЂРµРІР°С‚РµР»СЏ
        ERR_SYSPWR = 0x20, //РѕС€РёР±РєР° РѕР±С‰РµРіРѕ РїРёС‚Р°РЅРёСЏ
        ERR_DIAG = 0x40, // РЈРЅРёРєР°Р»СЊРЅС‹Рµ РѕС€РёР±РєРё  (С‚РµРј РЅРµ РјРµРЅРµРµ РјРѕР¶РЅРѕ РґРѕРїРѕР»РЅРёС‚РµР»СЊРЅРѕ Р°РЅР°Р»РёР·РёСЂРѕРІР°С‚СЊ РІР°С‚С‚СЂРµР±СЋС‚РµС‚)
        /// <summary>
        /// A warning, not an error, though it shares the same bit field.
        /// </summary>
        WARN_DOOROPEN = 0x80 //Р”РІРµСЂРµСЊ РїРµС‡РєРё РѕС‚РєСЂС‹С‚Р°
    }
}
