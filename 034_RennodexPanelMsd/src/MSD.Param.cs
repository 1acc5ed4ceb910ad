/*
 * Defines one-byte CAN flag parameters for thermostat channel errors, gas errors, fan errors and
 * vacuum errors, each a subclass of CanFlagsParam1B with a fixed Id from 96 to 103. Every
 * constructor sets the parameter's Name, Id, Description and TransferMode, then builds its
 * CanFlag1B entries and adds them to the inherited Flags collection in ascending bit order. Each
 * flag gets a getter and a setter lambda over the parameter's own Data, so all flags of one
 * parameter share that single Data value and differ only by their Bit. The same flag objects are
 * also exposed through get-only properties for direct access.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
  /// <summary>
  /// Ошибки термостата 1 канала
  /// </summary>
  class VGH_TEMP_ERR_CH1_96_Param : CanFlagsParam1B
  {
    /// <summary>
    /// Builds the channel 1 thermostat error parameter, whose four flags take bits B0 to B3; the
    /// same layout is repeated for channels 2 to 5 with Ids 97 to 100.
    /// </summary>
    public VGH_TEMP_ERR_CH1_96_Param()
    {
      // The Name string is written out by hand to match the class name rather than derived with
      // nameof, so renaming the class leaves this string unchanged.
      Name = "VGH_TEMP_ERR_CH1_96";
      // The Ids in this file run consecutively from 96 to 103, one per class, and no two classes
      // here share one.
      Id = 96;
      Description = "Ошибки термостата 1 канала";
      // Every parameter in this file sets the TxOD transfer mode in its constructor; changing it
      // here affects only this class.
      this.TransferMode = Rennodex.Panel.MSD.Model.TransferMode.TxOD;
      // The lambdas capture this, so the flag reads and writes Data as it is at each call rather
      // than a copy taken at construction; assigning inside the Add call makes the _break property
      // and the list entry the same object.
      Flags.Add(_break = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_break",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B0
      });

      // Every flag here is built with the same Data accessors, so the Bit initializer is the only
      // thing that tells these flag constructions apart.
      Flags.Add(_short = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_short",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B1
      });

      Flags.Add(no_heat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "no_heat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B2
      });

      Flags.Add(overheat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "overheat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B3
      });


    }

    /// <summary>
    /// Get-only auto-properties can only be assigned in the constructor, so these references are
    /// fixed once Flags is built and always point to entries of that list.
    /// </summary>
    public CanFlag1B _break { get; } 
    public CanFlag1B _short { get; } 
    public CanFlag1B no_heat { get; } 
    public CanFlag1B overheat { get; } 


  }

  /// <summary>
  /// Ошибки термостата 2 канала
  /// </summary>
  class VGH_TEMP_ERR_CH2_97_Param : CanFlagsParam1B
  {
    /// <summary>
    /// Same four-flag layout as channel 1, under Id 97 and Name VGH_TEMP_ERR_CH2_97.
    /// </summary>
    public VGH_TEMP_ERR_CH2_97_Param()
    {
      Name = "VGH_TEMP_ERR_CH2_97";
      Id = 97;
      Description = "Ошибки термостата 2 канала";
      this.TransferMode = Rennodex.Panel.MSD.Model.TransferMode.TxOD;
      Flags.Add(_break = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_break",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B0
      });

      Flags.Add(_short = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_short",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B1
      });

      Flags.Add(no_heat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "no_heat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B2
      });

      Flags.Add(overheat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "overheat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B3
      });


    }

    public CanFlag1B _break { get; } 
    public CanFlag1B _short { get; } 
    public CanFlag1B no_heat { get; } 
    public CanFlag1B overheat { get; } 


  }

  /// <summary>
  /// Ошибки термостата 3 канала
  /// </summary>
  class VGH_TEMP_ERR_CH3_98_Param : CanFlagsParam1B
  {
    /// <summary>
    /// Channel 3 variant with Id 98 and the identical bits B0 to B3.
    /// </summary>
    public VGH_TEMP_ERR_CH3_98_Param()
    {
      Name = "VGH_TEMP_ERR_CH3_98";
      Id = 98;
      Description = "Ошибки термостата 3 канала";
      this.TransferMode = Rennodex.Panel.MSD.Model.TransferMode.TxOD;
      Flags.Add(_break = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_break",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B0
      });

      Flags.Add(_short = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_short",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B1
      });

      Flags.Add(no_heat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "no_heat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B2
      });

      Flags.Add(overheat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "overheat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B3
      });


    }

    public CanFlag1B _break { get; } 
    public CanFlag1B _short { get; } 
    public CanFlag1B no_heat { get; } 
    public CanFlag1B overheat { get; } 


  }

  /// <summary>
  /// Ошибки термостата 4 канала
  /// </summary>
  class VGH_TEMP_ERR_CH4_99_Param : CanFlagsParam1B
  {
    /// <summary>
    /// Channel 4 variant with Id 99.
    /// </summary>
    public VGH_TEMP_ERR_CH4_99_Param()
    {
      Name = "VGH_TEMP_ERR_CH4_99";
      Id = 99;
      Description = "Ошибки термостата 4 канала";
      this.TransferMode = Rennodex.Panel.MSD.Model.TransferMode.TxOD;
      Flags.Add(_break = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_break",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B0
      });

      Flags.Add(_short = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_short",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B1
      });

      Flags.Add(no_heat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "no_heat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B2
      });

      Flags.Add(overheat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "overheat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B3
      });


    }

    public CanFlag1B _break { get; } 
    public CanFlag1B _short { get; } 
    public CanFlag1B no_heat { get; } 
    public CanFlag1B overheat { get; } 


  }

  /// <summary>
  /// Ошибки термостата 5 канала
  /// </summary>
  class VGH_TEMP_ERR_CH5_100_Param : CanFlagsParam1B
  {
    /// <summary>
    /// Channel 5 variant with Id 100, the last of the five thermostat channel parameters.
    /// </summary>
    public VGH_TEMP_ERR_CH5_100_Param()
    {
      Name = "VGH_TEMP_ERR_CH5_100";
      Id = 100;
      Description = "Ошибки термостата 5 канала";
      this.TransferMode = Rennodex.Panel.MSD.Model.TransferMode.TxOD;
      Flags.Add(_break = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_break",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B0
      });

      Flags.Add(_short = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "_short",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B1
      });

      Flags.Add(no_heat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "no_heat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B2
      });

      Flags.Add(overheat = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "overheat",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B3
      });


    }

    public CanFlag1B _break { get; } 
    public CanFlag1B _short { get; } 
    public CanFlag1B no_heat { get; } 
    public CanFlag1B overheat { get; } 


  }

  /// <summary>
  /// Газовые ошибки
  /// </summary>
  class VGH_GAS_ERR_101_Param : CanFlagsParam1B
  {
    /// <summary>
    /// Builds the gas error parameter with Id 101, whose four NoGas flags map one to one onto bits
    /// B0 to B3, so NoGas1_ is B0 and NoGas4_ is B3.
    /// </summary>
    public VGH_GAS_ERR_101_Param()
    {
      Name = "VGH_GAS_ERR_101";
      Id = 101;
      Description = "Газовые ошибки";
      this.TransferMode = Rennodex.Panel.MSD.Model.TransferMode.TxOD;
      // As with the thermostat flags, each NoGas flag shares the parameter's Data through the two
      // lambdas and is told apart only by its Bit.
      Flags.Add(NoGas1_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "NoGas1_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B0
      });

      Flags.Add(NoGas2_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "NoGas2_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B1
      });

      Flags.Add(NoGas3_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "NoGas3_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B2
      });

      Flags.Add(NoGas4_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "NoGas4_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B3
      });


    }

    /// <summary>
    /// These properties give typed access to the same objects held in Flags.
    /// </summary>
    public CanFlag1B NoGas1_ { get; } 
    public CanFlag1B NoGas2_ { get; } 
    public CanFlag1B NoGas3_ { get; } 
    public CanFlag1B NoGas4_ { get; } 


  }

  /// <summary>
  /// Вентиляторы
  /// </summary>
  class VGH_FAN_ERR_102_Param : CanFlagsParam1B
  {
    /// <summary>
    /// Builds the fan error parameter with Id 102. It has six flags on bits B0 to B5, two more than
    /// the thermostat and gas parameters.
    /// </summary>
    public VGH_FAN_ERR_102_Param()
    {
      Name = "VGH_FAN_ERR_102";
      Id = 102;
      Description = "Вентиляторы";
      this.TransferMode = Rennodex.Panel.MSD.Model.TransferMode.TxOD;
      // fan1_ to fan6_ map to bits B0 to B5 in order, so fanN_ sits on bit N minus one; only
      // fan1_, fan2_, fan5_ and fan6_ carry a non-empty Description.
      Flags.Add(fan1_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "fan1_",
      Description = "ГРЧ1\n",
      Bit = Rennodex.Panel.MSD.Model.Bits.B0
      });

      Flags.Add(fan2_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "fan2_",
      Description = "ГРЧ2",
      Bit = Rennodex.Panel.MSD.Model.Bits.B1
      });

      Flags.Add(fan3_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "fan3_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B2
      });

      Flags.Add(fan4_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "fan4_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B3
      });

      // fan5_ and fan6_ go past the four-bit layout of the earlier parameters, using B4 and B5.
      Flags.Add(fan5_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "fan5_",
      Description = "ТМН",
      Bit = Rennodex.Panel.MSD.Model.Bits.B4
      });

      Flags.Add(fan6_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "fan6_",
      Description = "БП",
      Bit = Rennodex.Panel.MSD.Model.Bits.B5
      });
    }

    /// <summary>
    /// There is one get-only property per flag added above, in the same order as the Flags list.
    /// </summary>
    public CanFlag1B fan1_ { get; } 
    public CanFlag1B fan2_ { get; } 
    public CanFlag1B fan3_ { get; } 
    public CanFlag1B fan4_ { get; } 
    public CanFlag1B fan5_ { get; } 
    public CanFlag1B fan6_ { get; } 

  }

  /// <summary>
  /// Вакуум
  /// </summary>
  class VGH_VAC_ERR_103_Param : CanFlagsParam1B
  {
    /// <summary>
    /// Builds the vacuum error parameter with Id 103. It holds nine flags, the most of any
    /// parameter in this file.
    /// </summary>
    public VGH_VAC_ERR_103_Param()
    {
      Name = "VGH_VAC_ERR_103";
      Id = 103;
      Description = "Вакуум";
      this.TransferMode = Rennodex.Panel.MSD.Model.TransferMode.TxOD;
      // The pressure flags come in pairs per channel: FailP1_ on B0 with timerP1_ on B1, then
      // FailP2_ on B2 with timerP2_ on B3.
      Flags.Add(FailP1_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "FailP1_",
      Description = "показания конвектрона вне диапазона измерения",
      Bit = Rennodex.Panel.MSD.Model.Bits.B0
      });

      Flags.Add(timerP1_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "timerP1_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B1
      });

      Flags.Add(FailP2_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "FailP2_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B2
      });

      Flags.Add(timerP2_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "timerP2_",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B3
      });

      // CGOOR1_ and CGOOR2_ take B4 and B5; their Description texts are the only place in this
      // file that gives their meaning.
      Flags.Add(CGOOR1_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "CGOOR1_",
      Description = "показания глубокого вакуума вне диапазона измерения",
      Bit = Rennodex.Panel.MSD.Model.Bits.B4
      });

      Flags.Add(CGOOR2_ = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "CGOOR2_",
      Description = "утечка (потеря вакуума)",
      Bit = Rennodex.Panel.MSD.Model.Bits.B5
      });

      // IGOOR on B6 and leak on B7 follow the pressure and CGOOR flags in bit order.
      Flags.Add(IGOOR = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "IGOOR",
      Description = "ошибка ТМН, не набрал скорость 80% за заданное время",
      Bit = Rennodex.Panel.MSD.Model.Bits.B6
      });

      Flags.Add(leak = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "leak",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B7
      });

      Flags.Add(fwTimeOver = new CanFlag1B(() => { return Data; }, (u) => { Data = u; })
      {
      Name = "fwTimeOver",
      Description = "",
      Bit = Rennodex.Panel.MSD.Model.Bits.B8
      });
    }

    /// <summary>
    /// As elsewhere, each property is the same instance stored in Flags, assigned once in the
    /// constructor.
    /// </summary>
    public CanFlag1B FailP1_ { get; } 
    public CanFlag1B timerP1_ { get; } 
    public CanFlag1B FailP2_ { get; } 
    public CanFlag1B timerP2_ { get; } 
    public CanFlag1B CGOOR1_ { get; } 
    public CanFlag1B CGOOR2_ { get; } 
    public CanFlag1B IGOOR { get; } 
    public CanFlag1B leak { get; } 
    public CanFlag1B fwTimeOver { get; } 


  }
}
