/*
 * Holds a fixed list of 27 three-letter code strings, built once when the class is first used. The
 * property has no setter, but callers still get the same mutable list and can change its contents.
 */
using System.Collections.Generic;


namespace ConfigMgrPortalInstaller.Localizations
{
    public static class LanguageCodes
    {
        public static List<string> Codes { get { return _codes; } }

        private static List<string> _codes = new List<string>()
        {"ARA"
        ,"CHS"
        ,"CHT"
        ,"CSY"
        ,"DAN"
        ,"DEU"
        ,"ELL"
        ,"ENU"
        ,"ESN"
        ,"FIN"
        ,"FRA"
        ,"HRV"
        ,"HUN"
        ,"ITA"
        ,"JPN"
        ,"KOR"
        ,"NLD"
        ,"NOR"
        ,"PLK"
        ,"PTB"
        ,"PTG"
        ,"ROM"
        ,"RUS"
        ,"SKY"
        ,"SLV"
        ,"SVE"
        ,"TRK" };

    }
}
