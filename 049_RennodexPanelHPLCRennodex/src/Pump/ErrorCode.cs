namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    /// <summary>
    /// Bit values across 13 bits so codes can be combined, though the enum is not marked Flags;
    /// 0x1000 is the highest bit.
    /// </summary>
    public enum ErrorCode
    {
        ERR_PRESSURESNSA = 0x0001, //РѕС€РёР±РєР° РґР°С‚С‡РёРєР° РґР°РІР»РµРЅРёСЏ 
        ERR_MAXPRESSURE = 0x0002,//РїСЂРµРІС‹С€РµРЅРёРµ РјР°РєСЃ РґР°РІР»РµРЅРёСЏ 
        ERR_MINPRESSURE = 0x0004, //РќРµ РґРѕСЃС‚РёРіР°РµС‚  РјРёРЅ РґР°РІР»РµРЅРёСЏ (С‚РµРєСѓС‰РµРµ РґР°РІР»РµРЅРёРµ РєРѕРЅС‚СЂ Р°)
        ERR_LEAKINTERNAL = 0x0008,//Р’РЅСѓС‚СЂРµРЅРЅСЏСЏ РЅРµСЂРµСЂРјРµС‚РёС‡РЅРѕСЃС‚СЊ РЅР° С€Р»РµР№С„Р°С… С€Рґ
        ERR_LEAKEXTERNAL = 0x0010, //Р’РЅРµС€РЅСЏСЏ РЅРµСЂРµСЂРјРµС‚РёС‡РЅРѕСЃС‚СЊ (РЅРµ РїРѕР»СѓС‡Р°РµС‚СЃСЏ Р·Р°РґР°РЅРЅРѕРµ РґР°РІР»РµРЅРёРµ РґР°Р¶Рµ РїСЂРё РїРѕР»РЅРѕРј РѕС‚РєСЂС‹С‚РёРё РєР»Р°РїР°РЅРѕРІ С€Рґ)
        /// <summary>
        /// Bits 0x0020 through 0x0100 are defined but reported as unused.
        /// </summary>
        ERR_DRVSM1 = 0x0020, //РЅРµ РёСЃРїРѕР»СЊР·СѓРµС‚СЃСЏ
        ERR_DRVSM2 = 0x0040, //РЅРµ РёСЃРїРѕР»СЊР·СѓРµС‚СЃСЏ
        NONSIG_OPTOSNS1 = 0x0080, //РЅРµ РёСЃРїРѕР»СЊР·СѓРµС‚СЃСЏ
        NONSIG_OPTOSNS2 = 0x0100, //РЅРµ РёСЃРїРѕР»СЊР·СѓРµС‚СЃСЏ
        ERR_DRVVALVE = 0x0200, //РћС€РёР±РєР° РґСЂР°Р№РІРµСЂР° РєР»Р°РїР°РЅРѕРІ
        ERR_SYSPWR = 0x0400,//РѕС€РёР±РєР° РѕР±С‰РµРіРѕ РїРёС‚Р°РЅРёСЏ
        ERR_DRVSMPWR = 0x0800, //РѕС€РёР±РєР° РїРёС‚Р°РЅРёСЏ РюРher рё РїСѓРјРїР°
        ERR_DRVVALVESHORTC = 0x1000 //РєРѕСЂРѕС‚РєРѕРµ Р·Р°РјС‹РєР°РЅРёРµ РґСЂР°Р№РІРµСЂР° РєР»Р°РїР°РЅРѕРІ
    }
}
