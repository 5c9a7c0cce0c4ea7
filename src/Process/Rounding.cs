/*
 * Makes a rounded copy of a list of samples in one of three ways: to the nearest multiple of a
 * precision step, unchanged, or with hysteresis that holds the last level until a sample moves far
 * enough from it.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace VAP_GUI.Process
{
    public static class Rounding
    {
        /// <summary>
        /// Nearest rounding function based around precision.
        /// </summary>
        public static List<double> NearestDigit(List<double> values, double precision = 1.0) =>
                values.Select(val => (precision * Math.Floor((val / precision) + 0.5))).ToList();

        /// <summary>
        /// This is only to keep the normal the same as the others when having no rounding selected.
        /// </summary>
        public static List<double> NoRounding(List<double> values) => values.Select(v => v).ToList();

        /// <summary>
        ///  Threshold rounding with hysteresis.
        /// </summary>
        public static List<double> HysteresisRounding(List<double> values, double lowOffset, double hiOffset,
                double precision = 1.0)
        {
            List<double> newValues = values.Select(val => val / precision).ToList();
            List<double> tempValues = values.Select(v => v).ToList();
            // The list must hold at least one sample, because index 0 is read to seed the held
            // level.
            tempValues[0] = Math.Floor(newValues[0] + 0.5);
            double current = tempValues[0];
            double highoffset = hiOffset / precision;
            for (int i = 1; i < values.Count; i++)
            {
                // With precision 1, hiOffset 0.5 and lowOffset 0.8, a held level of 3 moves to 4
                // at 3.6 and stays at 3 for 3.4.
                if (newValues[i] - current >= highoffset)
                {
                    current = Math.Floor(newValues[i] + 0.5);
                    tempValues[i] = current;
                }
                else if (current - newValues[i] >= lowOffset / precision)
                {
                    // A drop to 2.1 is 0.9 below the held 3, so the level becomes 2 by truncating
                    // toward zero.
                    current = Math.Truncate(newValues[i]);
                    tempValues[i] = current;
                }
                else
                {
                    tempValues[i] = current;
                }
            }
            // Levels were kept in precision steps, so they are scaled back to the input's units.
            tempValues = tempValues.Select(v => precision * v).ToList();
            return tempValues;
        }
    }
}
