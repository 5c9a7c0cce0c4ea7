/*
 * Plain data holder for two nested lists of doubles and a list of header strings.
 */
using System.Collections.Generic;

namespace VAP_GUI.Process
{
    public class KFilterResults
    {
        /// <summary>
        /// All three lists start empty, never null.
        /// </summary>
        public List<List<double>> detectedValues = new List<List<double>>();
        public List<List<double>> filteredValues = new List<List<double>>();
        public List<string> headers = new List<string>();
    }
}
