/*
 * Measures how far a tracked point has moved from its starting point, frame by frame. Both public
 * methods cut the same 1-based, inclusive frame window out of the x and y lists through TrimmList.
 * They then take each point's straight-line distance from the window's first point. The filtered
 * variant refreshes that distance only after a move of at least vector_size, and otherwise repeats
 * the previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VAP_GUI.Process
{
    public static class Displacement
    {
        public static List<double> GetDisplacement(List<double> x_values, List<double> y_values, int trimStart, int trimmEnd)
        {
            var xPath = TrimmList(x_values, trimStart, trimmEnd);
            var YPath = TrimmList(y_values, trimStart, trimmEnd);

            double startX = xPath[0];
            double startY = YPath[0];

            // The shared index keeps x and y paired; the first entry is always 0 because it is the
            // start point itself.
            var displacement = xPath.Select((val, index) => Math.Sqrt((val - startX) * (val - startX) + (YPath[index] - startY) * (YPath[index] - startY))).ToList();
            return displacement;

        }

        public static List<double> GetLengthFilteredDisplacement(List<double> x_values, List<double> y_values, int trimStart, int trimmEnd, double vector_size)
        {
            var xPath = TrimmList(x_values, trimStart, trimmEnd);
            var YPath = TrimmList(y_values, trimStart, trimmEnd);

            double startX = xPath[0];
            double startY = YPath[0];

            var currX = xPath[0];
            var currY = YPath[0];

            var tempX = 0.0;
            var tempY = 0.0;
            var lastDist = 0.0;
            var dist = 0.0;

            List<double> displacement = new List<double>(capacity: xPath.Count);
            displacement.Add(0);

            for (int i = 1; i < xPath.Count; i++)
            {
                tempX = xPath[i];
                tempY = YPath[i];

                // The threshold applies to each axis on its own, not to the step length: with
                // vector_size 1, a move of 0.8 in x and 0.8 in y is ignored and the last distance
                // repeats.
                if (Math.Abs(tempX - currX) >= vector_size || Math.Abs(tempY - currY) >= vector_size)
                {
                    dist = Math.Sqrt((tempX - startX) * (tempX - startX) + (tempY - startY) * (tempY - startY));

                    lastDist = dist;

                    currX = tempX;
                    currY = tempY;

                    
                    displacement.Add(dist);
                }
                else
                    displacement.Add(lastDist);
            }

            return displacement;
        }

        private static List<double> TrimmList(List<double> values, int trimStart, int trimmEnd)
        {
            // Example: trimStart 3 and trimmEnd 5 give GetRange(2, 3), the elements at indexes 2
            // to 4; GetRange throws when the window runs past the list.
            var length = trimmEnd - trimStart + 1;
            return values.GetRange(trimStart - 1, length);
        }

    }
}
