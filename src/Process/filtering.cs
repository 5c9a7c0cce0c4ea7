/*
 * Smoothing filters over a series of doubles, each returning a new list of the same length. They
 * are a first-order recursive low-pass, its forward-backward version, and median and
 * moving-average windows that mirror the series at both ends through PaddValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VAP_GUI.Process
{
    class Filtering
    {
        /// <summary>
        /// Первый порядок фильтра нижних частот
        /// </summary>
        public static List<double> FirstOrderIIR(List<double> values, double alpha = 0.5)
        {
            List<double> outputs = values.Select(v => v).ToList();
            // Output 0 is the input itself; each later output mixes the current input with the
            // previous output. Example: alpha 0.5 on 0, 10, 10 gives 0, 5, 7.5.
            for (int i = 1; i < values.Count; i++)
            {
                double val = alpha * values[i] + (1.0 - alpha) * outputs[i-1];
                outputs[i] = val;
            }

            return outputs;
        }
        public static List<double> ZeroPhaseIIR(List<double> values, double alpha = 0.5)
        {
            // Running the filter forward, then again over the reversed result, cancels the lag
            // that a single pass adds.
            List<double> forwards        = FirstOrderIIR(values, alpha);
            forwards.Reverse();
            List<double> backwards   = FirstOrderIIR(forwards, alpha);
            backwards.Reverse();

            return backwards;
        }

        public static List<double> MedianFilter(List<double> values, int halfWidth = 1)
        {
            int width = 2 * halfWidth + 1;
            var paddedValues = PaddValues(values, halfWidth);
            var extractedValues = new List<double>(capacity: values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                // Padded indexes i to i + width - 1 form the window centred on original index i.
                var temp = paddedValues.GetRange(i, width);
                temp.Sort();
                extractedValues.Add(temp.ElementAt(halfWidth));
            }

            return extractedValues;
        }

        public static List<double> MovingAverage(List<double> values, int halfWidth = 1)
        {
            int width = 2 * halfWidth + 1;
            var paddedValues = PaddValues(values, halfWidth);
            var extractedValues = new List<double>(capacity: values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                extractedValues.Add(paddedValues.GetRange(i, width).Average());
            }
            return extractedValues;
        }

        public static List<double> NoFilter(List<double> values)
        {
            var outputs = values.Select(val => val).ToList();

            return outputs;
        }

        private static List<double> PaddValues(List<double> values, int halfWidth)
        {
            var rangedValues = new List<double>();
            for (int i = 0; i < halfWidth; i++)
            {
                // Mirrors halfWidth samples at each end: halfWidth 2 on a, b, c, d gives b, a, a,
                // b, c, d, d, c. A halfWidth larger than the list throws.
                rangedValues.Add(values[halfWidth - i - 1]);
            }
            rangedValues = rangedValues.Concat(values).ToList();
            for (int i = 0; i < halfWidth; i++)
            {
                rangedValues.Add(values[values.Count - i - 1]);
            }
            return rangedValues;
        }
    }
}
