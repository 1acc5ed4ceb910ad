/*
 * Typed view over ComponentDictionary. Both indexers cast the stored element with "as", so a
 * lookup that finds a different element type yields null instead of throwing. The setters pass
 * values through to the base unchanged.
 */
using System;
using Rennodex.NaturalGas.Plugins.Base;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public class GOST_P53367Dictionary : ComponentDictionary
    {
        #region Properties

        public GOST_P53367Component this[String keyValue]
        {
            get { return base[keyValue] as GOST_P53367Component; }
            set { base[keyValue] = value; }
        }

        public GOST_P53367Component this[GOST_P53367Component searchValue]
        {
            get
            {
                return base[searchValue] as GOST_P53367Component;
            }
            set { base[searchValue] = value; }
        }

        #endregion Properties
    }
}
