/*
 * Declares the parameter objects of the internal CanParameters class as read-only properties, one
 * per parameter, each with its own dedicated _Param type so that each can carry members of its
 * own. They are get-only auto-properties, so a value can be assigned only by a constructor or
 * initializer of CanParameters, in any part of this partial class, and the reference cannot be
 * replaced once construction ends. Callers reach each parameter by its full property name.
 */
using System.Text.Json;

namespace Rennodex.Panel.Msd;

internal partial class CanParameters
{
    /// <summary>
    /// The VGH_ properties are listed in ascending order of their numeric suffix, from 1601 through
    /// 1700. The order of declaration has no effect on access by name, so inserting a new property
    /// anywhere in the list leaves existing callers unaffected.
    /// </summary>
    public VGH_MEAS_TEMP_CH2_1601_Param VGH_MEAS_TEMP_CH2_1601 { get; }
    public VGH_MEAS_TEMP_CH3_1602_Param VGH_MEAS_TEMP_CH3_1602 { get; }
    public VGH_MEAS_TEMP_CH4_1603_Param VGH_MEAS_TEMP_CH4_1603 { get; }
    public VGH_MEAS_TEMP_CH5_1604_Param VGH_MEAS_TEMP_CH5_1604 { get; }
    public VGH_HEAT_PWM_CH1_1605_Param VGH_HEAT_PWM_CH1_1605 { get; }
    public VGH_HEAT_PWM_CH2_1606_Param VGH_HEAT_PWM_CH2_1606 { get; }
    public VGH_HEAT_PWM_CH3_1607_Param VGH_HEAT_PWM_CH3_1607 { get; }
    public VGH_HEAT_PWM_CH4_1608_Param VGH_HEAT_PWM_CH4_1608 { get; }
    public VGH_HEAT_PWM_CH5_1609_Param VGH_HEAT_PWM_CH5_1609 { get; }
    public VGH_MEAS_GAS_CH1_1610_Param VGH_MEAS_GAS_CH1_1610 { get; }
    public VGH_MEAS_GAS_CH2_1611_Param VGH_MEAS_GAS_CH2_1611 { get; }
    public VGH_MEAS_GAS_CH3_1612_Param VGH_MEAS_GAS_CH3_1612 { get; }
    public VGH_MEAS_GAS_CH4_1613_Param VGH_MEAS_GAS_CH4_1613 { get; }
    public VGH_TACH_FAN1_1614_Param VGH_TACH_FAN1_1614 { get; }
    public VGH_TACH_FAN2_1615_Param VGH_TACH_FAN2_1615 { get; }
    public VGH_TACH_FAN3_1616_Param VGH_TACH_FAN3_1616 { get; }
    public VGH_TACH_FAN4_1617_Param VGH_TACH_FAN4_1617 { get; }
    public VGH_TACH_FAN5_1618_Param VGH_TACH_FAN5_1618 { get; }
    public VGH_TACH_FAN6_1619_Param VGH_TACH_FAN6_1619 { get; }
    public VGH_VALVES_READ_WRITE_1620_Param VGH_VALVES_READ_WRITE_1620 { get; }
    public VGH_PUMP1_SPD_1621_Param VGH_PUMP1_SPD_1621 { get; }
    public VGH_PUMP1_VOLTAGE_1622_Param VGH_PUMP1_VOLTAGE_1622 { get; }
    public VGH_PUMP1_CURRENT_1623_Param VGH_PUMP1_CURRENT_1623 { get; }
    public VGH_PUMP1_POWER_1624_Param VGH_PUMP1_POWER_1624 { get; }
    public VGH_PUMP1_STATUS_1625_Param VGH_PUMP1_STATUS_1625 { get; }
    public VGH_PUMP1_TEMPMOTOR_1626_Param VGH_PUMP1_TEMPMOTOR_1626 { get; }
    public VGH_PUMP1_TEMPCONTR_1627_Param VGH_PUMP1_TEMPCONTR_1627 { get; }
    public VGH_PUMP2_SPD_1628_Param VGH_PUMP2_SPD_1628 { get; }
    public VGH_PUMP2_VOLTAGE_1629_Param VGH_PUMP2_VOLTAGE_1629 { get; }
    public VGH_PUMP2_CURRENT_1630_Param VGH_PUMP2_CURRENT_1630 { get; }
    public VGH_PUMP2_POWER_1631_Param VGH_PUMP2_POWER_1631 { get; }
    public VGH_PUMP2_STATUS_1632_Param VGH_PUMP2_STATUS_1632 { get; }
    public VGH_PUMP2_TEMPMOTOR_1633_Param VGH_PUMP2_TEMPMOTOR_1633 { get; }
    public VGH_PUMP2_TEMPCONTR_1634_Param VGH_PUMP2_TEMPCONTR_1634 { get; }
    public VGH_VAC_CG1_1635_Param VGH_VAC_CG1_1635 { get; }
    public VGH_VAC_CG2_1636_Param VGH_VAC_CG2_1636 { get; }
    public VGH_VAC_VOLTCG1_1637_Param VGH_VAC_VOLTCG1_1637 { get; }
    public VGH_VAC_VOLTCG2_1638_Param VGH_VAC_VOLTCG2_1638 { get; }
    public VGH_VAC_IG_1639_Param VGH_VAC_IG_1639 { get; }
    public VGH_DIAG_VOLT25VR_1640_Param VGH_DIAG_VOLT25VR_1640 { get; }
    public VGH_DIAG_VOLT33V_1641_Param VGH_DIAG_VOLT33V_1641 { get; }
    public VGH_DIAG_VOLT5V_1642_Param VGH_DIAG_VOLT5V_1642 { get; }
    public VGH_DIAG_VOLT5VR_1643_Param VGH_DIAG_VOLT5VR_1643 { get; }
    public VGH_DIAG_VOLT52V_1644_Param VGH_DIAG_VOLT52V_1644 { get; }
    public VGH_DIAG_VOLT12V_1645_Param VGH_DIAG_VOLT12V_1645 { get; }
    public VGH_DIAG_VOLT241V_1646_Param VGH_DIAG_VOLT241V_1646 { get; }
    public VGH_DIAG_VOLT242V_1647_Param VGH_DIAG_VOLT242V_1647 { get; }
    public VGH_DIAG_TEMPADC_1648_Param VGH_DIAG_TEMPADC_1648 { get; }
    public VGH_DIAG_TEMP_PS_1649_Param VGH_DIAG_TEMP_PS_1649 { get; }
    /// <summary>
    /// VGH_MASTER_REQ_PUMPSERVICE_1650 is the only VGH_ property whose name has a MASTER_REQ
    /// segment.
    /// </summary>
    public VGH_MASTER_REQ_PUMPSERVICE_1650_Param VGH_MASTER_REQ_PUMPSERVICE_1650 { get; }
    public VGH_PUMP1_POWERL_1651_Param VGH_PUMP1_POWERL_1651 { get; }
    public VGH_PUMP1_PUMP_CYCLES_1652_Param VGH_PUMP1_PUMP_CYCLES_1652 { get; }
    public VGH_PUMP1_CONT_RUNTIME_1653_Param VGH_PUMP1_CONT_RUNTIME_1653 { get; }
    public VGH_PUMP1_PUMP_RUNTIME_1654_Param VGH_PUMP1_PUMP_RUNTIME_1654 { get; }
    public VGH_PUMP1_BEARING_RUNTIME_1655_Param VGH_PUMP1_BEARING_RUNTIME_1655 { get; }
    public VGH_PUMP1_OIL_RUNTIME_1656_Param VGH_PUMP1_OIL_RUNTIME_1656 { get; }
    public VGH_PUMP2_PUMP_CYCLES_1657_Param VGH_PUMP2_PUMP_CYCLES_1657 { get; }
    public VGH_PUMP2_CONT_RUNTIME_1658_Param VGH_PUMP2_CONT_RUNTIME_1658 { get; }
    public VGH_PUMP2_PUMP_RUNTIME_1659_Param VGH_PUMP2_PUMP_RUNTIME_1659 { get; }
    public VGH_PUMP2_BEARING_RUNTIME_1660_Param VGH_PUMP2_BEARING_RUNTIME_1660 { get; }
    public VGH_PUMP2_OIL_RUNTIME_1661_Param VGH_PUMP2_OIL_RUNTIME_1661 { get; }
    public VGH_PUMP2_POWERL_1662_Param VGH_PUMP2_POWERL_1662 { get; }
    /// <summary>
    /// Several PUMP2 names recur with a different suffix: CONT_RUNTIME (1658, 1663), PUMP_RUNTIME
    /// (1659, 1665), PUMP_CYCLES (1657, 1667), BEARING_RUNTIME (1660, 1669) and OIL_RUNTIME (1661,
    /// 1671). In each pair the two entries are separate properties of separate types, and only the
    /// suffix tells them apart, so code that picks one must use the full name including that
    /// number.
    /// </summary>
    public VGH_PUMP2_CONT_RUNTIME_1663_Param VGH_PUMP2_CONT_RUNTIME_1663 { get; }
    /// <summary>
    /// From here to 1672, each PUMP2 counter property is followed by a matching property of the
    /// same name with DUE appended. Such a pair is two independent properties, and nothing in these
    /// declarations ties their values together.
    /// </summary>
    public VGH_PUMP2_CONT_RUNTIMEDUE_1664_Param VGH_PUMP2_CONT_RUNTIMEDUE_1664 { get; }
    public VGH_PUMP2_PUMP_RUNTIME_1665_Param VGH_PUMP2_PUMP_RUNTIME_1665 { get; }
    public VGH_PUMP2_PUMP_RUNTIMEDUE_1666_Param VGH_PUMP2_PUMP_RUNTIMEDUE_1666 { get; }
    public VGH_PUMP2_PUMP_CYCLES_1667_Param VGH_PUMP2_PUMP_CYCLES_1667 { get; }
    public VGH_PUMP2_PUMP_CYCLESDUE_1668_Param VGH_PUMP2_PUMP_CYCLESDUE_1668 { get; }
    public VGH_PUMP2_BEARING_RUNTIME_1669_Param VGH_PUMP2_BEARING_RUNTIME_1669 { get; }
    public VGH_PUMP2_BEARING_RUNTIMEDUE_1670_Param VGH_PUMP2_BEARING_RUNTIMEDUE_1670 { get; }
    public VGH_PUMP2_OIL_RUNTIME_1671_Param VGH_PUMP2_OIL_RUNTIME_1671 { get; }
    public VGH_PUMP2_OIL_RUNTIMEDUE_1672_Param VGH_PUMP2_OIL_RUNTIMEDUE_1672 { get; }
    /// <summary>
    /// The numbering resumes at 1680 after 1672, and from this point the names use a shorter form
    /// such as TMP1_, TMP2_ and FVP_ in place of the PUMP1_ and PUMP2_ form above.
    /// </summary>
    public VGH_SWITCH_ON_GLOBAL_1680_Param VGH_SWITCH_ON_GLOBAL_1680 { get; }
    public VGH_ALL_TIME_1681_Param VGH_ALL_TIME_1681 { get; }
    public VGH_SWITCH_ON_WORK_1682_Param VGH_SWITCH_ON_WORK_1682 { get; }
    public VGH_WORK_TIME_1683_Param VGH_WORK_TIME_1683 { get; }
    public VGH_TMP1_STARTS_1684_Param VGH_TMP1_STARTS_1684 { get; }
    public VGH_TMP1_TIME_1685_Param VGH_TMP1_TIME_1685 { get; }
    public VGH_TMP1_OIL_1686_Param VGH_TMP1_OIL_1686 { get; }
    public VGH_TMP1_BEARING_1687_Param VGH_TMP1_BEARING_1687 { get; }
    public VGH_TMP2_STARTS_1688_Param VGH_TMP2_STARTS_1688 { get; }
    public VGH_TMP2_TIME_1689_Param VGH_TMP2_TIME_1689 { get; }
    public VGH_TMP2_OIL_1690_Param VGH_TMP2_OIL_1690 { get; }
    public VGH_TMP2_BEARING_1691_Param VGH_TMP2_BEARING_1691 { get; }
    public VGH_FVP_STARTS_1692_Param VGH_FVP_STARTS_1692 { get; }
    public VGH_FVP_TIME_1693_Param VGH_FVP_TIME_1693 { get; }
    public VGH_FVP_OIL_1694_Param VGH_FVP_OIL_1694 { get; }
    public VGH_FVP_BEARING_1695_Param VGH_FVP_BEARING_1695 { get; }
    public VGH_BootIDgoto9_1700_Param VGH_BootIDgoto9_1700 { get; }
    /// <summary>
    /// The POWER_ properties form a second group with their own prefix and a separate number range,
    /// 1800 through 1811, declared in ascending order like the VGH_ group.
    /// </summary>
    public POWER_MASTER_REQ_SET_1800_Param POWER_MASTER_REQ_SET_1800 { get; }
    public POWER_VVERSION_1801_Param POWER_VVERSION_1801 { get; }
    public POWER_PS_STATE_1802_Param POWER_PS_STATE_1802 { get; }
    public POWER_33VSB_1803_Param POWER_33VSB_1803 { get; }
    public POWER_5VSB_1804_Param POWER_5VSB_1804 { get; }
    public POWER_5V_1805_Param POWER_5V_1805 { get; }
    public POWER_12V_1806_Param POWER_12V_1806 { get; }
    public POWER_15V_1807_Param POWER_15V_1807 { get; }
    public POWER_15VN_1808_Param POWER_15VN_1808 { get; }
    public POWER_24V_1809_Param POWER_24V_1809 { get; }
    public POWER_48V_1810_Param POWER_48V_1810 { get; }
    public POWER_BUTTON_1811_Param POWER_BUTTON_1811 { get; }
}
