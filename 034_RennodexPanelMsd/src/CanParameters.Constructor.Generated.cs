/*
 * Builds the panel's table of CAN parameter objects when a CanParameters instance is created. Each
 * numeric identifier gets one newly created parameter object, which is stored under that number
 * and also in a matching named member. Lookup by number and access by name therefore reach the
 * same object. The constructor is the only code here, so the table is fully filled before any
 * caller can use the instance.
 */
using System.Collections.Generic;
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal partial class CanParameters
{
    /// <summary>
    /// A map from a numeric identifier to its parameter object, using uint keys so any non-negative
    /// integer identifier fits. The field initializer runs before the constructor body, so the
    /// dictionary already exists while the constructor is filling entries.
    /// </summary>
    private Dictionary<uint, CanParam> _canParams = new Dictionary<uint, CanParam>();

    /// <summary>
    /// Each statement creates a new parameter object and assigns it to the named member first. In
    /// C# an assignment expression evaluates to the value it assigned, so that same instance is
    /// then stored under the numeric key. Reading the member again would not give that result. The
    /// hex value in each comment equals the key written in decimal: 0x0000005A is 5 × 16 + 10 = 90,
    /// the key used for VGH_STATE_90. Numbers with no statement, such as 6 or 8, get no entry.
    /// Entries are placed by key, so order in the list does not affect lookup; key 72 listed after
    /// 279 is still found under 72. Each construction creates its own set of objects, so two
    /// CanParameters instances share no parameter objects.
    /// </summary>
    public CanParameters()
    {
        // 0x00000001 Main_MASTER_FATAL_1
        CanParams[1] = Main_MASTER_FATAL_1 = new Main_MASTER_FATAL_1_Param();

        // 0x00000002 Main_MASTER_SYNC_2
        CanParams[2] = Main_MASTER_SYNC_2 = new Main_MASTER_SYNC_2_Param();

        // 0x00000003 Main_MASTER_START_3
        CanParams[3] = Main_MASTER_START_3 = new Main_MASTER_START_3_Param();

        // 0x00000004 Main_MASTER_STOP_4
        CanParams[4] = Main_MASTER_STOP_4 = new Main_MASTER_STOP_4_Param();

        // 0x00000005 Main_MASTER_POWER_5
        CanParams[5] = Main_MASTER_POWER_5 = new Main_MASTER_POWER_5_Param();

        // 0x00000007 Main_MASTER_DEVICE_TYPE_7
        CanParams[7] = Main_MASTER_DEVICE_TYPE_7 = new Main_MASTER_DEVICE_TYPE_7_Param();

        // 0x00000009 VGH_BOOT_ID_9
        CanParams[9] = VGH_BOOT_ID_9 = new VGH_BOOT_ID_9_Param();

        // 0x0000000A QG1_ALARMS_10
        CanParams[10] = QG1_ALARMS_10 = new QG1_ALARMS_10_Param();

        // 0x0000000B QG1_PARAMS_11
        CanParams[11] = QG1_PARAMS_11 = new QG1_PARAMS_11_Param();

        // 0x0000000C QG1_TEST_RES_12
        CanParams[12] = QG1_TEST_RES_12 = new QG1_TEST_RES_12_Param();

        // 0x0000000D QG1_VERSION_13
        CanParams[13] = QG1_VERSION_13 = new QG1_VERSION_13_Param();

        // 0x0000000E QG1_RX_ERRORS_14
        CanParams[14] = QG1_RX_ERRORS_14 = new QG1_RX_ERRORS_14_Param();

        // 0x0000000F QG1_TX_ERRORS_15
        CanParams[15] = QG1_TX_ERRORS_15 = new QG1_TX_ERRORS_15_Param();

        // 0x00000013 QG1_DATA_MARK_19
        CanParams[19] = QG1_DATA_MARK_19 = new QG1_DATA_MARK_19_Param();

        // 0x00000014 QG2_ALARMS_20
        CanParams[20] = QG2_ALARMS_20 = new QG2_ALARMS_20_Param();

        // 0x00000015 QG2_PARAMS_21
        CanParams[21] = QG2_PARAMS_21 = new QG2_PARAMS_21_Param();

        // 0x00000016 QG2_TEST_RES_22
        CanParams[22] = QG2_TEST_RES_22 = new QG2_TEST_RES_22_Param();

        // 0x00000017 QG2_VERSION_23
        CanParams[23] = QG2_VERSION_23 = new QG2_VERSION_23_Param();

        // 0x00000018 QG2_RX_ERRORS_24
        CanParams[24] = QG2_RX_ERRORS_24 = new QG2_RX_ERRORS_24_Param();

        // 0x00000019 QG2_TX_ERRORS_25
        CanParams[25] = QG2_TX_ERRORS_25 = new QG2_TX_ERRORS_25_Param();

        // 0x0000001D QG2_DATA_MARK_29
        CanParams[29] = QG2_DATA_MARK_29 = new QG2_DATA_MARK_29_Param();

        // 0x00000031 FCTRL_ERROR_VOLTAGE_49
        CanParams[49] = FCTRL_ERROR_VOLTAGE_49 = new FCTRL_ERROR_VOLTAGE_49_Param();

        // 0x00000047 FS150_MARKER_ID_71
        CanParams[71] = FS150_MARKER_ID_71 = new FS150_MARKER_ID_71_Param();

        // 0x00000051 LSS_MARKER_ID_81
        CanParams[81] = LSS_MARKER_ID_81 = new LSS_MARKER_ID_81_Param();

        // 0x0000005A VGH_STATE_90
        CanParams[90] = VGH_STATE_90 = new VGH_STATE_90_Param();

        // 0x0000005B VGH_ERR_FATAL_91
        CanParams[91] = VGH_ERR_FATAL_91 = new VGH_ERR_FATAL_91_Param();

        // 0x0000005C VGH_TOLERANCE_92
        CanParams[92] = VGH_TOLERANCE_92 = new VGH_TOLERANCE_92_Param();

        // 0x0000005D VGH_WARNINGS_93
        CanParams[93] = VGH_WARNINGS_93 = new VGH_WARNINGS_93_Param();

        // 0x0000005E POWER_WARNINGS_94
        CanParams[94] = POWER_WARNINGS_94 = new POWER_WARNINGS_94_Param();

        // 0x0000005F VGH_MASTER_REQ_ERR_95
        CanParams[95] = VGH_MASTER_REQ_ERR_95 = new VGH_MASTER_REQ_ERR_95_Param();

        // 0x00000060 VGH_TEMP_ERR_CH1_96
        CanParams[96] = VGH_TEMP_ERR_CH1_96 = new VGH_TEMP_ERR_CH1_96_Param();

        // 0x00000061 VGH_TEMP_ERR_CH2_97
        CanParams[97] = VGH_TEMP_ERR_CH2_97 = new VGH_TEMP_ERR_CH2_97_Param();

        // 0x00000062 VGH_TEMP_ERR_CH3_98
        CanParams[98] = VGH_TEMP_ERR_CH3_98 = new VGH_TEMP_ERR_CH3_98_Param();

        // 0x00000063 VGH_TEMP_ERR_CH4_99
        CanParams[99] = VGH_TEMP_ERR_CH4_99 = new VGH_TEMP_ERR_CH4_99_Param();

        // 0x00000064 VGH_TEMP_ERR_CH5_100
        CanParams[100] = VGH_TEMP_ERR_CH5_100 = new VGH_TEMP_ERR_CH5_100_Param();

        // 0x00000065 VGH_GAS_ERR_101
        CanParams[101] = VGH_GAS_ERR_101 = new VGH_GAS_ERR_101_Param();

        // 0x00000066 VGH_FAN_ERR_102
        CanParams[102] = VGH_FAN_ERR_102 = new VGH_FAN_ERR_102_Param();

        // 0x00000067 VGH_VAC_ERR_103
        CanParams[103] = VGH_VAC_ERR_103 = new VGH_VAC_ERR_103_Param();

        // 0x00000068 VGH_VALVE_ERR_104
        CanParams[104] = VGH_VALVE_ERR_104 = new VGH_VALVE_ERR_104_Param();

        // 0x00000069 VGH_COMM_ERR_105
        CanParams[105] = VGH_COMM_ERR_105 = new VGH_COMM_ERR_105_Param();

        // 0x0000006A VGH_VOLT_ERR_106
        CanParams[106] = VGH_VOLT_ERR_106 = new VGH_VOLT_ERR_106_Param();

        // 0x0000006B VGH_TEMP_DIAG_ERR_107
        CanParams[107] = VGH_TEMP_DIAG_ERR_107 = new VGH_TEMP_DIAG_ERR_107_Param();

        // 0x0000006C VGH_COMM_VOLT_108
        CanParams[108] = VGH_COMM_VOLT_108 = new VGH_COMM_VOLT_108_Param();

        // 0x0000006D VGH_MODE_109
        CanParams[109] = VGH_MODE_109 = new VGH_MODE_109_Param();

        // 0x0000006E VGH_MASTER_REQ_PLUG_110
        CanParams[110] = VGH_MASTER_REQ_PLUG_110 = new VGH_MASTER_REQ_PLUG_110_Param();

        // 0x0000006F VGH_PLUG_TEMP_111
        CanParams[111] = VGH_PLUG_TEMP_111 = new VGH_PLUG_TEMP_111_Param();

        // 0x00000070 VGH_PLUG_GAS_112
        CanParams[112] = VGH_PLUG_GAS_112 = new VGH_PLUG_GAS_112_Param();

        // 0x00000071 VGH_PLUG_FAN_113
        CanParams[113] = VGH_PLUG_FAN_113 = new VGH_PLUG_FAN_113_Param();

        // 0x00000072 VGH_PLUG_VALVES_114
        CanParams[114] = VGH_PLUG_VALVES_114 = new VGH_PLUG_VALVES_114_Param();

        // 0x00000073 VGH_PLUG_VAC_115
        CanParams[115] = VGH_PLUG_VAC_115 = new VGH_PLUG_VAC_115_Param();

        // 0x00000078 VGH_TEMP_WRN_CH1_120
        CanParams[120] = VGH_TEMP_WRN_CH1_120 = new VGH_TEMP_WRN_CH1_120_Param();

        // 0x00000079 VGH_TEMP_WRN_CH2_121
        CanParams[121] = VGH_TEMP_WRN_CH2_121 = new VGH_TEMP_WRN_CH2_121_Param();

        // 0x0000007A VGH_TEMP_WRN_CH3_122
        CanParams[122] = VGH_TEMP_WRN_CH3_122 = new VGH_TEMP_WRN_CH3_122_Param();

        // 0x0000007B VGH_TEMP_WRN_CH4_123
        CanParams[123] = VGH_TEMP_WRN_CH4_123 = new VGH_TEMP_WRN_CH4_123_Param();

        // 0x0000007C VGH_TEMP_WRN_CH5_124
        CanParams[124] = VGH_TEMP_WRN_CH5_124 = new VGH_TEMP_WRN_CH5_124_Param();

        // 0x0000007D VGH_GAS_WRN_125
        CanParams[125] = VGH_GAS_WRN_125 = new VGH_GAS_WRN_125_Param();

        // 0x0000007E VGH_FAN_WRN_126
        CanParams[126] = VGH_FAN_WRN_126 = new VGH_FAN_WRN_126_Param();

        // 0x0000007F VGH_VAC_WRN_127
        CanParams[127] = VGH_VAC_WRN_127 = new VGH_VAC_WRN_127_Param();

        // 0x00000080 VGH_VALVE_WRN_128
        CanParams[128] = VGH_VALVE_WRN_128 = new VGH_VALVE_WRN_128_Param();

        // 0x00000081 VGH_COMM_WRN_129
        CanParams[129] = VGH_COMM_WRN_129 = new VGH_COMM_WRN_129_Param();

        // 0x00000082 VGH_VOLT_WRN_130
        CanParams[130] = VGH_VOLT_WRN_130 = new VGH_VOLT_WRN_130_Param();

        // 0x00000083 VGH_TEMP_DIAG_WRN_131
        CanParams[131] = VGH_TEMP_DIAG_WRN_131 = new VGH_TEMP_DIAG_WRN_131_Param();

        // 0x0000008C QG1_REQUEST_140
        CanParams[140] = QG1_REQUEST_140 = new QG1_REQUEST_140_Param();

        // 0x0000008D QG1_START_PREP_141
        CanParams[141] = QG1_START_PREP_141 = new QG1_START_PREP_141_Param();

        // 0x0000008E QG1_START_SCAN_142
        CanParams[142] = QG1_START_SCAN_142 = new QG1_START_SCAN_142_Param();

        // 0x0000008F QG1_FREQUENCY_143
        CanParams[143] = QG1_FREQUENCY_143 = new QG1_FREQUENCY_143_Param();

        // 0x00000091 QG1_TST_AMP_145
        CanParams[145] = QG1_TST_AMP_145 = new QG1_TST_AMP_145_Param();

        // 0x00000092 QG1_TST_COUNT_146
        CanParams[146] = QG1_TST_COUNT_146 = new QG1_TST_COUNT_146_Param();

        // 0x00000093 QG1_TST_BEGIN_147
        CanParams[147] = QG1_TST_BEGIN_147 = new QG1_TST_BEGIN_147_Param();

        // 0x00000094 QG1_TST_END_148
        CanParams[148] = QG1_TST_END_148 = new QG1_TST_END_148_Param();

        // 0x00000096 QG1_CLR_ALARMS_150
        CanParams[150] = QG1_CLR_ALARMS_150 = new QG1_CLR_ALARMS_150_Param();

        // 0x00000097 QG1_START_TEST_151
        CanParams[151] = QG1_START_TEST_151 = new QG1_START_TEST_151_Param();

        // 0x00000099 QG1_DAC_MAIN_153
        CanParams[153] = QG1_DAC_MAIN_153 = new QG1_DAC_MAIN_153_Param();

        // 0x0000009A QG1_DAC_SCALE_RF_154
        CanParams[154] = QG1_DAC_SCALE_RF_154 = new QG1_DAC_SCALE_RF_154_Param();

        // 0x0000009B QG1_DAC_SCALE_DC_155
        CanParams[155] = QG1_DAC_SCALE_DC_155 = new QG1_DAC_SCALE_DC_155_Param();

        // 0x0000009C QG1_DAC_RESERVE_156
        CanParams[156] = QG1_DAC_RESERVE_156 = new QG1_DAC_RESERVE_156_Param();

        // 0x0000009D QG1_DAC_OFFSET_157
        CanParams[157] = QG1_DAC_OFFSET_157 = new QG1_DAC_OFFSET_157_Param();

        // 0x0000009E QG1_DAC_SHIFT_RF_158
        CanParams[158] = QG1_DAC_SHIFT_RF_158 = new QG1_DAC_SHIFT_RF_158_Param();

        // 0x0000009F QG1_DAC_SHIFT_DC_159
        CanParams[159] = QG1_DAC_SHIFT_DC_159 = new QG1_DAC_SHIFT_DC_159_Param();

        // 0x000000A0 QG2_REQUEST_160
        CanParams[160] = QG2_REQUEST_160 = new QG2_REQUEST_160_Param();

        // 0x000000A1 QG2_START_PREP_161
        CanParams[161] = QG2_START_PREP_161 = new QG2_START_PREP_161_Param();

        // 0x000000A2 QG2_START_SCAN_162
        CanParams[162] = QG2_START_SCAN_162 = new QG2_START_SCAN_162_Param();

        // 0x000000A3 QG2_FREQUENCY_163
        CanParams[163] = QG2_FREQUENCY_163 = new QG2_FREQUENCY_163_Param();

        // 0x000000A5 QG2_TST_AMP_165
        CanParams[165] = QG2_TST_AMP_165 = new QG2_TST_AMP_165_Param();

        // 0x000000A6 QG2_TST_COUNT_166
        CanParams[166] = QG2_TST_COUNT_166 = new QG2_TST_COUNT_166_Param();

        // 0x000000A7 QG2_TST_BEGIN_167
        CanParams[167] = QG2_TST_BEGIN_167 = new QG2_TST_BEGIN_167_Param();

        // 0x000000A8 QG2_TST_END_168
        CanParams[168] = QG2_TST_END_168 = new QG2_TST_END_168_Param();

        // 0x000000AA QG2_CLR_ALARMS_170
        CanParams[170] = QG2_CLR_ALARMS_170 = new QG2_CLR_ALARMS_170_Param();

        // 0x000000AB QG2_START_TEST_171
        CanParams[171] = QG2_START_TEST_171 = new QG2_START_TEST_171_Param();

        // 0x000000AD QG2_DAC_MAIN_173
        CanParams[173] = QG2_DAC_MAIN_173 = new QG2_DAC_MAIN_173_Param();

        // 0x000000AE QG2_DAC_SCALE_RF_174
        CanParams[174] = QG2_DAC_SCALE_RF_174 = new QG2_DAC_SCALE_RF_174_Param();

        // 0x000000AF QG2_DAC_SCALE_DC_175
        CanParams[175] = QG2_DAC_SCALE_DC_175 = new QG2_DAC_SCALE_DC_175_Param();

        // 0x000000B0 QG2_DAC_RESERVE_176
        CanParams[176] = QG2_DAC_RESERVE_176 = new QG2_DAC_RESERVE_176_Param();

        // 0x000000B1 QG2_DAC_OFFSET_177
        CanParams[177] = QG2_DAC_OFFSET_177 = new QG2_DAC_OFFSET_177_Param();

        // 0x000000B2 QG2_DAC_SHIFT_RF_178
        CanParams[178] = QG2_DAC_SHIFT_RF_178 = new QG2_DAC_SHIFT_RF_178_Param();

        // 0x000000B3 QG2_DAC_SHIFT_DC_179
        CanParams[179] = QG2_DAC_SHIFT_DC_179 = new QG2_DAC_SHIFT_DC_179_Param();

        // 0x000000C9 FCTRL_CMD_201
        CanParams[201] = FCTRL_CMD_201 = new FCTRL_CMD_201_Param();

        // 0x000000CA FCTRL_REQPARAM_202
        CanParams[202] = FCTRL_REQPARAM_202 = new FCTRL_REQPARAM_202_Param();

        // 0x000000CB FCTRL_REQVERSION_203
        CanParams[203] = FCTRL_REQVERSION_203 = new FCTRL_REQVERSION_203_Param();

        // 0x000000CD FCTRL_ENFIL_205
        CanParams[205] = FCTRL_ENFIL_205 = new FCTRL_ENFIL_205_Param();

        // 0x000000CE FCTRL_SELFIL_206
        CanParams[206] = FCTRL_SELFIL_206 = new FCTRL_SELFIL_206_Param();

        // 0x000000CF FCTRL_CURRFIL_207
        CanParams[207] = FCTRL_CURRFIL_207 = new FCTRL_CURRFIL_207_Param();

        // 0x000000D0 FCTRL_LED_208
        CanParams[208] = FCTRL_LED_208 = new FCTRL_LED_208_Param();

        // 0x000000D1 FCTRL_CLR_TIME_FIL_ON_209
        CanParams[209] = FCTRL_CLR_TIME_FIL_ON_209 = new FCTRL_CLR_TIME_FIL_ON_209_Param();

        // 0x00000105 FS150_CMD_261
        CanParams[261] = FS150_CMD_261 = new FS150_CMD_261_Param();

        // 0x00000106 FS150_REQPARAM_262
        CanParams[262] = FS150_REQPARAM_262 = new FS150_REQPARAM_262_Param();

        // 0x00000107 FS150_REQVERSION_263
        CanParams[263] = FS150_REQVERSION_263 = new FS150_REQVERSION_263_Param();

        // 0x00000108 FS150_DAC1_264
        CanParams[264] = FS150_DAC1_264 = new FS150_DAC1_264_Param();

        // 0x00000109 FS150_DAC2_265
        CanParams[265] = FS150_DAC2_265 = new FS150_DAC2_265_Param();

        // 0x0000010A FS150_DAC3_266
        CanParams[266] = FS150_DAC3_266 = new FS150_DAC3_266_Param();

        // 0x0000010B FS150_DAC4_267
        CanParams[267] = FS150_DAC4_267 = new FS150_DAC4_267_Param();

        // 0x0000010C FS150_DAC5_268
        CanParams[268] = FS150_DAC5_268 = new FS150_DAC5_268_Param();

        // 0x0000010D FS150_DAC6_269
        CanParams[269] = FS150_DAC6_269 = new FS150_DAC6_269_Param();

        // 0x0000010E FS150_DAC7_270
        CanParams[270] = FS150_DAC7_270 = new FS150_DAC7_270_Param();

        // 0x0000010F FS150_DAC8_271
        CanParams[271] = FS150_DAC8_271 = new FS150_DAC8_271_Param();

        // 0x00000110 FS150_DAC9_272
        CanParams[272] = FS150_DAC9_272 = new FS150_DAC9_272_Param();

        // 0x00000111 FS150_DAC10_273
        CanParams[273] = FS150_DAC10_273 = new FS150_DAC10_273_Param();

        // 0x00000112 FS150_DAC11_274
        CanParams[274] = FS150_DAC11_274 = new FS150_DAC11_274_Param();

        // 0x00000113 FS150_DAC12_275
        CanParams[275] = FS150_DAC12_275 = new FS150_DAC12_275_Param();

        // 0x00000114 FS150_DAC13_276
        CanParams[276] = FS150_DAC13_276 = new FS150_DAC13_276_Param();

        // 0x00000115 FS150_DAC14_277
        CanParams[277] = FS150_DAC14_277 = new FS150_DAC14_277_Param();

        // 0x00000116 FS150_ON_OFF_CMD_278
        CanParams[278] = FS150_ON_OFF_CMD_278 = new FS150_ON_OFF_CMD_278_Param();

        // 0x00000117 FS150_DAC15_279
        CanParams[279] = FS150_DAC15_279 = new FS150_DAC15_279_Param();

        // 0x00000048 FS150_DAC16_72
        CanParams[72] = FS150_DAC16_72 = new FS150_DAC16_72_Param();

        // 0x00000119 LSS_CMD_281
        CanParams[281] = LSS_CMD_281 = new LSS_CMD_281_Param();

        // 0x0000011A LSS_REQPARAM_282
        CanParams[282] = LSS_REQPARAM_282 = new LSS_REQPARAM_282_Param();

        // 0x0000011B LSS_REQVERSION_283
        CanParams[283] = LSS_REQVERSION_283 = new LSS_REQVERSION_283_Param();

        // 0x0000011C LSS_DAC_3KV_284
        CanParams[284] = LSS_DAC_3KV_284 = new LSS_DAC_3KV_284_Param();

        // 0x0000011D LSS_DAC_MV1_285
        CanParams[285] = LSS_DAC_MV1_285 = new LSS_DAC_MV1_285_Param();

        // 0x0000011E LSS_DAC_MV2_286
        CanParams[286] = LSS_DAC_MV2_286 = new LSS_DAC_MV2_286_Param();

        // 0x0000011F LSS_DAC_MV3_287
        CanParams[287] = LSS_DAC_MV3_287 = new LSS_DAC_MV3_287_Param();

        // 0x00000120 LSS_DAC_MV4_288
        CanParams[288] = LSS_DAC_MV4_288 = new LSS_DAC_MV4_288_Param();

        // 0x00000121 LSS_DAC_EE_289
        CanParams[289] = LSS_DAC_EE_289 = new LSS_DAC_EE_289_Param();

        // 0x00000122 LSS_DAC_MV10_290
        CanParams[290] = LSS_DAC_MV10_290 = new LSS_DAC_MV10_290_Param();

        // 0x00000123 LSS_DAC_MV11_291
        CanParams[291] = LSS_DAC_MV11_291 = new LSS_DAC_MV11_291_Param();

        // 0x00000124 LSS_DAC_HV4_292
        CanParams[292] = LSS_DAC_HV4_292 = new LSS_DAC_HV4_292_Param();

        // 0x00000125 LSS_DAC_HV2_293
        CanParams[293] = LSS_DAC_HV2_293 = new LSS_DAC_HV2_293_Param();

        // 0x00000126 LSS_DAC_HV3_294
        CanParams[294] = LSS_DAC_HV3_294 = new LSS_DAC_HV3_294_Param();

        // 0x00000127 LSS_ON_HVM_295
        CanParams[295] = LSS_ON_HVM_295 = new LSS_ON_HVM_295_Param();

        // 0x00000128 LSS_POL_HVM_296
        CanParams[296] = LSS_POL_HVM_296 = new LSS_POL_HVM_296_Param();

        // 0x0000012B LSS_ON_MV9_299
        CanParams[299] = LSS_ON_MV9_299 = new LSS_ON_MV9_299_Param();

        // 0x0000012C VGH_MASTER_SET_MODE_300
        CanParams[300] = VGH_MASTER_SET_MODE_300 = new VGH_MASTER_SET_MODE_300_Param();

        // 0x0000012D VGH_MASTER_SET_CMD_301
        CanParams[301] = VGH_MASTER_SET_CMD_301 = new VGH_MASTER_SET_CMD_301_Param();

        // 0x0000012E VGH_MASTER_REQ_302
        CanParams[302] = VGH_MASTER_REQ_302 = new VGH_MASTER_REQ_302_Param();

        // 0x0000012F VGH_VERSION_303
        CanParams[303] = VGH_VERSION_303 = new VGH_VERSION_303_Param();

        // 0x00000130 VGH_SET_TEMP_CH1_304
        CanParams[304] = VGH_SET_TEMP_CH1_304 = new VGH_SET_TEMP_CH1_304_Param();

        // 0x00000131 VGH_SET_TEMP_CH2_305
        CanParams[305] = VGH_SET_TEMP_CH2_305 = new VGH_SET_TEMP_CH2_305_Param();

        // 0x00000132 VGH_SET_TEMP_CH3_306
        CanParams[306] = VGH_SET_TEMP_CH3_306 = new VGH_SET_TEMP_CH3_306_Param();

        // 0x00000133 VGH_SET_TEMP_CH4_307
        CanParams[307] = VGH_SET_TEMP_CH4_307 = new VGH_SET_TEMP_CH4_307_Param();

        // 0x00000134 VGH_SET_TEMP_CH5_308
        CanParams[308] = VGH_SET_TEMP_CH5_308 = new VGH_SET_TEMP_CH5_308_Param();

        // 0x00000135 VGH_SET_GAS_CH1_309
        CanParams[309] = VGH_SET_GAS_CH1_309 = new VGH_SET_GAS_CH1_309_Param();

        // 0x00000136 VGH_SET_GAS_CH2_310
        CanParams[310] = VGH_SET_GAS_CH2_310 = new VGH_SET_GAS_CH2_310_Param();

        // 0x00000137 VGH_SET_GAS_CH3_311
        CanParams[311] = VGH_SET_GAS_CH3_311 = new VGH_SET_GAS_CH3_311_Param();

        // 0x00000138 VGH_SET_GAS_CH4_312
        CanParams[312] = VGH_SET_GAS_CH4_312 = new VGH_SET_GAS_CH4_312_Param();

        // 0x00000139 VGH_SET_PWM_FAN1_313
        CanParams[313] = VGH_SET_PWM_FAN1_313 = new VGH_SET_PWM_FAN1_313_Param();

        // 0x0000013A VGH_SET_PWM_FAN2_314
        CanParams[314] = VGH_SET_PWM_FAN2_314 = new VGH_SET_PWM_FAN2_314_Param();

        // 0x0000013B VGH_SET_PWM_FAN3_315
        CanParams[315] = VGH_SET_PWM_FAN3_315 = new VGH_SET_PWM_FAN3_315_Param();

        // 0x0000013C VGH_SET_PWM_FAN4_316
        CanParams[316] = VGH_SET_PWM_FAN4_316 = new VGH_SET_PWM_FAN4_316_Param();

        // 0x0000013D VGH_SET_PWM_FAN5_317
        CanParams[317] = VGH_SET_PWM_FAN5_317 = new VGH_SET_PWM_FAN5_317_Param();

        // 0x0000013E VGH_SET_PWM_FAN6_318
        CanParams[318] = VGH_SET_PWM_FAN6_318 = new VGH_SET_PWM_FAN6_318_Param();

        // 0x0000013F VGH_SET_POWER_PUMP1_319
        CanParams[319] = VGH_SET_POWER_PUMP1_319 = new VGH_SET_POWER_PUMP1_319_Param();

        // 0x00000140 VGH_SET_POWER_PUMP2_320
        CanParams[320] = VGH_SET_POWER_PUMP2_320 = new VGH_SET_POWER_PUMP2_320_Param();

        // 0x00000141 VGH_SET_VALVES_321
        CanParams[321] = VGH_SET_VALVES_321 = new VGH_SET_VALVES_321_Param();

        // 0x00000142 VGH_SET_PID_CH_TYPE_322
        CanParams[322] = VGH_SET_PID_CH_TYPE_322 = new VGH_SET_PID_CH_TYPE_322_Param();

        // 0x00000143 VGH_SET_PID_PRO_323
        CanParams[323] = VGH_SET_PID_PRO_323 = new VGH_SET_PID_PRO_323_Param();

        // 0x00000144 VGH_SET_PID_INT_324
        CanParams[324] = VGH_SET_PID_INT_324 = new VGH_SET_PID_INT_324_Param();

        // 0x00000145 VGH_SET_PID_DIF_325
        CanParams[325] = VGH_SET_PID_DIF_325 = new VGH_SET_PID_DIF_325_Param();

        // 0x00000151 VGH_SET_TEMP_MAX_CH1_337
        CanParams[337] = VGH_SET_TEMP_MAX_CH1_337 = new VGH_SET_TEMP_MAX_CH1_337_Param();

        // 0x00000152 VGH_SET_TEMP_MAX_CH2_338
        CanParams[338] = VGH_SET_TEMP_MAX_CH2_338 = new VGH_SET_TEMP_MAX_CH2_338_Param();

        // 0x00000153 VGH_SET_TEMP_MAX_CH3_339
        CanParams[339] = VGH_SET_TEMP_MAX_CH3_339 = new VGH_SET_TEMP_MAX_CH3_339_Param();

        // 0x00000154 VGH_SET_TEMP_MAX_CH4_340
        CanParams[340] = VGH_SET_TEMP_MAX_CH4_340 = new VGH_SET_TEMP_MAX_CH4_340_Param();

        // 0x00000155 VGH_SET_TEMP_MAX_CH5_341
        CanParams[341] = VGH_SET_TEMP_MAX_CH5_341 = new VGH_SET_TEMP_MAX_CH5_341_Param();

        // 0x00000156 VGH_IG_VERSION_342
        CanParams[342] = VGH_IG_VERSION_342 = new VGH_IG_VERSION_342_Param();

        // 0x00000157 VGH_SERIAL_343
        CanParams[343] = VGH_SERIAL_343 = new VGH_SERIAL_343_Param();

        // 0x00000158 VGH_IG_SERIAL_344
        CanParams[344] = VGH_IG_SERIAL_344 = new VGH_IG_SERIAL_344_Param();

        // 0x00000159 VGH_SET_MAX_POWER_PUMP1_345
        CanParams[345] = VGH_SET_MAX_POWER_PUMP1_345 = new VGH_SET_MAX_POWER_PUMP1_345_Param();

        // 0x0000015A VGH_SET_MAX_POWER_PUMP2_346
        CanParams[346] = VGH_SET_MAX_POWER_PUMP2_346 = new VGH_SET_MAX_POWER_PUMP2_346_Param();

        // 0x0000015B VGH_SET_MAX_RPM_PUMP1_347
        CanParams[347] = VGH_SET_MAX_RPM_PUMP1_347 = new VGH_SET_MAX_RPM_PUMP1_347_Param();

        // 0x0000015C VGH_SET_MAX_RPM_PUMP2_348
        CanParams[348] = VGH_SET_MAX_RPM_PUMP2_348 = new VGH_SET_MAX_RPM_PUMP2_348_Param();

        // 0x0000015E VGH_SET_THERMOSTAT_TYPE_1_350
        CanParams[350] = VGH_SET_THERMOSTAT_TYPE_1_350 = new VGH_SET_THERMOSTAT_TYPE_1_350_Param();

        // 0x0000015F VGH_SET_THERMOSTAT_TYPE_2_351
        CanParams[351] = VGH_SET_THERMOSTAT_TYPE_2_351 = new VGH_SET_THERMOSTAT_TYPE_2_351_Param();

        // 0x00000160 VGH_SET_THERMOSTAT_TYPE_3_352
        CanParams[352] = VGH_SET_THERMOSTAT_TYPE_3_352 = new VGH_SET_THERMOSTAT_TYPE_3_352_Param();

        // 0x00000161 VGH_SET_THERMOSTAT_TYPE_4_353
        CanParams[353] = VGH_SET_THERMOSTAT_TYPE_4_353 = new VGH_SET_THERMOSTAT_TYPE_4_353_Param();

        // 0x00000162 VGH_SET_THERMOSTAT_TYPE_5_354
        CanParams[354] = VGH_SET_THERMOSTAT_TYPE_5_354 = new VGH_SET_THERMOSTAT_TYPE_5_354_Param();

        // 0x00000163 VGH_SET_GAS_TYPE_1_355
        CanParams[355] = VGH_SET_GAS_TYPE_1_355 = new VGH_SET_GAS_TYPE_1_355_Param();

        // 0x00000164 VGH_SET_GAS_TYPE_2_356
        CanParams[356] = VGH_SET_GAS_TYPE_2_356 = new VGH_SET_GAS_TYPE_2_356_Param();

        // 0x00000165 VGH_SET_GAS_TYPE_3_357
        CanParams[357] = VGH_SET_GAS_TYPE_3_357 = new VGH_SET_GAS_TYPE_3_357_Param();

        // 0x00000166 VGH_SET_GAS_TYPE_4_358
        CanParams[358] = VGH_SET_GAS_TYPE_4_358 = new VGH_SET_GAS_TYPE_4_358_Param();

        // 0x00000190 QG1_PWR_G48V_400
        CanParams[400] = QG1_PWR_G48V_400 = new QG1_PWR_G48V_400_Param();

        // 0x00000191 QG1_PWR_G5V_401
        CanParams[401] = QG1_PWR_G5V_401 = new QG1_PWR_G5V_401_Param();

        // 0x00000192 QG1_PWR_P24V_402
        CanParams[402] = QG1_PWR_P24V_402 = new QG1_PWR_P24V_402_Param();

        // 0x00000193 QG1_RF_DET_403
        CanParams[403] = QG1_RF_DET_403 = new QG1_RF_DET_403_Param();

        // 0x00000194 QG1_RF_SET_404
        CanParams[404] = QG1_RF_SET_404 = new QG1_RF_SET_404_Param();

        // 0x00000195 QG1_RF_DIP_405
        CanParams[405] = QG1_RF_DIP_405 = new QG1_RF_DIP_405_Param();

        // 0x00000196 QG1_GEN_TEMP_406
        CanParams[406] = QG1_GEN_TEMP_406 = new QG1_GEN_TEMP_406_Param();

        // 0x00000197 QG1_GEN_CURR_407
        CanParams[407] = QG1_GEN_CURR_407 = new QG1_GEN_CURR_407_Param();

        // 0x00000198 QG1_VDDANA_408
        CanParams[408] = QG1_VDDANA_408 = new QG1_VDDANA_408_Param();

        // 0x00000199 QG1_DC_SET_409
        CanParams[409] = QG1_DC_SET_409 = new QG1_DC_SET_409_Param();

        // 0x0000019A QG1_DC_PWR_HV_410
        CanParams[410] = QG1_DC_PWR_HV_410 = new QG1_DC_PWR_HV_410_Param();

        // 0x0000019B QG1_DC_LOW_411
        CanParams[411] = QG1_DC_LOW_411 = new QG1_DC_LOW_411_Param();

        // 0x0000019C QG1_DC_HIGH_412
        CanParams[412] = QG1_DC_HIGH_412 = new QG1_DC_HIGH_412_Param();

        // 0x0000019D QG1_PWR_M15V_413
        CanParams[413] = QG1_PWR_M15V_413 = new QG1_PWR_M15V_413_Param();

        // 0x0000019E QG1_PWR_P15V_414
        CanParams[414] = QG1_PWR_P15V_414 = new QG1_PWR_P15V_414_Param();

        // 0x0000019F QG1_PWR_P5V_415
        CanParams[415] = QG1_PWR_P5V_415 = new QG1_PWR_P5V_415_Param();

        // 0x000001A0 QG1_PWR_G21V_416
        CanParams[416] = QG1_PWR_G21V_416 = new QG1_PWR_G21V_416_Param();

        // 0x000001A1 QG1_VDDCORE_417
        CanParams[417] = QG1_VDDCORE_417 = new QG1_VDDCORE_417_Param();

        // 0x000001A2 QG1_VDDIO_418
        CanParams[418] = QG1_VDDIO_418 = new QG1_VDDIO_418_Param();

        // 0x000001A3 QG1_TEMP_419
        CanParams[419] = QG1_TEMP_419 = new QG1_TEMP_419_Param();

        // 0x000001A4 QG1_CHIP_420
        CanParams[420] = QG1_CHIP_420 = new QG1_CHIP_420_Param();

        // 0x000001F4 QG1_SELF_PROG_500
        CanParams[500] = QG1_SELF_PROG_500 = new QG1_SELF_PROG_500_Param();

        // 0x00000226 QG2_PWR_G48V_550
        CanParams[550] = QG2_PWR_G48V_550 = new QG2_PWR_G48V_550_Param();

        // 0x00000227 QG2_PWR_G5V_551
        CanParams[551] = QG2_PWR_G5V_551 = new QG2_PWR_G5V_551_Param();

        // 0x00000228 QG2_PWR_P24V_552
        CanParams[552] = QG2_PWR_P24V_552 = new QG2_PWR_P24V_552_Param();

        // 0x00000229 QG2_RF_DET_553
        CanParams[553] = QG2_RF_DET_553 = new QG2_RF_DET_553_Param();

        // 0x0000022A QG2_RF_SET_554
        CanParams[554] = QG2_RF_SET_554 = new QG2_RF_SET_554_Param();

        // 0x0000022B QG2_RF_DIP_555
        CanParams[555] = QG2_RF_DIP_555 = new QG2_RF_DIP_555_Param();

        // 0x0000022C QG2_GEN_TEMP_556
        CanParams[556] = QG2_GEN_TEMP_556 = new QG2_GEN_TEMP_556_Param();

        // 0x0000022D QG2_GEN_CURR_557
        CanParams[557] = QG2_GEN_CURR_557 = new QG2_GEN_CURR_557_Param();

        // 0x0000022E QG2_VDDANA_558
        CanParams[558] = QG2_VDDANA_558 = new QG2_VDDANA_558_Param();

        // 0x0000022F QG2_DC_SET_559
        CanParams[559] = QG2_DC_SET_559 = new QG2_DC_SET_559_Param();

        // 0x00000230 QG2_DC_PWR_HV_560
        CanParams[560] = QG2_DC_PWR_HV_560 = new QG2_DC_PWR_HV_560_Param();

        // 0x00000231 QG2_DC_LOW_561
        CanParams[561] = QG2_DC_LOW_561 = new QG2_DC_LOW_561_Param();

        // 0x00000232 QG2_DC_HIGH_562
        CanParams[562] = QG2_DC_HIGH_562 = new QG2_DC_HIGH_562_Param();

        // 0x00000233 QG2_PWR_M15V_563
        CanParams[563] = QG2_PWR_M15V_563 = new QG2_PWR_M15V_563_Param();

        // 0x00000234 QG2_PWR_P15V_564
        CanParams[564] = QG2_PWR_P15V_564 = new QG2_PWR_P15V_564_Param();

        // 0x00000235 QG2_PWR_P5V_565
        CanParams[565] = QG2_PWR_P5V_565 = new QG2_PWR_P5V_565_Param();

        // 0x00000236 QG2_PWR_G21V_566
        CanParams[566] = QG2_PWR_G21V_566 = new QG2_PWR_G21V_566_Param();

        // 0x00000237 QG2_VDDCORE_567
        CanParams[567] = QG2_VDDCORE_567 = new QG2_VDDCORE_567_Param();

        // 0x00000238 QG2_VDDIO_568
        CanParams[568] = QG2_VDDIO_568 = new QG2_VDDIO_568_Param();

        // 0x00000239 QG2_TEMP_569
        CanParams[569] = QG2_TEMP_569 = new QG2_TEMP_569_Param();

        // 0x0000023A QG2_CHIP_570
        CanParams[570] = QG2_CHIP_570 = new QG2_CHIP_570_Param();

        // 0x00000258 QG2_SELF_PROG_600
        CanParams[600] = QG2_SELF_PROG_600 = new QG2_SELF_PROG_600_Param();

        // 0x00000352 FCTRL_EE_850
        CanParams[850] = FCTRL_EE_850 = new FCTRL_EE_850_Param();

        // 0x00000353 FCTRL_ECURR_851
        CanParams[851] = FCTRL_ECURR_851 = new FCTRL_ECURR_851_Param();

        // 0x00000354 FCTRL_FILDUTY_852
        CanParams[852] = FCTRL_FILDUTY_852 = new FCTRL_FILDUTY_852_Param();

        // 0x00000355 FCTRL_STATE_FIL_853
        CanParams[853] = FCTRL_STATE_FIL_853 = new FCTRL_STATE_FIL_853_Param();

        // 0x00000356 FCTRL_ADC5V_854
        CanParams[854] = FCTRL_ADC5V_854 = new FCTRL_ADC5V_854_Param();

        // 0x00000357 FCTRL_ADC15V_855
        CanParams[855] = FCTRL_ADC15V_855 = new FCTRL_ADC15V_855_Param();

        // 0x00000358 FCTRL_ADC24V_856
        CanParams[856] = FCTRL_ADC24V_856 = new FCTRL_ADC24V_856_Param();

        // 0x00000359 FCTRL_ADCN15V_857
        CanParams[857] = FCTRL_ADCN15V_857 = new FCTRL_ADCN15V_857_Param();

        // 0x0000035A FCTRL_TEMPSAMC_858
        CanParams[858] = FCTRL_TEMPSAMC_858 = new FCTRL_TEMPSAMC_858_Param();

        // 0x0000035B FCTRL_TIME_FIL_ON_859
        CanParams[859] = FCTRL_TIME_FIL_ON_859 = new FCTRL_TIME_FIL_ON_859_Param();

        // 0x0000035C FCTRL_SERIAL_NUM_860
        CanParams[860] = FCTRL_SERIAL_NUM_860 = new FCTRL_SERIAL_NUM_860_Param();

        // 0x0000035D FCTRL_VERSION_NUM_861
        CanParams[861] = FCTRL_VERSION_NUM_861 = new FCTRL_VERSION_NUM_861_Param();

        // 0x00000384 FCTRL_BOOTLOADER_900
        CanParams[900] = FCTRL_BOOTLOADER_900 = new FCTRL_BOOTLOADER_900_Param();

        // 0x00000514 FS150_ADC1_1300
        CanParams[1300] = FS150_ADC1_1300 = new FS150_ADC1_1300_Param();

        // 0x00000515 FS150_ADC2_1301
        CanParams[1301] = FS150_ADC2_1301 = new FS150_ADC2_1301_Param();

        // 0x00000516 FS150_ADC3_1302
        CanParams[1302] = FS150_ADC3_1302 = new FS150_ADC3_1302_Param();

        // 0x00000517 FS150_ADC4_1303
        CanParams[1303] = FS150_ADC4_1303 = new FS150_ADC4_1303_Param();

        // 0x00000518 FS150_ADC5_1304
        CanParams[1304] = FS150_ADC5_1304 = new FS150_ADC5_1304_Param();

        // 0x00000519 FS150_ADC6_1305
        CanParams[1305] = FS150_ADC6_1305 = new FS150_ADC6_1305_Param();

        // 0x0000051A FS150_ADC7_1306
        CanParams[1306] = FS150_ADC7_1306 = new FS150_ADC7_1306_Param();

        // 0x0000051B FS150_ADC8_1307
        CanParams[1307] = FS150_ADC8_1307 = new FS150_ADC8_1307_Param();

        // 0x0000051C FS150_ADC9_1308
        CanParams[1308] = FS150_ADC9_1308 = new FS150_ADC9_1308_Param();

        // 0x0000051D FS150_ADC10_1309
        CanParams[1309] = FS150_ADC10_1309 = new FS150_ADC10_1309_Param();

        // 0x0000051E FS150_ADC11_1310
        CanParams[1310] = FS150_ADC11_1310 = new FS150_ADC11_1310_Param();

        // 0x0000051F FS150_ADC12_1311
        CanParams[1311] = FS150_ADC12_1311 = new FS150_ADC12_1311_Param();

        // 0x00000520 FS150_ADC13_1312
        CanParams[1312] = FS150_ADC13_1312 = new FS150_ADC13_1312_Param();

        // 0x00000521 FS150_ADC150V_1313
        CanParams[1313] = FS150_ADC150V_1313 = new FS150_ADC150V_1313_Param();

        // 0x00000522 FS150_ADCN150V_1314
        CanParams[1314] = FS150_ADCN150V_1314 = new FS150_ADCN150V_1314_Param();

        // 0x00000527 FS150_TEMPSAMC_1319
        CanParams[1319] = FS150_TEMPSAMC_1319 = new FS150_TEMPSAMC_1319_Param();

        // 0x00000528 FS150_STATUS_DAC_1320
        CanParams[1320] = FS150_STATUS_DAC_1320 = new FS150_STATUS_DAC_1320_Param();

        // 0x00000529 FS150_TEST_SET_Number_1321
        CanParams[1321] = FS150_TEST_SET_Number_1321 = new FS150_TEST_SET_Number_1321_Param();

        // 0x0000052A FS150_TEST_SET_BeginValue_1322
        CanParams[1322] = FS150_TEST_SET_BeginValue_1322 = new FS150_TEST_SET_BeginValue_1322_Param();

        // 0x0000052B FS150_TEST_SET_EndValue_1323
        CanParams[1323] = FS150_TEST_SET_EndValue_1323 = new FS150_TEST_SET_EndValue_1323_Param();

        // 0x0000052C FS150_TEST_SET_CountOfPoints_1324
        CanParams[1324] = FS150_TEST_SET_CountOfPoints_1324 = new FS150_TEST_SET_CountOfPoints_1324_Param();

        // 0x0000052D FS150_ADC14_1325
        CanParams[1325] = FS150_ADC14_1325 = new FS150_ADC14_1325_Param();

        // 0x0000052E FS150_ADC15_1326
        CanParams[1326] = FS150_ADC15_1326 = new FS150_ADC15_1326_Param();

        // 0x0000052F FS150_ADC16_1327
        CanParams[1327] = FS150_ADC16_1327 = new FS150_ADC16_1327_Param();

        // 0x00000530 FS150_SERIAL_NUM_1328
        CanParams[1328] = FS150_SERIAL_NUM_1328 = new FS150_SERIAL_NUM_1328_Param();

        // 0x00000531 FS150_VERSION_NUM_1329
        CanParams[1329] = FS150_VERSION_NUM_1329 = new FS150_VERSION_NUM_1329_Param();

        // 0x00000532 FS150_DEVICE_TYPE_1330
        CanParams[1330] = FS150_DEVICE_TYPE_1330 = new FS150_DEVICE_TYPE_1330_Param();

        // 0x00000533 FS150_DAC_INFO_1331
        CanParams[1331] = FS150_DAC_INFO_1331 = new FS150_DAC_INFO_1331_Param();

        // 0x00000578 FS150_BOOTLOADER_1400
        CanParams[1400] = FS150_BOOTLOADER_1400 = new FS150_BOOTLOADER_1400_Param();

        // 0x000005AA LSS_ADC_MV9_1450
        CanParams[1450] = LSS_ADC_MV9_1450 = new LSS_ADC_MV9_1450_Param();

        // 0x000005AB LSS_ADC_MV1_1451
        CanParams[1451] = LSS_ADC_MV1_1451 = new LSS_ADC_MV1_1451_Param();

        // 0x000005AC LSS_ADC_MV2_1452
        CanParams[1452] = LSS_ADC_MV2_1452 = new LSS_ADC_MV2_1452_Param();

        // 0x000005AD LSS_ADC_MV3_1453
        CanParams[1453] = LSS_ADC_MV3_1453 = new LSS_ADC_MV3_1453_Param();

        // 0x000005AE LSS_ADC_MV4_1454
        CanParams[1454] = LSS_ADC_MV4_1454 = new LSS_ADC_MV4_1454_Param();

        // 0x000005AF LSS_ADC_EE_1455
        CanParams[1455] = LSS_ADC_EE_1455 = new LSS_ADC_EE_1455_Param();

        // 0x000005B0 LSS_ADC_MV10_1456
        CanParams[1456] = LSS_ADC_MV10_1456 = new LSS_ADC_MV10_1456_Param();

        // 0x000005B1 LSS_ADC_MV11_1457
        CanParams[1457] = LSS_ADC_MV11_1457 = new LSS_ADC_MV11_1457_Param();

        // 0x000005B2 LSS_ADC_HV1_1458
        CanParams[1458] = LSS_ADC_HV1_1458 = new LSS_ADC_HV1_1458_Param();

        // 0x000005B3 LSS_ADC_HV2_1459
        CanParams[1459] = LSS_ADC_HV2_1459 = new LSS_ADC_HV2_1459_Param();

        // 0x000005B4 LSS_ADC_HV3_1460
        CanParams[1460] = LSS_ADC_HV3_1460 = new LSS_ADC_HV3_1460_Param();

        // 0x000005B5 LSS_ADC_HV4_1461
        CanParams[1461] = LSS_ADC_HV4_1461 = new LSS_ADC_HV4_1461_Param();

        // 0x000005B6 LSS_ADC_3KV_1462
        CanParams[1462] = LSS_ADC_3KV_1462 = new LSS_ADC_3KV_1462_Param();

        // 0x000005B7 LSS_ADC_10KV_1463
        CanParams[1463] = LSS_ADC_10KV_1463 = new LSS_ADC_10KV_1463_Param();

        // 0x000005B8 LSS_ADCI_HV1_1464
        CanParams[1464] = LSS_ADCI_HV1_1464 = new LSS_ADCI_HV1_1464_Param();

        // 0x000005B9 LSS_ADCI_HV2_1465
        CanParams[1465] = LSS_ADCI_HV2_1465 = new LSS_ADCI_HV2_1465_Param();

        // 0x000005BA LSS_ADCI_HV3_1466
        CanParams[1466] = LSS_ADCI_HV3_1466 = new LSS_ADCI_HV3_1466_Param();

        // 0x000005BB LSS_ADCI_HV4_1467
        CanParams[1467] = LSS_ADCI_HV4_1467 = new LSS_ADCI_HV4_1467_Param();

        // 0x000005BC LSS_ADCI_3KV_1468
        CanParams[1468] = LSS_ADCI_3KV_1468 = new LSS_ADCI_3KV_1468_Param();

        // 0x000005BD LSS_ADCI_10KV_1469
        CanParams[1469] = LSS_ADCI_10KV_1469 = new LSS_ADCI_10KV_1469_Param();

        // 0x000005BE LSS_P300V_1470
        CanParams[1470] = LSS_P300V_1470 = new LSS_P300V_1470_Param();

        // 0x000005BF LSS_N300V_1471
        CanParams[1471] = LSS_N300V_1471 = new LSS_N300V_1471_Param();

        // 0x000005C0 LSS_SERIAL_NUM_1472
        CanParams[1472] = LSS_SERIAL_NUM_1472 = new LSS_SERIAL_NUM_1472_Param();

        // 0x000005C1 LSS_VERSION_NUM_1473
        CanParams[1473] = LSS_VERSION_NUM_1473 = new LSS_VERSION_NUM_1473_Param();

        // 0x000005C7 LSS_DEVICE_TYPE_1479
        CanParams[1479] = LSS_DEVICE_TYPE_1479 = new LSS_DEVICE_TYPE_1479_Param();

        // 0x000005DC LSS_BOOTLOADER_1500
        CanParams[1500] = LSS_BOOTLOADER_1500 = new LSS_BOOTLOADER_1500_Param();

        // 0x000005DD LSS_TEST_SET_Number_1501
        CanParams[1501] = LSS_TEST_SET_Number_1501 = new LSS_TEST_SET_Number_1501_Param();

        // 0x000005DE LSS_TEST_SET_BeginValue_1502
        CanParams[1502] = LSS_TEST_SET_BeginValue_1502 = new LSS_TEST_SET_BeginValue_1502_Param();

        // 0x000005DF LSS_TEST_SET_EndValue_1503
        CanParams[1503] = LSS_TEST_SET_EndValue_1503 = new LSS_TEST_SET_EndValue_1503_Param();

        // 0x000005E0 LSS_TEST_SET_CountOfPoints_1504
        CanParams[1504] = LSS_TEST_SET_CountOfPoints_1504 = new LSS_TEST_SET_CountOfPoints_1504_Param();

        // 0x00000640 VGH_MEAS_TEMP_CH1_1600
        CanParams[1600] = VGH_MEAS_TEMP_CH1_1600 = new VGH_MEAS_TEMP_CH1_1600_Param();

        // 0x00000641 VGH_MEAS_TEMP_CH2_1601
        CanParams[1601] = VGH_MEAS_TEMP_CH2_1601 = new VGH_MEAS_TEMP_CH2_1601_Param();

        // 0x00000642 VGH_MEAS_TEMP_CH3_1602
        CanParams[1602] = VGH_MEAS_TEMP_CH3_1602 = new VGH_MEAS_TEMP_CH3_1602_Param();

        // 0x00000643 VGH_MEAS_TEMP_CH4_1603
        CanParams[1603] = VGH_MEAS_TEMP_CH4_1603 = new VGH_MEAS_TEMP_CH4_1603_Param();

        // 0x00000644 VGH_MEAS_TEMP_CH5_1604
        CanParams[1604] = VGH_MEAS_TEMP_CH5_1604 = new VGH_MEAS_TEMP_CH5_1604_Param();

        // 0x00000645 VGH_HEAT_PWM_CH1_1605
        CanParams[1605] = VGH_HEAT_PWM_CH1_1605 = new VGH_HEAT_PWM_CH1_1605_Param();

        // 0x00000646 VGH_HEAT_PWM_CH2_1606
        CanParams[1606] = VGH_HEAT_PWM_CH2_1606 = new VGH_HEAT_PWM_CH2_1606_Param();

        // 0x00000647 VGH_HEAT_PWM_CH3_1607
        CanParams[1607] = VGH_HEAT_PWM_CH3_1607 = new VGH_HEAT_PWM_CH3_1607_Param();

        // 0x00000648 VGH_HEAT_PWM_CH4_1608
        CanParams[1608] = VGH_HEAT_PWM_CH4_1608 = new VGH_HEAT_PWM_CH4_1608_Param();

        // 0x00000649 VGH_HEAT_PWM_CH5_1609
        CanParams[1609] = VGH_HEAT_PWM_CH5_1609 = new VGH_HEAT_PWM_CH5_1609_Param();

        // 0x0000064A VGH_MEAS_GAS_CH1_1610
        CanParams[1610] = VGH_MEAS_GAS_CH1_1610 = new VGH_MEAS_GAS_CH1_1610_Param();

        // 0x0000064B VGH_MEAS_GAS_CH2_1611
        CanParams[1611] = VGH_MEAS_GAS_CH2_1611 = new VGH_MEAS_GAS_CH2_1611_Param();

        // 0x0000064C VGH_MEAS_GAS_CH3_1612
        CanParams[1612] = VGH_MEAS_GAS_CH3_1612 = new VGH_MEAS_GAS_CH3_1612_Param();

        // 0x0000064D VGH_MEAS_GAS_CH4_1613
        CanParams[1613] = VGH_MEAS_GAS_CH4_1613 = new VGH_MEAS_GAS_CH4_1613_Param();

        // 0x0000064E VGH_TACH_FAN1_1614
        CanParams[1614] = VGH_TACH_FAN1_1614 = new VGH_TACH_FAN1_1614_Param();

        // 0x0000064F VGH_TACH_FAN2_1615
        CanParams[1615] = VGH_TACH_FAN2_1615 = new VGH_TACH_FAN2_1615_Param();

        // 0x00000650 VGH_TACH_FAN3_1616
        CanParams[1616] = VGH_TACH_FAN3_1616 = new VGH_TACH_FAN3_1616_Param();

        // 0x00000651 VGH_TACH_FAN4_1617
        CanParams[1617] = VGH_TACH_FAN4_1617 = new VGH_TACH_FAN4_1617_Param();

        // 0x00000652 VGH_TACH_FAN5_1618
        CanParams[1618] = VGH_TACH_FAN5_1618 = new VGH_TACH_FAN5_1618_Param();

        // 0x00000653 VGH_TACH_FAN6_1619
        CanParams[1619] = VGH_TACH_FAN6_1619 = new VGH_TACH_FAN6_1619_Param();

        // 0x00000654 VGH_VALVES_READ_WRITE_1620
        CanParams[1620] = VGH_VALVES_READ_WRITE_1620 = new VGH_VALVES_READ_WRITE_1620_Param();

        // 0x00000655 VGH_PUMP1_SPD_1621
        CanParams[1621] = VGH_PUMP1_SPD_1621 = new VGH_PUMP1_SPD_1621_Param();

        // 0x00000656 VGH_PUMP1_VOLTAGE_1622
        CanParams[1622] = VGH_PUMP1_VOLTAGE_1622 = new VGH_PUMP1_VOLTAGE_1622_Param();

        // 0x00000657 VGH_PUMP1_CURRENT_1623
        CanParams[1623] = VGH_PUMP1_CURRENT_1623 = new VGH_PUMP1_CURRENT_1623_Param();

        // 0x00000658 VGH_PUMP1_POWER_1624
        CanParams[1624] = VGH_PUMP1_POWER_1624 = new VGH_PUMP1_POWER_1624_Param();

        // 0x00000659 VGH_PUMP1_STATUS_1625
        CanParams[1625] = VGH_PUMP1_STATUS_1625 = new VGH_PUMP1_STATUS_1625_Param();

        // 0x0000065A VGH_PUMP1_TEMPMOTOR_1626
        CanParams[1626] = VGH_PUMP1_TEMPMOTOR_1626 = new VGH_PUMP1_TEMPMOTOR_1626_Param();

        // 0x0000065B VGH_PUMP1_TEMPCONTR_1627
        CanParams[1627] = VGH_PUMP1_TEMPCONTR_1627 = new VGH_PUMP1_TEMPCONTR_1627_Param();

        // 0x0000065C VGH_PUMP2_SPD_1628
        CanParams[1628] = VGH_PUMP2_SPD_1628 = new VGH_PUMP2_SPD_1628_Param();

        // 0x0000065D VGH_PUMP2_VOLTAGE_1629
        CanParams[1629] = VGH_PUMP2_VOLTAGE_1629 = new VGH_PUMP2_VOLTAGE_1629_Param();

        // 0x0000065E VGH_PUMP2_CURRENT_1630
        CanParams[1630] = VGH_PUMP2_CURRENT_1630 = new VGH_PUMP2_CURRENT_1630_Param();

        // 0x0000065F VGH_PUMP2_POWER_1631
        CanParams[1631] = VGH_PUMP2_POWER_1631 = new VGH_PUMP2_POWER_1631_Param();

        // 0x00000660 VGH_PUMP2_STATUS_1632
        CanParams[1632] = VGH_PUMP2_STATUS_1632 = new VGH_PUMP2_STATUS_1632_Param();

        // 0x00000661 VGH_PUMP2_TEMPMOTOR_1633
        CanParams[1633] = VGH_PUMP2_TEMPMOTOR_1633 = new VGH_PUMP2_TEMPMOTOR_1633_Param();

        // 0x00000662 VGH_PUMP2_TEMPCONTR_1634
        CanParams[1634] = VGH_PUMP2_TEMPCONTR_1634 = new VGH_PUMP2_TEMPCONTR_1634_Param();

        // 0x00000663 VGH_VAC_CG1_1635
        CanParams[1635] = VGH_VAC_CG1_1635 = new VGH_VAC_CG1_1635_Param();

        // 0x00000664 VGH_VAC_CG2_1636
        CanParams[1636] = VGH_VAC_CG2_1636 = new VGH_VAC_CG2_1636_Param();

        // 0x00000665 VGH_VAC_VOLTCG1_1637
        CanParams[1637] = VGH_VAC_VOLTCG1_1637 = new VGH_VAC_VOLTCG1_1637_Param();

        // 0x00000666 VGH_VAC_VOLTCG2_1638
        CanParams[1638] = VGH_VAC_VOLTCG2_1638 = new VGH_VAC_VOLTCG2_1638_Param();

        // 0x00000667 VGH_VAC_IG_1639
        CanParams[1639] = VGH_VAC_IG_1639 = new VGH_VAC_IG_1639_Param();

        // 0x00000668 VGH_DIAG_VOLT25VR_1640
        CanParams[1640] = VGH_DIAG_VOLT25VR_1640 = new VGH_DIAG_VOLT25VR_1640_Param();

        // 0x00000669 VGH_DIAG_VOLT33V_1641
        CanParams[1641] = VGH_DIAG_VOLT33V_1641 = new VGH_DIAG_VOLT33V_1641_Param();

        // 0x0000066A VGH_DIAG_VOLT5V_1642
        CanParams[1642] = VGH_DIAG_VOLT5V_1642 = new VGH_DIAG_VOLT5V_1642_Param();

        // 0x0000066B VGH_DIAG_VOLT5VR_1643
        CanParams[1643] = VGH_DIAG_VOLT5VR_1643 = new VGH_DIAG_VOLT5VR_1643_Param();

        // 0x0000066C VGH_DIAG_VOLT52V_1644
        CanParams[1644] = VGH_DIAG_VOLT52V_1644 = new VGH_DIAG_VOLT52V_1644_Param();

        // 0x0000066D VGH_DIAG_VOLT12V_1645
        CanParams[1645] = VGH_DIAG_VOLT12V_1645 = new VGH_DIAG_VOLT12V_1645_Param();

        // 0x0000066E VGH_DIAG_VOLT241V_1646
        CanParams[1646] = VGH_DIAG_VOLT241V_1646 = new VGH_DIAG_VOLT241V_1646_Param();

        // 0x0000066F VGH_DIAG_VOLT242V_1647
        CanParams[1647] = VGH_DIAG_VOLT242V_1647 = new VGH_DIAG_VOLT242V_1647_Param();

        // 0x00000670 VGH_DIAG_TEMPADC_1648
        CanParams[1648] = VGH_DIAG_TEMPADC_1648 = new VGH_DIAG_TEMPADC_1648_Param();

        // 0x00000671 VGH_DIAG_TEMP_PS_1649
        CanParams[1649] = VGH_DIAG_TEMP_PS_1649 = new VGH_DIAG_TEMP_PS_1649_Param();

        // 0x00000672 VGH_MASTER_REQ_PUMPSERVICE_1650
        CanParams[1650] = VGH_MASTER_REQ_PUMPSERVICE_1650 = new VGH_MASTER_REQ_PUMPSERVICE_1650_Param();

        // 0x00000673 VGH_PUMP1_POWERL_1651
        CanParams[1651] = VGH_PUMP1_POWERL_1651 = new VGH_PUMP1_POWERL_1651_Param();

        // 0x00000674 VGH_PUMP1_PUMP_CYCLES_1652
        CanParams[1652] = VGH_PUMP1_PUMP_CYCLES_1652 = new VGH_PUMP1_PUMP_CYCLES_1652_Param();

        // 0x00000675 VGH_PUMP1_CONT_RUNTIME_1653
        CanParams[1653] = VGH_PUMP1_CONT_RUNTIME_1653 = new VGH_PUMP1_CONT_RUNTIME_1653_Param();

        // 0x00000676 VGH_PUMP1_PUMP_RUNTIME_1654
        CanParams[1654] = VGH_PUMP1_PUMP_RUNTIME_1654 = new VGH_PUMP1_PUMP_RUNTIME_1654_Param();

        // 0x00000677 VGH_PUMP1_BEARING_RUNTIME_1655
        CanParams[1655] = VGH_PUMP1_BEARING_RUNTIME_1655 = new VGH_PUMP1_BEARING_RUNTIME_1655_Param();

        // 0x00000678 VGH_PUMP1_OIL_RUNTIME_1656
        CanParams[1656] = VGH_PUMP1_OIL_RUNTIME_1656 = new VGH_PUMP1_OIL_RUNTIME_1656_Param();

        // 0x00000679 VGH_PUMP2_PUMP_CYCLES_1657
        CanParams[1657] = VGH_PUMP2_PUMP_CYCLES_1657 = new VGH_PUMP2_PUMP_CYCLES_1657_Param();

        // 0x0000067A VGH_PUMP2_CONT_RUNTIME_1658
        CanParams[1658] = VGH_PUMP2_CONT_RUNTIME_1658 = new VGH_PUMP2_CONT_RUNTIME_1658_Param();

        // 0x0000067B VGH_PUMP2_PUMP_RUNTIME_1659
        CanParams[1659] = VGH_PUMP2_PUMP_RUNTIME_1659 = new VGH_PUMP2_PUMP_RUNTIME_1659_Param();

        // 0x0000067C VGH_PUMP2_BEARING_RUNTIME_1660
        CanParams[1660] = VGH_PUMP2_BEARING_RUNTIME_1660 = new VGH_PUMP2_BEARING_RUNTIME_1660_Param();

        // 0x0000067D VGH_PUMP2_OIL_RUNTIME_1661
        CanParams[1661] = VGH_PUMP2_OIL_RUNTIME_1661 = new VGH_PUMP2_OIL_RUNTIME_1661_Param();

        // 0x0000067E VGH_PUMP2_POWERL_1662
        CanParams[1662] = VGH_PUMP2_POWERL_1662 = new VGH_PUMP2_POWERL_1662_Param();

        // 0x0000067F VGH_PUMP2_CONT_RUNTIME_1663
        CanParams[1663] = VGH_PUMP2_CONT_RUNTIME_1663 = new VGH_PUMP2_CONT_RUNTIME_1663_Param();

        // 0x00000680 VGH_PUMP2_CONT_RUNTIMEDUE_1664
        CanParams[1664] = VGH_PUMP2_CONT_RUNTIMEDUE_1664 = new VGH_PUMP2_CONT_RUNTIMEDUE_1664_Param();

        // 0x00000681 VGH_PUMP2_PUMP_RUNTIME_1665
        CanParams[1665] = VGH_PUMP2_PUMP_RUNTIME_1665 = new VGH_PUMP2_PUMP_RUNTIME_1665_Param();

        // 0x00000682 VGH_PUMP2_PUMP_RUNTIMEDUE_1666
        CanParams[1666] = VGH_PUMP2_PUMP_RUNTIMEDUE_1666 = new VGH_PUMP2_PUMP_RUNTIMEDUE_1666_Param();

        // 0x00000683 VGH_PUMP2_PUMP_CYCLES_1667
        CanParams[1667] = VGH_PUMP2_PUMP_CYCLES_1667 = new VGH_PUMP2_PUMP_CYCLES_1667_Param();

        // 0x00000684 VGH_PUMP2_PUMP_CYCLESDUE_1668
        CanParams[1668] = VGH_PUMP2_PUMP_CYCLESDUE_1668 = new VGH_PUMP2_PUMP_CYCLESDUE_1668_Param();

        // 0x00000685 VGH_PUMP2_BEARING_RUNTIME_1669
        CanParams[1669] = VGH_PUMP2_BEARING_RUNTIME_1669 = new VGH_PUMP2_BEARING_RUNTIME_1669_Param();

        // 0x00000686 VGH_PUMP2_BEARING_RUNTIMEDUE_1670
        CanParams[1670] = VGH_PUMP2_BEARING_RUNTIMEDUE_1670 = new VGH_PUMP2_BEARING_RUNTIMEDUE_1670_Param();

        // 0x00000687 VGH_PUMP2_OIL_RUNTIME_1671
        CanParams[1671] = VGH_PUMP2_OIL_RUNTIME_1671 = new VGH_PUMP2_OIL_RUNTIME_1671_Param();

        // 0x00000688 VGH_PUMP2_OIL_RUNTIMEDUE_1672
        CanParams[1672] = VGH_PUMP2_OIL_RUNTIMEDUE_1672 = new VGH_PUMP2_OIL_RUNTIMEDUE_1672_Param();

        // 0x00000690 VGH_SWITCH_ON_GLOBAL_1680
        CanParams[1680] = VGH_SWITCH_ON_GLOBAL_1680 = new VGH_SWITCH_ON_GLOBAL_1680_Param();

        // 0x00000691 VGH_ALL_TIME_1681
        CanParams[1681] = VGH_ALL_TIME_1681 = new VGH_ALL_TIME_1681_Param();

        // 0x00000692 VGH_SWITCH_ON_WORK_1682
        CanParams[1682] = VGH_SWITCH_ON_WORK_1682 = new VGH_SWITCH_ON_WORK_1682_Param();

        // 0x00000693 VGH_WORK_TIME_1683
        CanParams[1683] = VGH_WORK_TIME_1683 = new VGH_WORK_TIME_1683_Param();

        // 0x00000694 VGH_TMP1_STARTS_1684
        CanParams[1684] = VGH_TMP1_STARTS_1684 = new VGH_TMP1_STARTS_1684_Param();

        // 0x00000695 VGH_TMP1_TIME_1685
        CanParams[1685] = VGH_TMP1_TIME_1685 = new VGH_TMP1_TIME_1685_Param();

        // 0x00000696 VGH_TMP1_OIL_1686
        CanParams[1686] = VGH_TMP1_OIL_1686 = new VGH_TMP1_OIL_1686_Param();

        // 0x00000697 VGH_TMP1_BEARING_1687
        CanParams[1687] = VGH_TMP1_BEARING_1687 = new VGH_TMP1_BEARING_1687_Param();

        // 0x00000698 VGH_TMP2_STARTS_1688
        CanParams[1688] = VGH_TMP2_STARTS_1688 = new VGH_TMP2_STARTS_1688_Param();

        // 0x00000699 VGH_TMP2_TIME_1689
        CanParams[1689] = VGH_TMP2_TIME_1689 = new VGH_TMP2_TIME_1689_Param();

        // 0x0000069A VGH_TMP2_OIL_1690
        CanParams[1690] = VGH_TMP2_OIL_1690 = new VGH_TMP2_OIL_1690_Param();

        // 0x0000069B VGH_TMP2_BEARING_1691
        CanParams[1691] = VGH_TMP2_BEARING_1691 = new VGH_TMP2_BEARING_1691_Param();

        // 0x0000069C VGH_FVP_STARTS_1692
        CanParams[1692] = VGH_FVP_STARTS_1692 = new VGH_FVP_STARTS_1692_Param();

        // 0x0000069D VGH_FVP_TIME_1693
        CanParams[1693] = VGH_FVP_TIME_1693 = new VGH_FVP_TIME_1693_Param();

        // 0x0000069E VGH_FVP_OIL_1694
        CanParams[1694] = VGH_FVP_OIL_1694 = new VGH_FVP_OIL_1694_Param();

        // 0x0000069F VGH_FVP_BEARING_1695
        CanParams[1695] = VGH_FVP_BEARING_1695 = new VGH_FVP_BEARING_1695_Param();

        // 0x000006A4 VGH_BootIDgoto9_1700
        CanParams[1700] = VGH_BootIDgoto9_1700 = new VGH_BootIDgoto9_1700_Param();

        // 0x00000708 POWER_MASTER_REQ_SET_1800
        CanParams[1800] = POWER_MASTER_REQ_SET_1800 = new POWER_MASTER_REQ_SET_1800_Param();

        // 0x00000709 POWER_VVERSION_1801
        CanParams[1801] = POWER_VVERSION_1801 = new POWER_VVERSION_1801_Param();

        // 0x0000070A POWER_PS_STATE_1802
        CanParams[1802] = POWER_PS_STATE_1802 = new POWER_PS_STATE_1802_Param();

        // 0x0000070B POWER_33VSB_1803
        CanParams[1803] = POWER_33VSB_1803 = new POWER_33VSB_1803_Param();

        // 0x0000070C POWER_5VSB_1804
        CanParams[1804] = POWER_5VSB_1804 = new POWER_5VSB_1804_Param();

        // 0x0000070D POWER_5V_1805
        CanParams[1805] = POWER_5V_1805 = new POWER_5V_1805_Param();

        // 0x0000070E POWER_12V_1806
        CanParams[1806] = POWER_12V_1806 = new POWER_12V_1806_Param();

        // 0x0000070F POWER_15V_1807
        CanParams[1807] = POWER_15V_1807 = new POWER_15V_1807_Param();

        // 0x00000710 POWER_15VN_1808
        CanParams[1808] = POWER_15VN_1808 = new POWER_15VN_1808_Param();

        // 0x00000711 POWER_24V_1809
        CanParams[1809] = POWER_24V_1809 = new POWER_24V_1809_Param();

        // 0x00000712 POWER_48V_1810
        CanParams[1810] = POWER_48V_1810 = new POWER_48V_1810_Param();

        // 0x00000713 POWER_BUTTON_1811
        CanParams[1811] = POWER_BUTTON_1811 = new POWER_BUTTON_1811_Param();
    }
}
