/*
 * Declares one class per bus parameter, each deriving from CanNumberParam and doing nothing but
 * set two values in a parameterless constructor: a Name string and a numeric Id. No state is
 * shared between the classes, and no call order is needed beyond construction. The same number is
 * written three times per entry: at the end of the class name, at the end of Name, and as Id. No
 * two classes here share an Id, and Ids rise in declaration order through the groups VGH, QG1,
 * QG2, FCTRL, FS150, LSS and VGH again.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

// Bus parameters that CanParameters registers with no class of their own: each is a plain number
// named after its bus identifier, the raw value passed through as is.

internal class VGH_SET_GAS_TYPE_1_355_Param : CanNumberParam
{
    /// <summary>
    /// The constructor takes no arguments and fixes both values, so every instance of one class
    /// carries the same Name and Id.
    /// </summary>
    public VGH_SET_GAS_TYPE_1_355_Param()
    {
        // Name is the class name without its "_Param" suffix. Nothing in code ties the two
        // together, so renaming the class leaves this string as it was.
        Name = "VGH_SET_GAS_TYPE_1_355";
        // The four VGH_SET_GAS_TYPE entries take 355 through 358 in a row, so the digit n in the
        // name gives Id 354 + n; for example, type 3 gives 357.
        Id = 355;
    }
}

internal class VGH_SET_GAS_TYPE_2_356_Param : CanNumberParam
{
    public VGH_SET_GAS_TYPE_2_356_Param()
    {
        Name = "VGH_SET_GAS_TYPE_2_356";
        Id = 356;
    }
}

internal class VGH_SET_GAS_TYPE_3_357_Param : CanNumberParam
{
    public VGH_SET_GAS_TYPE_3_357_Param()
    {
        Name = "VGH_SET_GAS_TYPE_3_357";
        Id = 357;
    }
}

internal class VGH_SET_GAS_TYPE_4_358_Param : CanNumberParam
{
    public VGH_SET_GAS_TYPE_4_358_Param()
    {
        Name = "VGH_SET_GAS_TYPE_4_358";
        Id = 358;
    }
}

/// <summary>
/// The QG1 entries run without gaps from 400 (PWR_G48V) to 420 (CHIP), and SELF_PROG stands apart
/// at 500.
/// </summary>
internal class QG1_PWR_G48V_400_Param : CanNumberParam
{
    public QG1_PWR_G48V_400_Param()
    {
        Name = "QG1_PWR_G48V_400";
        // This Id must stay equal to the trailing number of Name and of the class name; changing
        // only one of the three breaks that match.
        Id = 400;
    }
}

internal class QG1_PWR_G5V_401_Param : CanNumberParam
{
    public QG1_PWR_G5V_401_Param()
    {
        Name = "QG1_PWR_G5V_401";
        Id = 401;
    }
}

internal class QG1_PWR_P24V_402_Param : CanNumberParam
{
    public QG1_PWR_P24V_402_Param()
    {
        Name = "QG1_PWR_P24V_402";
        Id = 402;
    }
}

internal class QG1_RF_DET_403_Param : CanNumberParam
{
    public QG1_RF_DET_403_Param()
    {
        Name = "QG1_RF_DET_403";
        Id = 403;
    }
}

internal class QG1_RF_SET_404_Param : CanNumberParam
{
    public QG1_RF_SET_404_Param()
    {
        Name = "QG1_RF_SET_404";
        Id = 404;
    }
}

internal class QG1_RF_DIP_405_Param : CanNumberParam
{
    public QG1_RF_DIP_405_Param()
    {
        Name = "QG1_RF_DIP_405";
        Id = 405;
    }
}

internal class QG1_GEN_TEMP_406_Param : CanNumberParam
{
    public QG1_GEN_TEMP_406_Param()
    {
        Name = "QG1_GEN_TEMP_406";
        Id = 406;
    }
}

internal class QG1_GEN_CURR_407_Param : CanNumberParam
{
    public QG1_GEN_CURR_407_Param()
    {
        Name = "QG1_GEN_CURR_407";
        Id = 407;
    }
}

internal class QG1_VDDANA_408_Param : CanNumberParam
{
    public QG1_VDDANA_408_Param()
    {
        Name = "QG1_VDDANA_408";
        Id = 408;
    }
}

internal class QG1_DC_SET_409_Param : CanNumberParam
{
    public QG1_DC_SET_409_Param()
    {
        Name = "QG1_DC_SET_409";
        Id = 409;
    }
}

internal class QG1_DC_PWR_HV_410_Param : CanNumberParam
{
    public QG1_DC_PWR_HV_410_Param()
    {
        Name = "QG1_DC_PWR_HV_410";
        Id = 410;
    }
}

internal class QG1_DC_LOW_411_Param : CanNumberParam
{
    public QG1_DC_LOW_411_Param()
    {
        Name = "QG1_DC_LOW_411";
        Id = 411;
    }
}

internal class QG1_DC_HIGH_412_Param : CanNumberParam
{
    public QG1_DC_HIGH_412_Param()
    {
        Name = "QG1_DC_HIGH_412";
        Id = 412;
    }
}

internal class QG1_PWR_M15V_413_Param : CanNumberParam
{
    public QG1_PWR_M15V_413_Param()
    {
        Name = "QG1_PWR_M15V_413";
        Id = 413;
    }
}

internal class QG1_PWR_P15V_414_Param : CanNumberParam
{
    public QG1_PWR_P15V_414_Param()
    {
        Name = "QG1_PWR_P15V_414";
        Id = 414;
    }
}

internal class QG1_PWR_P5V_415_Param : CanNumberParam
{
    public QG1_PWR_P5V_415_Param()
    {
        Name = "QG1_PWR_P5V_415";
        Id = 415;
    }
}

internal class QG1_PWR_G21V_416_Param : CanNumberParam
{
    public QG1_PWR_G21V_416_Param()
    {
        Name = "QG1_PWR_G21V_416";
        Id = 416;
    }
}

internal class QG1_VDDCORE_417_Param : CanNumberParam
{
    public QG1_VDDCORE_417_Param()
    {
        Name = "QG1_VDDCORE_417";
        Id = 417;
    }
}

internal class QG1_VDDIO_418_Param : CanNumberParam
{
    public QG1_VDDIO_418_Param()
    {
        Name = "QG1_VDDIO_418";
        Id = 418;
    }
}

internal class QG1_TEMP_419_Param : CanNumberParam
{
    public QG1_TEMP_419_Param()
    {
        Name = "QG1_TEMP_419";
        Id = 419;
    }
}

internal class QG1_CHIP_420_Param : CanNumberParam
{
    public QG1_CHIP_420_Param()
    {
        Name = "QG1_CHIP_420";
        Id = 420;
    }
}

/// <summary>
/// SELF_PROG breaks the consecutive QG1 run: after CHIP at 420 it jumps to 500, leaving 421 through
/// 499 unused in this file.
/// </summary>
internal class QG1_SELF_PROG_500_Param : CanNumberParam
{
    public QG1_SELF_PROG_500_Param()
    {
        Name = "QG1_SELF_PROG_500";
        Id = 500;
    }
}

/// <summary>
/// The QG2 entries repeat the QG1 suffixes in the same order, each with Id 150 higher: PWR_G48V
/// goes from 400 to 550 and CHIP from 420 to 570. The matching Id in either block can be worked out
/// from the other.
/// </summary>
internal class QG2_PWR_G48V_550_Param : CanNumberParam
{
    public QG2_PWR_G48V_550_Param()
    {
        Name = "QG2_PWR_G48V_550";
        Id = 550;
    }
}

internal class QG2_PWR_G5V_551_Param : CanNumberParam
{
    public QG2_PWR_G5V_551_Param()
    {
        Name = "QG2_PWR_G5V_551";
        Id = 551;
    }
}

internal class QG2_PWR_P24V_552_Param : CanNumberParam
{
    public QG2_PWR_P24V_552_Param()
    {
        Name = "QG2_PWR_P24V_552";
        Id = 552;
    }
}

internal class QG2_RF_DET_553_Param : CanNumberParam
{
    public QG2_RF_DET_553_Param()
    {
        Name = "QG2_RF_DET_553";
        Id = 553;
    }
}

internal class QG2_RF_SET_554_Param : CanNumberParam
{
    public QG2_RF_SET_554_Param()
    {
        Name = "QG2_RF_SET_554";
        Id = 554;
    }
}

internal class QG2_RF_DIP_555_Param : CanNumberParam
{
    public QG2_RF_DIP_555_Param()
    {
        Name = "QG2_RF_DIP_555";
        Id = 555;
    }
}

internal class QG2_GEN_TEMP_556_Param : CanNumberParam
{
    public QG2_GEN_TEMP_556_Param()
    {
        Name = "QG2_GEN_TEMP_556";
        Id = 556;
    }
}

internal class QG2_GEN_CURR_557_Param : CanNumberParam
{
    public QG2_GEN_CURR_557_Param()
    {
        Name = "QG2_GEN_CURR_557";
        Id = 557;
    }
}

internal class QG2_VDDANA_558_Param : CanNumberParam
{
    public QG2_VDDANA_558_Param()
    {
        Name = "QG2_VDDANA_558";
        Id = 558;
    }
}

internal class QG2_DC_SET_559_Param : CanNumberParam
{
    public QG2_DC_SET_559_Param()
    {
        Name = "QG2_DC_SET_559";
        Id = 559;
    }
}

internal class QG2_DC_PWR_HV_560_Param : CanNumberParam
{
    public QG2_DC_PWR_HV_560_Param()
    {
        Name = "QG2_DC_PWR_HV_560";
        Id = 560;
    }
}

internal class QG2_DC_LOW_561_Param : CanNumberParam
{
    public QG2_DC_LOW_561_Param()
    {
        Name = "QG2_DC_LOW_561";
        Id = 561;
    }
}

internal class QG2_DC_HIGH_562_Param : CanNumberParam
{
    public QG2_DC_HIGH_562_Param()
    {
        Name = "QG2_DC_HIGH_562";
        Id = 562;
    }
}

internal class QG2_PWR_M15V_563_Param : CanNumberParam
{
    public QG2_PWR_M15V_563_Param()
    {
        Name = "QG2_PWR_M15V_563";
        Id = 563;
    }
}

internal class QG2_PWR_P15V_564_Param : CanNumberParam
{
    public QG2_PWR_P15V_564_Param()
    {
        Name = "QG2_PWR_P15V_564";
        Id = 564;
    }
}

internal class QG2_PWR_P5V_565_Param : CanNumberParam
{
    public QG2_PWR_P5V_565_Param()
    {
        Name = "QG2_PWR_P5V_565";
        Id = 565;
    }
}

internal class QG2_PWR_G21V_566_Param : CanNumberParam
{
    public QG2_PWR_G21V_566_Param()
    {
        Name = "QG2_PWR_G21V_566";
        Id = 566;
    }
}

internal class QG2_VDDCORE_567_Param : CanNumberParam
{
    public QG2_VDDCORE_567_Param()
    {
        Name = "QG2_VDDCORE_567";
        Id = 567;
    }
}

internal class QG2_VDDIO_568_Param : CanNumberParam
{
    public QG2_VDDIO_568_Param()
    {
        Name = "QG2_VDDIO_568";
        Id = 568;
    }
}

internal class QG2_TEMP_569_Param : CanNumberParam
{
    public QG2_TEMP_569_Param()
    {
        Name = "QG2_TEMP_569";
        Id = 569;
    }
}

/// <summary>
/// CHIP at 570 closes the consecutive QG2 run, just as CHIP at 420 closes the QG1 run.
/// </summary>
internal class QG2_CHIP_570_Param : CanNumberParam
{
    public QG2_CHIP_570_Param()
    {
        Name = "QG2_CHIP_570";
        Id = 570;
    }
}

/// <summary>
/// SELF_PROG keeps a different offset from the rest of QG2: 500 in QG1 becomes 600 here, a step of
/// 100 rather than 150.
/// </summary>
internal class QG2_SELF_PROG_600_Param : CanNumberParam
{
    public QG2_SELF_PROG_600_Param()
    {
        Name = "QG2_SELF_PROG_600";
        Id = 600;
    }
}

/// <summary>
/// The FCTRL entries run consecutively from 850 (EE) to 861 (VERSION_NUM), and BOOTLOADER stands
/// apart at 900.
/// </summary>
internal class FCTRL_EE_850_Param : CanNumberParam
{
    public FCTRL_EE_850_Param()
    {
        Name = "FCTRL_EE_850";
        Id = 850;
    }
}

internal class FCTRL_ECURR_851_Param : CanNumberParam
{
    public FCTRL_ECURR_851_Param()
    {
        Name = "FCTRL_ECURR_851";
        Id = 851;
    }
}

internal class FCTRL_FILDUTY_852_Param : CanNumberParam
{
    public FCTRL_FILDUTY_852_Param()
    {
        Name = "FCTRL_FILDUTY_852";
        Id = 852;
    }
}

internal class FCTRL_STATE_FIL_853_Param : CanNumberParam
{
    public FCTRL_STATE_FIL_853_Param()
    {
        Name = "FCTRL_STATE_FIL_853";
        Id = 853;
    }
}

internal class FCTRL_ADC5V_854_Param : CanNumberParam
{
    public FCTRL_ADC5V_854_Param()
    {
        Name = "FCTRL_ADC5V_854";
        Id = 854;
    }
}

internal class FCTRL_ADC15V_855_Param : CanNumberParam
{
    public FCTRL_ADC15V_855_Param()
    {
        Name = "FCTRL_ADC15V_855";
        Id = 855;
    }
}

internal class FCTRL_ADC24V_856_Param : CanNumberParam
{
    public FCTRL_ADC24V_856_Param()
    {
        Name = "FCTRL_ADC24V_856";
        Id = 856;
    }
}

internal class FCTRL_ADCN15V_857_Param : CanNumberParam
{
    public FCTRL_ADCN15V_857_Param()
    {
        Name = "FCTRL_ADCN15V_857";
        Id = 857;
    }
}

internal class FCTRL_TEMPSAMC_858_Param : CanNumberParam
{
    public FCTRL_TEMPSAMC_858_Param()
    {
        Name = "FCTRL_TEMPSAMC_858";
        Id = 858;
    }
}

internal class FCTRL_TIME_FIL_ON_859_Param : CanNumberParam
{
    public FCTRL_TIME_FIL_ON_859_Param()
    {
        Name = "FCTRL_TIME_FIL_ON_859";
        Id = 859;
    }
}

/// <summary>
/// Several blocks carry a SERIAL_NUM entry (860 here, 1328 in FS150, 1472 in LSS). They sit at
/// different positions within their blocks, so no shared offset links them.
/// </summary>
internal class FCTRL_SERIAL_NUM_860_Param : CanNumberParam
{
    public FCTRL_SERIAL_NUM_860_Param()
    {
        Name = "FCTRL_SERIAL_NUM_860";
        Id = 860;
    }
}

internal class FCTRL_VERSION_NUM_861_Param : CanNumberParam
{
    public FCTRL_VERSION_NUM_861_Param()
    {
        Name = "FCTRL_VERSION_NUM_861";
        Id = 861;
    }
}

/// <summary>
/// BOOTLOADER at 900 is the last FCTRL entry; the next Id declared is 1300, in the FS150 block.
/// </summary>
internal class FCTRL_BOOTLOADER_900_Param : CanNumberParam
{
    public FCTRL_BOOTLOADER_900_Param()
    {
        Name = "FCTRL_BOOTLOADER_900";
        Id = 900;
    }
}

/// <summary>
/// ADC1 through ADC13 take 1300 through 1312, so ADCn has Id 1299 + n; for example, ADC13 gives
/// 1312.
/// </summary>
internal class FS150_ADC1_1300_Param : CanNumberParam
{
    public FS150_ADC1_1300_Param()
    {
        Name = "FS150_ADC1_1300";
        Id = 1300;
    }
}

internal class FS150_ADC2_1301_Param : CanNumberParam
{
    public FS150_ADC2_1301_Param()
    {
        Name = "FS150_ADC2_1301";
        Id = 1301;
    }
}

internal class FS150_ADC3_1302_Param : CanNumberParam
{
    public FS150_ADC3_1302_Param()
    {
        Name = "FS150_ADC3_1302";
        Id = 1302;
    }
}

internal class FS150_ADC4_1303_Param : CanNumberParam
{
    public FS150_ADC4_1303_Param()
    {
        Name = "FS150_ADC4_1303";
        Id = 1303;
    }
}

internal class FS150_ADC5_1304_Param : CanNumberParam
{
    public FS150_ADC5_1304_Param()
    {
        Name = "FS150_ADC5_1304";
        Id = 1304;
    }
}

internal class FS150_ADC6_1305_Param : CanNumberParam
{
    public FS150_ADC6_1305_Param()
    {
        Name = "FS150_ADC6_1305";
        Id = 1305;
    }
}

internal class FS150_ADC7_1306_Param : CanNumberParam
{
    public FS150_ADC7_1306_Param()
    {
        Name = "FS150_ADC7_1306";
        Id = 1306;
    }
}

internal class FS150_ADC8_1307_Param : CanNumberParam
{
    public FS150_ADC8_1307_Param()
    {
        Name = "FS150_ADC8_1307";
        Id = 1307;
    }
}

internal class FS150_ADC9_1308_Param : CanNumberParam
{
    public FS150_ADC9_1308_Param()
    {
        Name = "FS150_ADC9_1308";
        Id = 1308;
    }
}

internal class FS150_ADC10_1309_Param : CanNumberParam
{
    public FS150_ADC10_1309_Param()
    {
        Name = "FS150_ADC10_1309";
        Id = 1309;
    }
}

internal class FS150_ADC11_1310_Param : CanNumberParam
{
    public FS150_ADC11_1310_Param()
    {
        Name = "FS150_ADC11_1310";
        Id = 1310;
    }
}

internal class FS150_ADC12_1311_Param : CanNumberParam
{
    public FS150_ADC12_1311_Param()
    {
        Name = "FS150_ADC12_1311";
        Id = 1311;
    }
}

/// <summary>
/// ADC13 at 1312 is the last entry the 1299 + n rule covers. The entries right after it are ADC150V
/// and ADCN150V, not ADC14.
/// </summary>
internal class FS150_ADC13_1312_Param : CanNumberParam
{
    public FS150_ADC13_1312_Param()
    {
        Name = "FS150_ADC13_1312";
        Id = 1312;
    }
}

internal class FS150_ADC150V_1313_Param : CanNumberParam
{
    public FS150_ADC150V_1313_Param()
    {
        Name = "FS150_ADC150V_1313";
        Id = 1313;
    }
}

/// <summary>
/// ADCN150V at 1314 is followed by TEMPSAMC at 1319, so no class here uses 1315 through 1318.
/// </summary>
internal class FS150_ADCN150V_1314_Param : CanNumberParam
{
    public FS150_ADCN150V_1314_Param()
    {
        Name = "FS150_ADCN150V_1314";
        Id = 1314;
    }
}

internal class FS150_TEMPSAMC_1319_Param : CanNumberParam
{
    public FS150_TEMPSAMC_1319_Param()
    {
        Name = "FS150_TEMPSAMC_1319";
        Id = 1319;
    }
}

internal class FS150_STATUS_DAC_1320_Param : CanNumberParam
{
    public FS150_STATUS_DAC_1320_Param()
    {
        Name = "FS150_STATUS_DAC_1320";
        Id = 1320;
    }
}

/// <summary>
/// The four TEST_SET entries take 1321 through 1324 in the order Number, BeginValue, EndValue,
/// CountOfPoints. The LSS TEST_SET entries use the same order at 1501 through 1504, an offset of
/// 180.
/// </summary>
internal class FS150_TEST_SET_Number_1321_Param : CanNumberParam
{
    public FS150_TEST_SET_Number_1321_Param()
    {
        // The mixed case of "Number", "BeginValue" and the rest is kept exactly as in the class
        // name, not changed to upper case like the other parts.
        Name = "FS150_TEST_SET_Number_1321";
        Id = 1321;
    }
}

internal class FS150_TEST_SET_BeginValue_1322_Param : CanNumberParam
{
    public FS150_TEST_SET_BeginValue_1322_Param()
    {
        Name = "FS150_TEST_SET_BeginValue_1322";
        Id = 1322;
    }
}

internal class FS150_TEST_SET_EndValue_1323_Param : CanNumberParam
{
    public FS150_TEST_SET_EndValue_1323_Param()
    {
        Name = "FS150_TEST_SET_EndValue_1323";
        Id = 1323;
    }
}

internal class FS150_TEST_SET_CountOfPoints_1324_Param : CanNumberParam
{
    public FS150_TEST_SET_CountOfPoints_1324_Param()
    {
        Name = "FS150_TEST_SET_CountOfPoints_1324";
        Id = 1324;
    }
}

/// <summary>
/// ADC14 through ADC16 take 1325 through 1327, after the TEST_SET group. So for n of 14 or more,
/// 1299 + n does not hold: ADC14 is 1325, not 1313.
/// </summary>
internal class FS150_ADC14_1325_Param : CanNumberParam
{
    public FS150_ADC14_1325_Param()
    {
        Name = "FS150_ADC14_1325";
        Id = 1325;
    }
}

internal class FS150_ADC15_1326_Param : CanNumberParam
{
    public FS150_ADC15_1326_Param()
    {
        Name = "FS150_ADC15_1326";
        Id = 1326;
    }
}

internal class FS150_ADC16_1327_Param : CanNumberParam
{
    public FS150_ADC16_1327_Param()
    {
        Name = "FS150_ADC16_1327";
        Id = 1327;
    }
}

internal class FS150_SERIAL_NUM_1328_Param : CanNumberParam
{
    public FS150_SERIAL_NUM_1328_Param()
    {
        Name = "FS150_SERIAL_NUM_1328";
        Id = 1328;
    }
}

internal class FS150_VERSION_NUM_1329_Param : CanNumberParam
{
    public FS150_VERSION_NUM_1329_Param()
    {
        Name = "FS150_VERSION_NUM_1329";
        Id = 1329;
    }
}

internal class FS150_DEVICE_TYPE_1330_Param : CanNumberParam
{
    public FS150_DEVICE_TYPE_1330_Param()
    {
        Name = "FS150_DEVICE_TYPE_1330";
        Id = 1330;
    }
}

/// <summary>
/// DAC_INFO at 1331 closes the FS150 run that starts at 1319, and BOOTLOADER follows at 1400.
/// </summary>
internal class FS150_DAC_INFO_1331_Param : CanNumberParam
{
    public FS150_DAC_INFO_1331_Param()
    {
        Name = "FS150_DAC_INFO_1331";
        Id = 1331;
    }
}

/// <summary>
/// As in FCTRL, BOOTLOADER stands apart from its block's consecutive run; here it sits at 1400.
/// </summary>
internal class FS150_BOOTLOADER_1400_Param : CanNumberParam
{
    public FS150_BOOTLOADER_1400_Param()
    {
        Name = "FS150_BOOTLOADER_1400";
        Id = 1400;
    }
}

/// <summary>
/// MV9 takes the first LSS Id, 1450, ahead of MV1 at 1451. The digit in an LSS name therefore does
/// not give the Id, and each one has to be read from its class.
/// </summary>
internal class LSS_ADC_MV9_1450_Param : CanNumberParam
{
    public LSS_ADC_MV9_1450_Param()
    {
        Name = "LSS_ADC_MV9_1450";
        Id = 1450;
    }
}

/// <summary>
/// MV1 through MV4 take 1451 through 1454, so from MV1 to MV4 the Id is 1450 plus the digit; MV9,
/// MV10 and MV11 fall outside that rule.
/// </summary>
internal class LSS_ADC_MV1_1451_Param : CanNumberParam
{
    public LSS_ADC_MV1_1451_Param()
    {
        Name = "LSS_ADC_MV1_1451";
        Id = 1451;
    }
}

internal class LSS_ADC_MV2_1452_Param : CanNumberParam
{
    public LSS_ADC_MV2_1452_Param()
    {
        Name = "LSS_ADC_MV2_1452";
        Id = 1452;
    }
}

internal class LSS_ADC_MV3_1453_Param : CanNumberParam
{
    public LSS_ADC_MV3_1453_Param()
    {
        Name = "LSS_ADC_MV3_1453";
        Id = 1453;
    }
}

internal class LSS_ADC_MV4_1454_Param : CanNumberParam
{
    public LSS_ADC_MV4_1454_Param()
    {
        Name = "LSS_ADC_MV4_1454";
        Id = 1454;
    }
}

/// <summary>
/// EE at 1455 sits between MV4 and MV10, which is why MV10 and MV11 take 1456 and 1457.
/// </summary>
internal class LSS_ADC_EE_1455_Param : CanNumberParam
{
    public LSS_ADC_EE_1455_Param()
    {
        Name = "LSS_ADC_EE_1455";
        Id = 1455;
    }
}

internal class LSS_ADC_MV10_1456_Param : CanNumberParam
{
    public LSS_ADC_MV10_1456_Param()
    {
        Name = "LSS_ADC_MV10_1456";
        Id = 1456;
    }
}

internal class LSS_ADC_MV11_1457_Param : CanNumberParam
{
    public LSS_ADC_MV11_1457_Param()
    {
        Name = "LSS_ADC_MV11_1457";
        Id = 1457;
    }
}

/// <summary>
/// The six ADC entries HV1, HV2, HV3, HV4, 3KV and 10KV take 1458 through 1463 in that order.
/// </summary>
internal class LSS_ADC_HV1_1458_Param : CanNumberParam
{
    public LSS_ADC_HV1_1458_Param()
    {
        Name = "LSS_ADC_HV1_1458";
        Id = 1458;
    }
}

internal class LSS_ADC_HV2_1459_Param : CanNumberParam
{
    public LSS_ADC_HV2_1459_Param()
    {
        Name = "LSS_ADC_HV2_1459";
        Id = 1459;
    }
}

internal class LSS_ADC_HV3_1460_Param : CanNumberParam
{
    public LSS_ADC_HV3_1460_Param()
    {
        Name = "LSS_ADC_HV3_1460";
        Id = 1460;
    }
}

internal class LSS_ADC_HV4_1461_Param : CanNumberParam
{
    public LSS_ADC_HV4_1461_Param()
    {
        Name = "LSS_ADC_HV4_1461";
        Id = 1461;
    }
}

internal class LSS_ADC_3KV_1462_Param : CanNumberParam
{
    public LSS_ADC_3KV_1462_Param()
    {
        Name = "LSS_ADC_3KV_1462";
        Id = 1462;
    }
}

internal class LSS_ADC_10KV_1463_Param : CanNumberParam
{
    public LSS_ADC_10KV_1463_Param()
    {
        Name = "LSS_ADC_10KV_1463";
        Id = 1463;
    }
}

/// <summary>
/// The ADCI entries repeat the six ADC suffixes in the same order with Id 6 higher: HV1 goes from
/// 1458 to 1464 and 10KV from 1463 to 1469.
/// </summary>
internal class LSS_ADCI_HV1_1464_Param : CanNumberParam
{
    public LSS_ADCI_HV1_1464_Param()
    {
        Name = "LSS_ADCI_HV1_1464";
        Id = 1464;
    }
}

internal class LSS_ADCI_HV2_1465_Param : CanNumberParam
{
    public LSS_ADCI_HV2_1465_Param()
    {
        Name = "LSS_ADCI_HV2_1465";
        Id = 1465;
    }
}

internal class LSS_ADCI_HV3_1466_Param : CanNumberParam
{
    public LSS_ADCI_HV3_1466_Param()
    {
        Name = "LSS_ADCI_HV3_1466";
        Id = 1466;
    }
}

internal class LSS_ADCI_HV4_1467_Param : CanNumberParam
{
    public LSS_ADCI_HV4_1467_Param()
    {
        Name = "LSS_ADCI_HV4_1467";
        Id = 1467;
    }
}

internal class LSS_ADCI_3KV_1468_Param : CanNumberParam
{
    public LSS_ADCI_3KV_1468_Param()
    {
        Name = "LSS_ADCI_3KV_1468";
        Id = 1468;
    }
}

internal class LSS_ADCI_10KV_1469_Param : CanNumberParam
{
    public LSS_ADCI_10KV_1469_Param()
    {
        Name = "LSS_ADCI_10KV_1469";
        Id = 1469;
    }
}

/// <summary>
/// P300V and N300V take 1470 and 1471, directly after ADCI_10KV at 1469.
/// </summary>
internal class LSS_P300V_1470_Param : CanNumberParam
{
    public LSS_P300V_1470_Param()
    {
        Name = "LSS_P300V_1470";
        Id = 1470;
    }
}

internal class LSS_N300V_1471_Param : CanNumberParam
{
    public LSS_N300V_1471_Param()
    {
        Name = "LSS_N300V_1471";
        Id = 1471;
    }
}

internal class LSS_SERIAL_NUM_1472_Param : CanNumberParam
{
    public LSS_SERIAL_NUM_1472_Param()
    {
        Name = "LSS_SERIAL_NUM_1472";
        Id = 1472;
    }
}

internal class LSS_VERSION_NUM_1473_Param : CanNumberParam
{
    public LSS_VERSION_NUM_1473_Param()
    {
        Name = "LSS_VERSION_NUM_1473";
        Id = 1473;
    }
}

/// <summary>
/// DEVICE_TYPE at 1479 follows VERSION_NUM at 1473, so no class here uses 1474 through 1478.
/// </summary>
internal class LSS_DEVICE_TYPE_1479_Param : CanNumberParam
{
    public LSS_DEVICE_TYPE_1479_Param()
    {
        Name = "LSS_DEVICE_TYPE_1479";
        Id = 1479;
    }
}

/// <summary>
/// Unlike FCTRL and FS150, the LSS BOOTLOADER at 1500 sits right before the TEST_SET group at 1501
/// rather than after a gap.
/// </summary>
internal class LSS_BOOTLOADER_1500_Param : CanNumberParam
{
    public LSS_BOOTLOADER_1500_Param()
    {
        Name = "LSS_BOOTLOADER_1500";
        Id = 1500;
    }
}

/// <summary>
/// Number at 1501 lines up with FS150_TEST_SET_Number at 1321; the other three TEST_SET entries
/// follow the same offset of 180.
/// </summary>
internal class LSS_TEST_SET_Number_1501_Param : CanNumberParam
{
    public LSS_TEST_SET_Number_1501_Param()
    {
        Name = "LSS_TEST_SET_Number_1501";
        Id = 1501;
    }
}

internal class LSS_TEST_SET_BeginValue_1502_Param : CanNumberParam
{
    public LSS_TEST_SET_BeginValue_1502_Param()
    {
        Name = "LSS_TEST_SET_BeginValue_1502";
        Id = 1502;
    }
}

internal class LSS_TEST_SET_EndValue_1503_Param : CanNumberParam
{
    public LSS_TEST_SET_EndValue_1503_Param()
    {
        Name = "LSS_TEST_SET_EndValue_1503";
        Id = 1503;
    }
}

internal class LSS_TEST_SET_CountOfPoints_1504_Param : CanNumberParam
{
    public LSS_TEST_SET_CountOfPoints_1504_Param()
    {
        Name = "LSS_TEST_SET_CountOfPoints_1504";
        Id = 1504;
    }
}

/// <summary>
/// The second VGH block starts at 1600 with MEAS_TEMP CH1 through CH5 at 1600 through 1604, so
/// channel n has Id 1599 + n.
/// </summary>
internal class VGH_MEAS_TEMP_CH1_1600_Param : CanNumberParam
{
    public VGH_MEAS_TEMP_CH1_1600_Param()
    {
        Name = "VGH_MEAS_TEMP_CH1_1600";
        Id = 1600;
    }
}

internal class VGH_MEAS_TEMP_CH2_1601_Param : CanNumberParam
{
    public VGH_MEAS_TEMP_CH2_1601_Param()
    {
        Name = "VGH_MEAS_TEMP_CH2_1601";
        Id = 1601;
    }
}

internal class VGH_MEAS_TEMP_CH3_1602_Param : CanNumberParam
{
    public VGH_MEAS_TEMP_CH3_1602_Param()
    {
        Name = "VGH_MEAS_TEMP_CH3_1602";
        Id = 1602;
    }
}

internal class VGH_MEAS_TEMP_CH4_1603_Param : CanNumberParam
{
    public VGH_MEAS_TEMP_CH4_1603_Param()
    {
        Name = "VGH_MEAS_TEMP_CH4_1603";
        Id = 1603;
    }
}

internal class VGH_MEAS_TEMP_CH5_1604_Param : CanNumberParam
{
    public VGH_MEAS_TEMP_CH5_1604_Param()
    {
        Name = "VGH_MEAS_TEMP_CH5_1604";
        Id = 1604;
    }
}

/// <summary>
/// HEAT_PWM CH1 through CH5 take 1605 through 1609, each 5 above the MEAS_TEMP entry for the same
/// channel; for example, CH3 goes from 1602 to 1607.
/// </summary>
internal class VGH_HEAT_PWM_CH1_1605_Param : CanNumberParam
{
    public VGH_HEAT_PWM_CH1_1605_Param()
    {
        Name = "VGH_HEAT_PWM_CH1_1605";
        Id = 1605;
    }
}

internal class VGH_HEAT_PWM_CH2_1606_Param : CanNumberParam
{
    public VGH_HEAT_PWM_CH2_1606_Param()
    {
        Name = "VGH_HEAT_PWM_CH2_1606";
        Id = 1606;
    }
}

internal class VGH_HEAT_PWM_CH3_1607_Param : CanNumberParam
{
    public VGH_HEAT_PWM_CH3_1607_Param()
    {
        Name = "VGH_HEAT_PWM_CH3_1607";
        Id = 1607;
    }
}

internal class VGH_HEAT_PWM_CH4_1608_Param : CanNumberParam
{
    public VGH_HEAT_PWM_CH4_1608_Param()
    {
        Name = "VGH_HEAT_PWM_CH4_1608";
        Id = 1608;
    }
}

internal class VGH_HEAT_PWM_CH5_1609_Param : CanNumberParam
{
    public VGH_HEAT_PWM_CH5_1609_Param()
    {
        Name = "VGH_HEAT_PWM_CH5_1609";
        Id = 1609;
    }
}

/// <summary>
/// MEAS_GAS covers four channels, CH1 through CH4 at 1610 through 1613, one fewer than the
/// MEAS_TEMP and HEAT_PWM channels.
/// </summary>
internal class VGH_MEAS_GAS_CH1_1610_Param : CanNumberParam
{
    public VGH_MEAS_GAS_CH1_1610_Param()
    {
        Name = "VGH_MEAS_GAS_CH1_1610";
        Id = 1610;
    }
}

internal class VGH_MEAS_GAS_CH2_1611_Param : CanNumberParam
{
    public VGH_MEAS_GAS_CH2_1611_Param()
    {
        Name = "VGH_MEAS_GAS_CH2_1611";
        Id = 1611;
    }
}

internal class VGH_MEAS_GAS_CH3_1612_Param : CanNumberParam
{
    public VGH_MEAS_GAS_CH3_1612_Param()
    {
        Name = "VGH_MEAS_GAS_CH3_1612";
        Id = 1612;
    }
}

internal class VGH_MEAS_GAS_CH4_1613_Param : CanNumberParam
{
    public VGH_MEAS_GAS_CH4_1613_Param()
    {
        Name = "VGH_MEAS_GAS_CH4_1613";
        Id = 1613;
    }
}

/// <summary>
/// TACH_FAN1 at 1614 is the last entry and has the highest Id in this file.
/// </summary>
internal class VGH_TACH_FAN1_1614_Param : CanNumberParam
{
    public VGH_TACH_FAN1_1614_Param()
    {
        Name = "VGH_TACH_FAN1_1614";
        // As with every entry, this number must match the 1614 at the end of Name and of the class
        // name.
        Id = 1614;
    }
}
