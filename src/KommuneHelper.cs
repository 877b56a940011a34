/*
 * Builds a municipality key from code, optional year range and name: code "0" returns "0"; code
 * "301", from 2020, no end, name "N" gives "301_2020_*_N"; without a start date the end is
 * ignored, giving "301_N".
 */
using System;

namespace Garmezo.Preutfylling
{
    public static class KommuneHelper
    {
        public static string GetUniqueKommuneId(DateTime? from, DateTime? to, string kommuneKode, string kommuneName)
        {
            if (kommuneKode == "0") return  "0";

            string acc = kommuneKode; // kode

            if (from != null)
            {
                acc = $"{acc}_{from.Value.Year}_";

                if (to != null)
                {
                    acc += to.Value.Year;
                } else
                {
                    acc += "*";
                }
            }

            return $"{acc}_{kommuneName}";  
        }   
    }
}
