/*
 * Exposes named report texts as static properties. Each property looks up its text by its own name
 * through one ResourceManager over the assembly's embedded resources, created on first use.
 */
namespace Rennodex.Analytic31.Gost34723_2021.Properties
{
    /// <summary>
    /// Report texts of the GOST 34723-2021 calculation, read from the assembly's resources
    /// (Properties/Resources.resx; the texts themselves are not in the repository, so a lookup gives null).
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Created on the first read of ResourceManager and reused for every lookup after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null leaves GetString to use the current UI culture. Because no text is cached, setting
        /// this changes every text read afterwards.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Rennodex.Analytic31.Gost34723_2021.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Each property passes its own name as the key. A property renamed without its resource
        /// entry therefore reads a different key and gets null back.
        /// </summary>
        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        public static string CommonAcceptable { get { return Get("CommonAcceptable"); } }
        public static string CommonUnacceptable { get { return Get("CommonUnacceptable"); } }
        public static string Gost34723CalcSulfurNoNoiseChrom { get { return Get("Gost34723CalcSulfurNoNoiseChrom"); } }
        public static string Gost34723CarbonylSulfide { get { return Get("Gost34723CarbonylSulfide"); } }
        public static string Gost34723DTP { get { return Get("Gost34723DTP"); } }
        public static string Gost34723DetectorPFD { get { return Get("Gost34723DetectorPFD"); } }
        public static string Gost34723DetectorPPFD { get { return Get("Gost34723DetectorPPFD"); } }
        public static string Gost34723HydrogenSulfide { get { return Get("Gost34723HydrogenSulfide"); } }
        public static string Gost34723NoConcForSN { get { return Get("Gost34723NoConcForSN"); } }
        public static string Gost34723NoNoise { get { return Get("Gost34723NoNoise"); } }
        public static string Gost34723NonNormalized { get { return Get("Gost34723NonNormalized"); } }
    }
}
