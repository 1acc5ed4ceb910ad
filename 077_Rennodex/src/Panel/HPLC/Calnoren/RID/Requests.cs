namespace Rennodex.Panel.HPLC.Calnoren.RID {
    /// <summary>   Values that represent requests.  </summary>
    enum Requests {
        /// <summary>   'T'. request for refractivity indicies temperature (for emission)  </summary>
        TemperatureRequest = 'T',
        /// <summary>   'B'. request for optical balance  </summary>
        OpticalBalanceRequest = 'B',
        /// <summary>   ' '. request for output signal  </summary>
        OutputRequest = ' ',
        /// <summary>   'N'. request for inverse measurement and emission  </summary>
        InverseRequest = 'N',
        /// <summary>   'Z'. request for Autozero  </summary>
        AutozeroRequest = 'Z',
        /// <summary>   'S'. request for Start acquisition  </summary>
        StartRequest = 'S',
        /// <summary>   'H'. request for Stop acquisition  </summary>
        StopRequest = 'H',
        /// <summary>   'I'. request for model number  </summary>
        ModelRequest = 'I',
        /// <summary>   'P'. request for purge mode on or off  </summary>
        PurgeOnOffRequest = 'P',
        /// <summary>   'O'. request for temp emission on or off   </summary>
        TempOnOffRequest = 'O',
        /// <summary>   'R'. request for frequency of read data  </summary>
        FrequencyRequest = 'R',
        /// <summary>   'U'. request for time constant    </summary>
        UpTemperatureRequest = 'U'
    }
}
