/*
 * Exposes a fixed catalogue of typed parameter objects, one get-only property per named entry,
 * next to a dictionary of CanParam values keyed by UInt32. Callers can reach a known entry through
 * its own strongly typed property, or look entries up generically through the dictionary. The
 * typed properties can only be assigned while a CanParameters instance is being constructed, so
 * each keeps that value for the object's lifetime. The dictionary is handed out by reference, so
 * any caller can change it. Each property's type is its own name with _Param appended, and the
 * numeric name suffixes ascend down the listing with one exception, FS150_DAC16_72.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
	partial class CanParameters
	{
		#region Properties

		/// <summary>
		/// Use TryGetValue or ContainsKey when a key may be absent, because reading a missing key
		/// through the Dictionary indexer throws KeyNotFoundException instead of returning a
		/// default.
		/// </summary>
		public Dictionary<UInt32, CanParam> CanParams
		{
			// Returns the stored dictionary itself rather than a snapshot, so entries added or
			// removed by one caller are seen by every other holder. Dictionary allows concurrent
			// readers but not a write alongside any other access, so callers sharing this instance
			// across threads must coordinate.
			get { return _canParams; }
		}

		/// <summary>
		/// Being get-only, this and every property below can be set only inside a constructor or
		/// initializer of CanParameters. The Main_MASTER group has six entries, suffixes 1 to 5 and
		/// 7, with no entry for 6.
		/// </summary>
		public Main_MASTER_FATAL_1_Param Main_MASTER_FATAL_1 { get; }

		public Main_MASTER_SYNC_2_Param Main_MASTER_SYNC_2 { get; }

		public Main_MASTER_START_3_Param Main_MASTER_START_3 { get; }

		public Main_MASTER_STOP_4_Param Main_MASTER_STOP_4 { get; }

		public Main_MASTER_POWER_5_Param Main_MASTER_POWER_5 { get; }

		public Main_MASTER_DEVICE_TYPE_7_Param Main_MASTER_DEVICE_TYPE_7 { get; }

		/// <summary>
		/// This is the lowest-numbered VGH entry; the rest of the VGH entries sit far below,
		/// starting at 90.
		/// </summary>
		public VGH_BOOT_ID_9_Param VGH_BOOT_ID_9 { get; }

		/// <summary>
		/// The QG1 entries at 10 to 19 are mirrored by QG2 entries at 20 to 29 under the same
		/// names, offset by 10. For example, QG1_ALARMS_10 pairs with QG2_ALARMS_20 and
		/// QG1_DATA_MARK_19 with QG2_DATA_MARK_29, and the gap at 16 to 18 repeats as 26 to 28. A
		/// new entry on one side should keep this pairing.
		/// </summary>
		public QG1_ALARMS_10_Param QG1_ALARMS_10 { get; }

		public QG1_PARAMS_11_Param QG1_PARAMS_11 { get; }

		public QG1_TEST_RES_12_Param QG1_TEST_RES_12 { get; }

		public QG1_VERSION_13_Param QG1_VERSION_13 { get; }

		public QG1_RX_ERRORS_14_Param QG1_RX_ERRORS_14 { get; }

		public QG1_TX_ERRORS_15_Param QG1_TX_ERRORS_15 { get; }

		public QG1_DATA_MARK_19_Param QG1_DATA_MARK_19 { get; }

		public QG2_ALARMS_20_Param QG2_ALARMS_20 { get; }

		public QG2_PARAMS_21_Param QG2_PARAMS_21 { get; }

		public QG2_TEST_RES_22_Param QG2_TEST_RES_22 { get; }

		public QG2_VERSION_23_Param QG2_VERSION_23 { get; }

		public QG2_RX_ERRORS_24_Param QG2_RX_ERRORS_24 { get; }

		public QG2_TX_ERRORS_25_Param QG2_TX_ERRORS_25 { get; }

		public QG2_DATA_MARK_29_Param QG2_DATA_MARK_29 { get; }

		/// <summary>
		/// FCTRL, FS150 and LSS each have a single low-numbered entry here (49, 71 and 81). Their
		/// command entries are numbered much higher: FCTRL from 201, FS150 from 261 and LSS from
		/// 281.
		/// </summary>
		public FCTRL_ERROR_VOLTAGE_49_Param FCTRL_ERROR_VOLTAGE_49 { get; }

		public FS150_MARKER_ID_71_Param FS150_MARKER_ID_71 { get; }

		public LSS_MARKER_ID_81_Param LSS_MARKER_ID_81 { get; }

		public VGH_STATE_90_Param VGH_STATE_90 { get; }

		public VGH_ERR_FATAL_91_Param VGH_ERR_FATAL_91 { get; }

		public VGH_TOLERANCE_92_Param VGH_TOLERANCE_92 { get; }

		public VGH_WARNINGS_93_Param VGH_WARNINGS_93 { get; }

		public POWER_WARNINGS_94_Param POWER_WARNINGS_94 { get; }

		public VGH_MASTER_REQ_ERR_95_Param VGH_MASTER_REQ_ERR_95 { get; }

		/// <summary>
		/// The ERR entries 96 to 107 map one for one onto the WRN entries 120 to 131, offset by 24.
		/// For example, VGH_TEMP_ERR_CH1_96 pairs with VGH_TEMP_WRN_CH1_120 and VGH_GAS_ERR_101
		/// with VGH_GAS_WRN_125.
		/// </summary>
		public VGH_TEMP_ERR_CH1_96_Param VGH_TEMP_ERR_CH1_96 { get; }

		public VGH_TEMP_ERR_CH2_97_Param VGH_TEMP_ERR_CH2_97 { get; }

		public VGH_TEMP_ERR_CH3_98_Param VGH_TEMP_ERR_CH3_98 { get; }

		public VGH_TEMP_ERR_CH4_99_Param VGH_TEMP_ERR_CH4_99 { get; }

		public VGH_TEMP_ERR_CH5_100_Param VGH_TEMP_ERR_CH5_100 { get; }

		public VGH_GAS_ERR_101_Param VGH_GAS_ERR_101 { get; }

		public VGH_FAN_ERR_102_Param VGH_FAN_ERR_102 { get; }

		public VGH_VAC_ERR_103_Param VGH_VAC_ERR_103 { get; }

		public VGH_VALVE_ERR_104_Param VGH_VALVE_ERR_104 { get; }

		public VGH_COMM_ERR_105_Param VGH_COMM_ERR_105 { get; }

		public VGH_VOLT_ERR_106_Param VGH_VOLT_ERR_106 { get; }

		public VGH_TEMP_DIAG_ERR_107_Param VGH_TEMP_DIAG_ERR_107 { get; }

		/// <summary>
		/// VGH_COMM_VOLT_108 is the only VGH entry between 96 and 108 with no WRN counterpart, so
		/// the offset-24 pairing above stops at 107.
		/// </summary>
		public VGH_COMM_VOLT_108_Param VGH_COMM_VOLT_108 { get; }

		public VGH_MODE_109_Param VGH_MODE_109 { get; }

		/// <summary>
		/// The five PLUG entries at 111 to 115 reuse category words from the error run. Their order
		/// differs: VALVES comes before VAC here, while VAC_ERR_103 comes before VALVE_ERR_104.
		/// </summary>
		public VGH_MASTER_REQ_PLUG_110_Param VGH_MASTER_REQ_PLUG_110 { get; }

		public VGH_PLUG_TEMP_111_Param VGH_PLUG_TEMP_111 { get; }

		public VGH_PLUG_GAS_112_Param VGH_PLUG_GAS_112 { get; }

		public VGH_PLUG_FAN_113_Param VGH_PLUG_FAN_113 { get; }

		public VGH_PLUG_VALVES_114_Param VGH_PLUG_VALVES_114 { get; }

		public VGH_PLUG_VAC_115_Param VGH_PLUG_VAC_115 { get; }

		public VGH_TEMP_WRN_CH1_120_Param VGH_TEMP_WRN_CH1_120 { get; }

		public VGH_TEMP_WRN_CH2_121_Param VGH_TEMP_WRN_CH2_121 { get; }

		public VGH_TEMP_WRN_CH3_122_Param VGH_TEMP_WRN_CH3_122 { get; }

		public VGH_TEMP_WRN_CH4_123_Param VGH_TEMP_WRN_CH4_123 { get; }

		public VGH_TEMP_WRN_CH5_124_Param VGH_TEMP_WRN_CH5_124 { get; }

		public VGH_GAS_WRN_125_Param VGH_GAS_WRN_125 { get; }

		public VGH_FAN_WRN_126_Param VGH_FAN_WRN_126 { get; }

		public VGH_VAC_WRN_127_Param VGH_VAC_WRN_127 { get; }

		public VGH_VALVE_WRN_128_Param VGH_VALVE_WRN_128 { get; }

		public VGH_COMM_WRN_129_Param VGH_COMM_WRN_129 { get; }

		public VGH_VOLT_WRN_130_Param VGH_VOLT_WRN_130 { get; }

		public VGH_TEMP_DIAG_WRN_131_Param VGH_TEMP_DIAG_WRN_131 { get; }

		/// <summary>
		/// The QG1 entries at 140 to 159 are mirrored by QG2 at 160 to 179, offset by 20. For
		/// example, QG1_REQUEST_140 pairs with QG2_REQUEST_160 and QG1_DAC_SHIFT_DC_159 with
		/// QG2_DAC_SHIFT_DC_179, and the unused suffixes 144, 149 and 152 reappear as 164, 169 and
		/// 172.
		/// </summary>
		public QG1_REQUEST_140_Param QG1_REQUEST_140 { get; }

		public QG1_START_PREP_141_Param QG1_START_PREP_141 { get; }

		public QG1_START_SCAN_142_Param QG1_START_SCAN_142 { get; }

		public QG1_FREQUENCY_143_Param QG1_FREQUENCY_143 { get; }

		/// <summary>
		/// The four TST entries, AMP, COUNT, BEGIN and END, run contiguously at 145 to 148, and QG2
		/// repeats them at 165 to 168.
		/// </summary>
		public QG1_TST_AMP_145_Param QG1_TST_AMP_145 { get; }

		public QG1_TST_COUNT_146_Param QG1_TST_COUNT_146 { get; }

		public QG1_TST_BEGIN_147_Param QG1_TST_BEGIN_147 { get; }

		public QG1_TST_END_148_Param QG1_TST_END_148 { get; }

		public QG1_CLR_ALARMS_150_Param QG1_CLR_ALARMS_150 { get; }

		public QG1_START_TEST_151_Param QG1_START_TEST_151 { get; }

		/// <summary>
		/// There are seven consecutive DAC entries, 153 to 159: MAIN, then SCALE and SHIFT each
		/// split into RF and DC, with RESERVE and OFFSET between them.
		/// </summary>
		public QG1_DAC_MAIN_153_Param QG1_DAC_MAIN_153 { get; }

		public QG1_DAC_SCALE_RF_154_Param QG1_DAC_SCALE_RF_154 { get; }

		public QG1_DAC_SCALE_DC_155_Param QG1_DAC_SCALE_DC_155 { get; }

		public QG1_DAC_RESERVE_156_Param QG1_DAC_RESERVE_156 { get; }

		public QG1_DAC_OFFSET_157_Param QG1_DAC_OFFSET_157 { get; }

		public QG1_DAC_SHIFT_RF_158_Param QG1_DAC_SHIFT_RF_158 { get; }

		public QG1_DAC_SHIFT_DC_159_Param QG1_DAC_SHIFT_DC_159 { get; }

		public QG2_REQUEST_160_Param QG2_REQUEST_160 { get; }

		public QG2_START_PREP_161_Param QG2_START_PREP_161 { get; }

		public QG2_START_SCAN_162_Param QG2_START_SCAN_162 { get; }

		public QG2_FREQUENCY_163_Param QG2_FREQUENCY_163 { get; }

		public QG2_TST_AMP_165_Param QG2_TST_AMP_165 { get; }

		public QG2_TST_COUNT_166_Param QG2_TST_COUNT_166 { get; }

		public QG2_TST_BEGIN_167_Param QG2_TST_BEGIN_167 { get; }

		public QG2_TST_END_168_Param QG2_TST_END_168 { get; }

		public QG2_CLR_ALARMS_170_Param QG2_CLR_ALARMS_170 { get; }

		public QG2_START_TEST_171_Param QG2_START_TEST_171 { get; }

		public QG2_DAC_MAIN_173_Param QG2_DAC_MAIN_173 { get; }

		public QG2_DAC_SCALE_RF_174_Param QG2_DAC_SCALE_RF_174 { get; }

		public QG2_DAC_SCALE_DC_175_Param QG2_DAC_SCALE_DC_175 { get; }

		public QG2_DAC_RESERVE_176_Param QG2_DAC_RESERVE_176 { get; }

		public QG2_DAC_OFFSET_177_Param QG2_DAC_OFFSET_177 { get; }

		public QG2_DAC_SHIFT_RF_178_Param QG2_DAC_SHIFT_RF_178 { get; }

		public QG2_DAC_SHIFT_DC_179_Param QG2_DAC_SHIFT_DC_179 { get; }

		/// <summary>
		/// CMD, REQPARAM and REQVERSION form a consecutive triple at 201 to 203. The same triple
		/// repeats for FS150 at 261 to 263 and for LSS at 281 to 283, and suffix 204 has no entry.
		/// </summary>
		public FCTRL_CMD_201_Param FCTRL_CMD_201 { get; }

		public FCTRL_REQPARAM_202_Param FCTRL_REQPARAM_202 { get; }

		public FCTRL_REQVERSION_203_Param FCTRL_REQVERSION_203 { get; }

		public FCTRL_ENFIL_205_Param FCTRL_ENFIL_205 { get; }

		public FCTRL_SELFIL_206_Param FCTRL_SELFIL_206 { get; }

		public FCTRL_CURRFIL_207_Param FCTRL_CURRFIL_207 { get; }

		public FCTRL_LED_208_Param FCTRL_LED_208 { get; }

		/// <summary>
		/// FCTRL_CLR_TIME_FIL_ON_209 shares its TIME_FIL_ON name with FCTRL_TIME_FIL_ON_859 further
		/// down.
		/// </summary>
		public FCTRL_CLR_TIME_FIL_ON_209_Param FCTRL_CLR_TIME_FIL_ON_209 { get; }

		public FS150_CMD_261_Param FS150_CMD_261 { get; }

		public FS150_REQPARAM_262_Param FS150_REQPARAM_262 { get; }

		public FS150_REQVERSION_263_Param FS150_REQVERSION_263 { get; }

		/// <summary>
		/// FS150_DAC1 to FS150_DAC14 take suffixes 264 to 277 in order. FS150_ON_OFF_CMD_278 then
		/// interrupts the run, so DAC15 lands at 279.
		/// </summary>
		public FS150_DAC1_264_Param FS150_DAC1_264 { get; }

		public FS150_DAC2_265_Param FS150_DAC2_265 { get; }

		public FS150_DAC3_266_Param FS150_DAC3_266 { get; }

		public FS150_DAC4_267_Param FS150_DAC4_267 { get; }

		public FS150_DAC5_268_Param FS150_DAC5_268 { get; }

		public FS150_DAC6_269_Param FS150_DAC6_269 { get; }

		public FS150_DAC7_270_Param FS150_DAC7_270 { get; }

		public FS150_DAC8_271_Param FS150_DAC8_271 { get; }

		public FS150_DAC9_272_Param FS150_DAC9_272 { get; }

		public FS150_DAC10_273_Param FS150_DAC10_273 { get; }

		public FS150_DAC11_274_Param FS150_DAC11_274 { get; }

		public FS150_DAC12_275_Param FS150_DAC12_275 { get; }

		public FS150_DAC13_276_Param FS150_DAC13_276 { get; }

		public FS150_DAC14_277_Param FS150_DAC14_277 { get; }

		public FS150_ON_OFF_CMD_278_Param FS150_ON_OFF_CMD_278 { get; }

		public FS150_DAC15_279_Param FS150_DAC15_279 { get; }

		/// <summary>
		/// Unlike DAC1 to DAC15, this entry's suffix is 72, outside the 264 to 279 run. Searching
		/// by number for the DAC entries therefore has to look near FS150_MARKER_ID_71 as well.
		/// </summary>
		public FS150_DAC16_72_Param FS150_DAC16_72 { get; }

		public LSS_CMD_281_Param LSS_CMD_281 { get; }

		public LSS_REQPARAM_282_Param LSS_REQPARAM_282 { get; }

		public LSS_REQVERSION_283_Param LSS_REQVERSION_283 { get; }

		/// <summary>
		/// The LSS DAC names at 284 to 294 run 3KV, MV1 to MV4, EE, MV10, MV11, then HV4, HV2, HV3,
		/// so HV4 has the lowest suffix of the three. There is no DAC entry for HV1, 10KV or MV9,
		/// though the ADC entries from 1450 include all three.
		/// </summary>
		public LSS_DAC_3KV_284_Param LSS_DAC_3KV_284 { get; }

		public LSS_DAC_MV1_285_Param LSS_DAC_MV1_285 { get; }

		public LSS_DAC_MV2_286_Param LSS_DAC_MV2_286 { get; }

		public LSS_DAC_MV3_287_Param LSS_DAC_MV3_287 { get; }

		public LSS_DAC_MV4_288_Param LSS_DAC_MV4_288 { get; }

		public LSS_DAC_EE_289_Param LSS_DAC_EE_289 { get; }

		public LSS_DAC_MV10_290_Param LSS_DAC_MV10_290 { get; }

		public LSS_DAC_MV11_291_Param LSS_DAC_MV11_291 { get; }

		public LSS_DAC_HV4_292_Param LSS_DAC_HV4_292 { get; }

		public LSS_DAC_HV2_293_Param LSS_DAC_HV2_293 { get; }

		public LSS_DAC_HV3_294_Param LSS_DAC_HV3_294 { get; }

		/// <summary>
		/// LSS_ON_HVM_295 and LSS_POL_HVM_296 are followed by LSS_ON_MV9_299, leaving 297 and 298
		/// without entries.
		/// </summary>
		public LSS_ON_HVM_295_Param LSS_ON_HVM_295 { get; }

		public LSS_POL_HVM_296_Param LSS_POL_HVM_296 { get; }

		public LSS_ON_MV9_299_Param LSS_ON_MV9_299 { get; }

		/// <summary>
		/// A second VGH run starts here and continues through 358.
		/// </summary>
		public VGH_MASTER_SET_MODE_300_Param VGH_MASTER_SET_MODE_300 { get; }

		public VGH_MASTER_SET_CMD_301_Param VGH_MASTER_SET_CMD_301 { get; }

		public VGH_MASTER_REQ_302_Param VGH_MASTER_REQ_302 { get; }

		public VGH_VERSION_303_Param VGH_VERSION_303 { get; }

		/// <summary>
		/// SET_TEMP channels 1 to 5 at 304 to 308 line up with SET_TEMP_MAX at 337 to 341 (offset
		/// 33) and THERMOSTAT_TYPE at 350 to 354. Gas uses four channels instead of five:
		/// SET_GAS_CH1 to CH4 at 309 to 312 and GAS_TYPE 1 to 4 at 355 to 358. Adding a channel
		/// means extending each of these runs.
		/// </summary>
		public VGH_SET_TEMP_CH1_304_Param VGH_SET_TEMP_CH1_304 { get; }

		public VGH_SET_TEMP_CH2_305_Param VGH_SET_TEMP_CH2_305 { get; }

		public VGH_SET_TEMP_CH3_306_Param VGH_SET_TEMP_CH3_306 { get; }

		public VGH_SET_TEMP_CH4_307_Param VGH_SET_TEMP_CH4_307 { get; }

		public VGH_SET_TEMP_CH5_308_Param VGH_SET_TEMP_CH5_308 { get; }

		public VGH_SET_GAS_CH1_309_Param VGH_SET_GAS_CH1_309 { get; }

		public VGH_SET_GAS_CH2_310_Param VGH_SET_GAS_CH2_310 { get; }

		public VGH_SET_GAS_CH3_311_Param VGH_SET_GAS_CH3_311 { get; }

		public VGH_SET_GAS_CH4_312_Param VGH_SET_GAS_CH4_312 { get; }

		/// <summary>
		/// Six fan PWM entries occupy 313 to 318. The two pumps appear three times: SET_POWER at
		/// 319 and 320, SET_MAX_POWER at 345 and 346, and SET_MAX_RPM at 347 and 348.
		/// </summary>
		public VGH_SET_PWM_FAN1_313_Param VGH_SET_PWM_FAN1_313 { get; }

		public VGH_SET_PWM_FAN2_314_Param VGH_SET_PWM_FAN2_314 { get; }

		public VGH_SET_PWM_FAN3_315_Param VGH_SET_PWM_FAN3_315 { get; }

		public VGH_SET_PWM_FAN4_316_Param VGH_SET_PWM_FAN4_316 { get; }

		public VGH_SET_PWM_FAN5_317_Param VGH_SET_PWM_FAN5_317 { get; }

		public VGH_SET_PWM_FAN6_318_Param VGH_SET_PWM_FAN6_318 { get; }

		public VGH_SET_POWER_PUMP1_319_Param VGH_SET_POWER_PUMP1_319 { get; }

		public VGH_SET_POWER_PUMP2_320_Param VGH_SET_POWER_PUMP2_320 { get; }

		public VGH_SET_VALVES_321_Param VGH_SET_VALVES_321 { get; }

		public VGH_SET_PID_CH_TYPE_322_Param VGH_SET_PID_CH_TYPE_322 { get; }

		public VGH_SET_PID_PRO_323_Param VGH_SET_PID_PRO_323 { get; }

		public VGH_SET_PID_INT_324_Param VGH_SET_PID_INT_324 { get; }

		/// <summary>
		/// The PID group ends at 325, and no entries exist for 326 to 336 before
		/// SET_TEMP_MAX_CH1_337.
		/// </summary>
		public VGH_SET_PID_DIF_325_Param VGH_SET_PID_DIF_325 { get; }

		public VGH_SET_TEMP_MAX_CH1_337_Param VGH_SET_TEMP_MAX_CH1_337 { get; }

		public VGH_SET_TEMP_MAX_CH2_338_Param VGH_SET_TEMP_MAX_CH2_338 { get; }

		public VGH_SET_TEMP_MAX_CH3_339_Param VGH_SET_TEMP_MAX_CH3_339 { get; }

		public VGH_SET_TEMP_MAX_CH4_340_Param VGH_SET_TEMP_MAX_CH4_340 { get; }

		public VGH_SET_TEMP_MAX_CH5_341_Param VGH_SET_TEMP_MAX_CH5_341 { get; }

		/// <summary>
		/// The VERSION and SERIAL entries come as IG_VERSION 342, SERIAL 343 and IG_SERIAL 344,
		/// while VGH_VERSION has a separate suffix, 303.
		/// </summary>
		public VGH_IG_VERSION_342_Param VGH_IG_VERSION_342 { get; }

		public VGH_SERIAL_343_Param VGH_SERIAL_343 { get; }

		public VGH_IG_SERIAL_344_Param VGH_IG_SERIAL_344 { get; }

		public VGH_SET_MAX_POWER_PUMP1_345_Param VGH_SET_MAX_POWER_PUMP1_345 { get; }

		public VGH_SET_MAX_POWER_PUMP2_346_Param VGH_SET_MAX_POWER_PUMP2_346 { get; }

		public VGH_SET_MAX_RPM_PUMP1_347_Param VGH_SET_MAX_RPM_PUMP1_347 { get; }

		public VGH_SET_MAX_RPM_PUMP2_348_Param VGH_SET_MAX_RPM_PUMP2_348 { get; }

		public VGH_SET_THERMOSTAT_TYPE_1_350_Param VGH_SET_THERMOSTAT_TYPE_1_350 { get; }

		public VGH_SET_THERMOSTAT_TYPE_2_351_Param VGH_SET_THERMOSTAT_TYPE_2_351 { get; }

		public VGH_SET_THERMOSTAT_TYPE_3_352_Param VGH_SET_THERMOSTAT_TYPE_3_352 { get; }

		public VGH_SET_THERMOSTAT_TYPE_4_353_Param VGH_SET_THERMOSTAT_TYPE_4_353 { get; }

		public VGH_SET_THERMOSTAT_TYPE_5_354_Param VGH_SET_THERMOSTAT_TYPE_5_354 { get; }
		
		public VGH_SET_GAS_TYPE_1_355_Param VGH_SET_GAS_TYPE_1_355 { get; }

		public VGH_SET_GAS_TYPE_2_356_Param VGH_SET_GAS_TYPE_2_356 { get; }

		public VGH_SET_GAS_TYPE_3_357_Param VGH_SET_GAS_TYPE_3_357 { get; }

		public VGH_SET_GAS_TYPE_4_358_Param VGH_SET_GAS_TYPE_4_358 { get; }

		/// <summary>
		/// The QG1 entries at 400 to 420 are mirrored by QG2 at 550 to 570, offset by 150. For
		/// example, QG1_PWR_G48V_400 pairs with QG2_PWR_G48V_550 and QG1_CHIP_420 with
		/// QG2_CHIP_570.
		/// </summary>
		public QG1_PWR_G48V_400_Param QG1_PWR_G48V_400 { get; }

		public QG1_PWR_G5V_401_Param QG1_PWR_G5V_401 { get; }

		public QG1_PWR_P24V_402_Param QG1_PWR_P24V_402 { get; }

		public QG1_RF_DET_403_Param QG1_RF_DET_403 { get; }

		public QG1_RF_SET_404_Param QG1_RF_SET_404 { get; }

		public QG1_RF_DIP_405_Param QG1_RF_DIP_405 { get; }

		public QG1_GEN_TEMP_406_Param QG1_GEN_TEMP_406 { get; }

		public QG1_GEN_CURR_407_Param QG1_GEN_CURR_407 { get; }

		public QG1_VDDANA_408_Param QG1_VDDANA_408 { get; }

		public QG1_DC_SET_409_Param QG1_DC_SET_409 { get; }

		public QG1_DC_PWR_HV_410_Param QG1_DC_PWR_HV_410 { get; }

		public QG1_DC_LOW_411_Param QG1_DC_LOW_411 { get; }

		public QG1_DC_HIGH_412_Param QG1_DC_HIGH_412 { get; }

		public QG1_PWR_M15V_413_Param QG1_PWR_M15V_413 { get; }

		public QG1_PWR_P15V_414_Param QG1_PWR_P15V_414 { get; }

		public QG1_PWR_P5V_415_Param QG1_PWR_P5V_415 { get; }

		public QG1_PWR_G21V_416_Param QG1_PWR_G21V_416 { get; }

		public QG1_VDDCORE_417_Param QG1_VDDCORE_417 { get; }

		public QG1_VDDIO_418_Param QG1_VDDIO_418 { get; }

		public QG1_TEMP_419_Param QG1_TEMP_419 { get; }

		public QG1_CHIP_420_Param QG1_CHIP_420 { get; }

		/// <summary>
		/// SELF_PROG breaks the offset-150 pattern: QG1 uses 500 and QG2 uses 600, a difference of
		/// 100.
		/// </summary>
		public QG1_SELF_PROG_500_Param QG1_SELF_PROG_500 { get; }

		public QG2_PWR_G48V_550_Param QG2_PWR_G48V_550 { get; }

		public QG2_PWR_G5V_551_Param QG2_PWR_G5V_551 { get; }

		public QG2_PWR_P24V_552_Param QG2_PWR_P24V_552 { get; }

		public QG2_RF_DET_553_Param QG2_RF_DET_553 { get; }

		public QG2_RF_SET_554_Param QG2_RF_SET_554 { get; }

		public QG2_RF_DIP_555_Param QG2_RF_DIP_555 { get; }

		public QG2_GEN_TEMP_556_Param QG2_GEN_TEMP_556 { get; }

		public QG2_GEN_CURR_557_Param QG2_GEN_CURR_557 { get; }

		public QG2_VDDANA_558_Param QG2_VDDANA_558 { get; }

		public QG2_DC_SET_559_Param QG2_DC_SET_559 { get; }

		public QG2_DC_PWR_HV_560_Param QG2_DC_PWR_HV_560 { get; }

		public QG2_DC_LOW_561_Param QG2_DC_LOW_561 { get; }

		public QG2_DC_HIGH_562_Param QG2_DC_HIGH_562 { get; }

		public QG2_PWR_M15V_563_Param QG2_PWR_M15V_563 { get; }

		public QG2_PWR_P15V_564_Param QG2_PWR_P15V_564 { get; }

		public QG2_PWR_P5V_565_Param QG2_PWR_P5V_565 { get; }

		public QG2_PWR_G21V_566_Param QG2_PWR_G21V_566 { get; }

		public QG2_VDDCORE_567_Param QG2_VDDCORE_567 { get; }

		public QG2_VDDIO_568_Param QG2_VDDIO_568 { get; }

		public QG2_TEMP_569_Param QG2_TEMP_569 { get; }

		public QG2_CHIP_570_Param QG2_CHIP_570 { get; }

		public QG2_SELF_PROG_600_Param QG2_SELF_PROG_600 { get; }

		/// <summary>
		/// FCTRL readings run 850 to 861, ending with a SERIAL_NUM and VERSION_NUM pair. FS150
		/// repeats that pair at 1328 and 1329 and LSS at 1472 and 1473. The BOOTLOADER entries are
		/// numbered 900, 1400 and 1500 for FCTRL, FS150 and LSS.
		/// </summary>
		public FCTRL_EE_850_Param FCTRL_EE_850 { get; }

		public FCTRL_ECURR_851_Param FCTRL_ECURR_851 { get; }

		public FCTRL_FILDUTY_852_Param FCTRL_FILDUTY_852 { get; }

		public FCTRL_STATE_FIL_853_Param FCTRL_STATE_FIL_853 { get; }

		public FCTRL_ADC5V_854_Param FCTRL_ADC5V_854 { get; }

		public FCTRL_ADC15V_855_Param FCTRL_ADC15V_855 { get; }

		public FCTRL_ADC24V_856_Param FCTRL_ADC24V_856 { get; }

		public FCTRL_ADCN15V_857_Param FCTRL_ADCN15V_857 { get; }

		public FCTRL_TEMPSAMC_858_Param FCTRL_TEMPSAMC_858 { get; }

		public FCTRL_TIME_FIL_ON_859_Param FCTRL_TIME_FIL_ON_859 { get; }

		public FCTRL_SERIAL_NUM_860_Param FCTRL_SERIAL_NUM_860 { get; }

		public FCTRL_VERSION_NUM_861_Param FCTRL_VERSION_NUM_861 { get; }

		public FCTRL_BOOTLOADER_900_Param FCTRL_BOOTLOADER_900 { get; }

		/// <summary>
		/// FS150_ADC1 to ADC13 occupy 1300 to 1312, followed by the two 150V entries at 1313 and
		/// 1314. Suffixes 1315 to 1318 are unused, and ADC14 to ADC16 continue only at 1325 to
		/// 1327, after the TEST_SET group.
		/// </summary>
		public FS150_ADC1_1300_Param FS150_ADC1_1300 { get; }

		public FS150_ADC2_1301_Param FS150_ADC2_1301 { get; }

		public FS150_ADC3_1302_Param FS150_ADC3_1302 { get; }

		public FS150_ADC4_1303_Param FS150_ADC4_1303 { get; }

		public FS150_ADC5_1304_Param FS150_ADC5_1304 { get; }

		public FS150_ADC6_1305_Param FS150_ADC6_1305 { get; }

		public FS150_ADC7_1306_Param FS150_ADC7_1306 { get; }

		public FS150_ADC8_1307_Param FS150_ADC8_1307 { get; }

		public FS150_ADC9_1308_Param FS150_ADC9_1308 { get; }

		public FS150_ADC10_1309_Param FS150_ADC10_1309 { get; }

		public FS150_ADC11_1310_Param FS150_ADC11_1310 { get; }

		public FS150_ADC12_1311_Param FS150_ADC12_1311 { get; }

		public FS150_ADC13_1312_Param FS150_ADC13_1312 { get; }

		public FS150_ADC150V_1313_Param FS150_ADC150V_1313 { get; }

		public FS150_ADCN150V_1314_Param FS150_ADCN150V_1314 { get; }

		public FS150_TEMPSAMC_1319_Param FS150_TEMPSAMC_1319 { get; }

		public FS150_STATUS_DAC_1320_Param FS150_STATUS_DAC_1320 { get; }

		/// <summary>
		/// The four TEST_SET entries, Number, BeginValue, EndValue and CountOfPoints, use
		/// consecutive suffixes 1321 to 1324. LSS repeats the same four endings at 1501 to 1504.
		/// </summary>
		public FS150_TEST_SET_Number_1321_Param FS150_TEST_SET_Number_1321 { get; }

		public FS150_TEST_SET_BeginValue_1322_Param FS150_TEST_SET_BeginValue_1322 { get; }

		public FS150_TEST_SET_EndValue_1323_Param FS150_TEST_SET_EndValue_1323 { get; }

		public FS150_TEST_SET_CountOfPoints_1324_Param FS150_TEST_SET_CountOfPoints_1324 { get; }

		public FS150_ADC14_1325_Param FS150_ADC14_1325 { get; }

		public FS150_ADC15_1326_Param FS150_ADC15_1326 { get; }

		public FS150_ADC16_1327_Param FS150_ADC16_1327 { get; }

		public FS150_SERIAL_NUM_1328_Param FS150_SERIAL_NUM_1328 { get; }

		public FS150_VERSION_NUM_1329_Param FS150_VERSION_NUM_1329 { get; }

		public FS150_DEVICE_TYPE_1330_Param FS150_DEVICE_TYPE_1330 { get; }

		public FS150_DAC_INFO_1331_Param FS150_DAC_INFO_1331 { get; }

		public FS150_BOOTLOADER_1400_Param FS150_BOOTLOADER_1400 { get; }

		/// <summary>
		/// LSS ADC entries run 1450 to 1463 and start with MV9 rather than MV1. The ADCI entries at
		/// 1464 to 1469 cover exactly HV1 to HV4, 3KV and 10KV, in the same order as the last six
		/// ADC entries.
		/// </summary>
		public LSS_ADC_MV9_1450_Param LSS_ADC_MV9_1450 { get; }

		public LSS_ADC_MV1_1451_Param LSS_ADC_MV1_1451 { get; }

		public LSS_ADC_MV2_1452_Param LSS_ADC_MV2_1452 { get; }

		public LSS_ADC_MV3_1453_Param LSS_ADC_MV3_1453 { get; }

		public LSS_ADC_MV4_1454_Param LSS_ADC_MV4_1454 { get; }

		public LSS_ADC_EE_1455_Param LSS_ADC_EE_1455 { get; }

		public LSS_ADC_MV10_1456_Param LSS_ADC_MV10_1456 { get; }

		public LSS_ADC_MV11_1457_Param LSS_ADC_MV11_1457 { get; }

		public LSS_ADC_HV1_1458_Param LSS_ADC_HV1_1458 { get; }

		public LSS_ADC_HV2_1459_Param LSS_ADC_HV2_1459 { get; }

		public LSS_ADC_HV3_1460_Param LSS_ADC_HV3_1460 { get; }

		public LSS_ADC_HV4_1461_Param LSS_ADC_HV4_1461 { get; }

		public LSS_ADC_3KV_1462_Param LSS_ADC_3KV_1462 { get; }

		public LSS_ADC_10KV_1463_Param LSS_ADC_10KV_1463 { get; }

		public LSS_ADCI_HV1_1464_Param LSS_ADCI_HV1_1464 { get; }

		public LSS_ADCI_HV2_1465_Param LSS_ADCI_HV2_1465 { get; }

		public LSS_ADCI_HV3_1466_Param LSS_ADCI_HV3_1466 { get; }

		public LSS_ADCI_HV4_1467_Param LSS_ADCI_HV4_1467 { get; }

		public LSS_ADCI_3KV_1468_Param LSS_ADCI_3KV_1468 { get; }

		public LSS_ADCI_10KV_1469_Param LSS_ADCI_10KV_1469 { get; }

		public LSS_P300V_1470_Param LSS_P300V_1470 { get; }

		public LSS_N300V_1471_Param LSS_N300V_1471 { get; }

		public LSS_SERIAL_NUM_1472_Param LSS_SERIAL_NUM_1472 { get; }

		public LSS_VERSION_NUM_1473_Param LSS_VERSION_NUM_1473 { get; }

		public LSS_DEVICE_TYPE_1479_Param LSS_DEVICE_TYPE_1479 { get; }

		public LSS_BOOTLOADER_1500_Param LSS_BOOTLOADER_1500 { get; }

		/// <summary>
		/// For LSS the TEST_SET group comes after its BOOTLOADER at 1500. For FS150 it comes before
		/// its BOOTLOADER at 1400.
		/// </summary>
		public LSS_TEST_SET_Number_1501_Param LSS_TEST_SET_Number_1501 { get; }

		public LSS_TEST_SET_BeginValue_1502_Param LSS_TEST_SET_BeginValue_1502 { get; }

		public LSS_TEST_SET_EndValue_1503_Param LSS_TEST_SET_EndValue_1503 { get; }

		public LSS_TEST_SET_CountOfPoints_1504_Param LSS_TEST_SET_CountOfPoints_1504 { get; }

		/// <summary>
		/// This is the highest suffix in the catalogue, and the only MEAS_TEMP entry; no other
		/// channel has a counterpart here.
		/// </summary>
		public VGH_MEAS_TEMP_CH1_1600_Param VGH_MEAS_TEMP_CH1_1600 { get; }

		#endregion
	}
}
