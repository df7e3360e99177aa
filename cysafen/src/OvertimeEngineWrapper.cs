/*
 * Accumulates one timelog's hours per overtime rule and derives regular hours, multiplier-weighted
 * pay hours, premium-only extra hours and a one-line summary from them. OvertimeTimelogHours owns
 * the list of OvertimeRuleHours, merging repeated additions into existing entries.
 * OvertimeWeekCacheEntry pairs a creation time and a 60-second age constant with a string-keyed
 * map of such records. PointData wraps a fixed-length boolean array and keeps a running count of
 * its true positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cysafen
{
    //==================================================================
    public class OvertimeTimelogHours
    {
        public double dTotalHrs;    // Non-OT and OT
        public double dOTHrs;
        public double dDTHrs;

        public List<OvertimeRuleHours> RuleHours = new List<OvertimeRuleHours>();

        public double GetRegularHours()
        {
            // Clamped at zero, so overtime exceeding the total (total 8, OT 6, DT 4) gives 0
            // rather than -2.
            return Math.Max(dTotalHrs - dOTHrs - dDTHrs, 0);
        }

        public void AddRuleHours( string sRuleName, string sResultCode, int nResultType, double dHours,
                                  double dSalaryMult = 1.0, double dClientMult = 1.0 )
        {
            // Zero or negative hours are dropped, so stored entries always hold positive hours.
            if ( dHours <= 0 )
                return;

            // The match ignores the result code, so a later call with another code adds to the
            // first entry and keeps its code. Multipliers are compared with exact double equality,
            // so 1.5 and 1.5000001 make separate entries.
            OvertimeRuleHours ruleHours = RuleHours.Find( r => r.sRuleName == sRuleName &&
                                                               r.nResultType == nResultType &&
                                                               r.dSalaryMult == dSalaryMult &&
                                                               r.dClientMult == dClientMult );
            if (ruleHours != null)
            {
                ruleHours.dHours += dHours;
            }
            else
            {
                RuleHours.Add( new OvertimeRuleHours
                {
                    sRuleName = sRuleName,
                    sResultCode = sResultCode,
                    nResultType = nResultType,
                    dHours = dHours,
                    dSalaryMult = dSalaryMult,
                    dClientMult = dClientMult
                } );
            }
        }

        public double GetSalaryOvertimePayHours()
        {
            double total = 0.0;

            foreach ( OvertimeRuleHours rh in RuleHours )
                total += rh.dHours * rh.dSalaryMult;

            return total;
        }

        public double GetClientOvertimePayHours()
        {
            double total = 0.0;

            foreach (OvertimeRuleHours rh in RuleHours)
                total += rh.dHours * rh.dClientMult;

            return total;
        }

        public double GetSalaryExtraHours()
        {
            double total = 0.0;

            // Only the premium part counts: 4 hours at 1.5 adds 2, and a multiplier of 1.0 adds
            // nothing.
            foreach (OvertimeRuleHours rh in RuleHours)
                total += rh.dHours * (rh.dSalaryMult - 1.0);

            return total;
        }

        public double GetClientExtraHours()
        {
            double total = 0.0;

            foreach (OvertimeRuleHours rh in RuleHours)
                total += rh.dHours * (rh.dClientMult - 1.0);

            return total;
        }

        public string GetSummary()
        {
            string s = "";

            foreach ( OvertimeRuleHours rh in RuleHours )
            {
                // Skips entries that show as 0.00, such as 0.004 hours.
                if ( Math.Round( rh.dHours, 2 ) <= 0 )
                    continue;

                // Any type other than 1 or 2 is labelled RT.
                string type = rh.nResultType == 2 ? "DT" : rh.nResultType == 1 ? "OT" : "RT";
                // Entries come out like "OT 2.50 Daily", joined with "; ".
                string part = type + " " + rh.dHours.ToString( "F2" ) + " " + rh.sRuleName;
                if ( !string.IsNullOrEmpty( rh.sResultCode ) )
                    part += " [" + rh.sResultCode + "]";

                if ( !string.IsNullOrEmpty( s ) )
                    s += "; ";
                s += part;
            }

            return s;
        }
    }

    //==================================================================
    public class OvertimeRuleHours
    {
        public string sRuleName;
        public string sResultCode;
        public int nResultType;        // 0=Regular, 1=OT, 2=DT
        public double dHours;
        public double dSalaryMult = 1.0;
        public double dClientMult = 1.0;
    }

    //==================================================================
    public class OvertimeWeekCacheEntry
    {
        public const int MAX_AGE_SECONDS = 60;

        /// <summary>
        /// Local time taken when the entry is constructed.
        /// </summary>
        public DateTime CreatedAtDateTime = DateTime.Now;
        public Dictionary<string, OvertimeTimelogHours> TimelogHours = new Dictionary<string, OvertimeTimelogHours>();
    }

    //==================================================================
    class PointData
    {
        bool[] points;
        int validpoints;

        public PointData(int length)
        {
            this.points = new bool[length];
        }

        public int PointCount
        {
            get
            {
                return this.validpoints;
            }
        }

        public void SetPoint(int pos, bool state)
        {
            // The count changes only when a point actually flips, so setting a point to its
            // current state leaves PointCount unchanged and it stays equal to the number of true
            // points.
            if (this.points[pos] != state)
            {
                if (state == true) validpoints++;
                else validpoints--;
            }
            this.points[pos] = state;
        }

        public bool this[int pos]
        {
            get
            {
                return this.points[pos];
            }
        }
    }


}
