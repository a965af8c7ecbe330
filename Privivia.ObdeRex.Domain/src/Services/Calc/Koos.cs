/*
 * Turns questionnaire answers into five subscale scores from 0 to 100. Answers are summed into
 * static totals by key shape and first letter. Each total is then rescaled so that a sum of 0
 * gives 100 and a sum equal to the divisor gives 0.
 */
using System;
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public static class Koos
    {
        /// <summary>
        /// Running totals are static and reset at the start of each Scoring call, so calls running
        /// at the same time share and overwrite them.
        /// </summary>
        static float _pain;
        static float _symptoms;
        static float _adl;
        static float _sportAndRec;
        static float _qol;

        public static Dictionary<string, float> Scoring(Dictionary<string, int> results)
        {
            _pain = 0;
            _symptoms = 0;
            _adl = 0;
            _sportAndRec = 0;
            _qol = 0;

            Dictionary<string, float> avgs = new Dictionary<string, float>();
            foreach (var selAnswer in results)
            {
                // Any three-character key counts toward sport and recreation, whatever its first
                // letter.
                if (selAnswer.Key.Length.Equals(3))
                {
                    _sportAndRec = _sportAndRec + selAnswer.Value;
                }
                else
                {
                    // Other keys are grouped by their first letter, with case mattering; keys
                    // starting with any other letter are ignored.
                    switch (selAnswer.Key.Substring(0, 1))
                    {
                        case "S":
                            _symptoms = _symptoms + selAnswer.Value;
                            break;
                        case "P":
                            _pain = _pain + selAnswer.Value;
                            break;
                        case "A":
                            _adl = _adl + selAnswer.Value;
                            break;
                        case "Q":
                            _qol = _qol + selAnswer.Value;
                            break;
                    }
                }
            }

            // Example: a pain sum of 9 gives 100 − 900/36 = 75. Totals above a divisor produce
            // scores below 0.
            avgs.Add("Pain", 100 - ((_pain * 100) / 36));
            avgs.Add("Symptoms", 100 - ((_symptoms * 100) / 28));
            avgs.Add("ADL", 100 - ((_adl * 100) / 68));
            avgs.Add("SportAndRec", 100 - ((_sportAndRec * 100) / 20));
            avgs.Add("QOL", 100 - ((_qol * 100) / 16));

            return avgs;
        }
    }
}
