/*
 * Runs alpha-beta tracking filters over the columns of an Excel workbook and writes the results
 * back into it. processFile is the main path: each DetectedValues column is filtered with per-step
 * alpha and beta lists read from the same column of a separate gains workbook. The output goes to
 * KalmanFiltered and into the shared results object. processFileOld instead derives noise
 * variances from the data, writes gain series and intermediates to their own sheets, and filters
 * with fixed gains. Both save the workbook in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using OfficeOpenXml;


namespace VAP_GUI.Process
{
    public class KFilter
    {
        private string path;
        private const string KalmanGainsPath = ".//Assets//GainsBW.xlsx";
        private const string KalmanGainsPathBW = ".//Assets//GainsBW.xlsx";
        private string KalmanGainsFile = ".//Assets//Gains.xlsx";
        private string[] sheetList = new string[] { "DetectedValues", "KalmanFiltered" };
        string[] worksheetList = new string[] { "Predictions", "Variance", "Uk", "UkVariance", "Alpha", "Beta" };

        /// <summary>
        /// Shared across calls and never cleared, so calling processFile twice on one instance
        /// appends every column a second time.
        /// </summary>
        KFilterResults results = new KFilterResults();
        public KFilter(string _path, bool bw_mode = true)
        {
            // Appends the extension only when it is missing, so "run1" and "run1.xlsx" open the
            // same file.
            this.path = _path.EndsWith(".xlsx") ? _path : _path + ".xlsx";
            KalmanGainsFile = bw_mode ? KFilter.KalmanGainsPathBW : KFilter.KalmanGainsPath;
        }

        public void processFileOld()
        {
            FileInfo file = new FileInfo(path);
            using (var package = new ExcelPackage(file))
            {
                var realSheet = package.Workbook.Worksheets["RealValues"];
                var details = package.Workbook.Worksheets["DetectedValues"];
                var errors = package.Workbook.Worksheets["Difference"];
                foreach(string str in worksheetList)
                {
                    // Add throws when a sheet with that name already exists; the catch lets a
                    // re-run reuse the existing sheet.
                    try
                    {
                        package.Workbook.Worksheets.Add(str);
                    }
                    catch
                    {
                        // Exists
                        Console.WriteLine("Worksheet exists");
                    }
                }
                var variance = package.Workbook.Worksheets["Variance"];
                var prediction = package.Workbook.Worksheets["Predictions"];
                var Uk = package.Workbook.Worksheets["Uk"];
                var UkVariance = package.Workbook.Worksheets["UkVariance"];
                var alphaSheet = package.Workbook.Worksheets["Alpha"];
                var bettaSheet = package.Workbook.Worksheets["Beta"];


                // Columns are walked by the width of the Difference sheet, while the detected
                // range takes its row count from RealValues, so DetectedValues is read over
                // RealValues' row extent.
                int errorColumns = errors.Dimension.Columns;
                int errorRows = errors.Dimension.Rows;
                int detectedColumns = realSheet.Dimension.Columns;
                int detectedRows = realSheet.Dimension.Rows;

                for (int col = 1; col <= errorColumns; col++)
                {
                    var header = errors.Cells[1, col].GetValue<string>();
                    var errorValues = errors.Cells[2, col, errorRows, col];    // To determie variance
                    var detectedValues = details.Cells[2, col, detectedRows, col]; // To perfrom kalmann
                    var castedErrors = errorValues.Select(cell => cell.GetValue<double>()).ToList();
                    var castedDetected = detectedValues.Select(cell => cell.GetValue<double>()).ToList();


                    var varianceValue = CalculateVariance(castedErrors);

                    // Write header and variance
                    variance.Cells[1, col].Value = header;
                    variance.Cells[2, col].Value = varianceValue;

                    // Write Uk
                    Uk.Cells[1, col].Value = header;
                    // The variance of Uk, the changes in frame-to-frame movement, acts as the
                    // process noise and the error variance as the measurement noise for the gain
                    // series below.
                    var UkVals = calculateUk(castedDetected);
                    var UkVar = CalculateVariance(UkVals);
                    Uk.Cells[2, col].LoadFromArrays(UkVals.Select(val => new object[] { val }));

                    // Write Uk Variance
                    UkVariance.Cells[1, col].Value = header;
                    UkVariance.Cells[2, col].Value = UkVar;

                    // Compute alpha, betta
                    var KGains = computeKalmanGains(varianceValue, UkVar, castedDetected.Count);
                    alphaSheet.Cells[1, col].Value = header;
                    alphaSheet.Cells[2, col].LoadFromArrays(KGains[0].Select(val => new object[] { val }));

                    bettaSheet.Cells[1, col].Value = header;
                    bettaSheet.Cells[2, col].LoadFromArrays(KGains[1].Select(val => new object[] { val }));


                    // Predictions use the fixed gains set in processColumnManual; the computed
                    // gain series above is only written to the sheets.
                    List<double> predictions = processColumnManual(header, detectedValues, errorValues);
                    prediction.Cells[1, col].Value = header;
                    var dest = prediction.Cells[2, col].Address;
                    prediction.Cells[dest].LoadFromArrays(predictions.Select(val => new object[] { val }));
                }

                package.Save();
            }
        }

        public KFilterResults processFile()
        {
            ExcelPackage package = null, kalmanGainsPackage = null;
            try
            {
                var file = new FileInfo(path);
                package = new ExcelPackage(file);
                var kalmanGains_file = new FileInfo(KalmanGainsFile);
                kalmanGainsPackage = new ExcelPackage(kalmanGains_file);


                foreach (string str in sheetList)
                {
                    try
                    {
                        package.Workbook.Worksheets.Add(str);
                    }
                    catch
                    {
                        // Exists
                        Console.WriteLine("Worksheet already exists");
                    }
                }

                var detectedSheet = package.Workbook.Worksheets["DetectedValues"];
                var filteredSheet = package.Workbook.Worksheets["KalmanFiltered"];

                // Alphas come from the first sheet and betas from the second sheet of the gains
                // workbook, matched to the detected data by column number from row 2 down.
                var gains = kalmanGainsPackage.Workbook.Worksheets[1];
                var terms = kalmanGainsPackage.Workbook.Worksheets[2];

                int detectedRows = detectedSheet.Dimension.Rows;
                int detectedColumns = detectedSheet.Dimension.Columns;
                int gainRows = gains.Dimension.Rows;
                int gainColumns = gains.Dimension.Columns;
                int termRows = terms.Dimension.Rows;
                int termColumns = terms.Dimension.Columns;


                for (int col = 1; col <= detectedColumns; col++)
                {
                    var header = detectedSheet.Cells[1, col].GetValue<string>();


                    // Write to filteredSheet
                    filteredSheet.Cells[1, col].Value = header;

                    // Working procedure

                    var detectedRange = detectedSheet.Cells[2, col, detectedRows, col];
                    var castedDetected = detectedRange.Select(cell => cell.GetValue<double>()).ToList();

                    var betaRange = terms.Cells[2, col, termRows, col];
                    var castedBetas = betaRange.Select(cell => cell.GetValue<double>()).ToList();

                    var alphaRange = gains.Cells[2, col, gainRows, col];
                    var castedAlphas = alphaRange.Select(cell => cell.GetValue<double>()).ToList();


                    // Filtering
                    List<double> filtered = runKalmanFilter(castedDetected, castedAlphas, castedBetas);
                    // Each value becomes a one-cell row, so LoadFromArrays fills the column
                    // downward from row 2 under the header.
                    filteredSheet.Cells[2, col].LoadFromArrays(filtered.Select(val => new object[] { val }));

                    this.results.headers.Add(header);
                    // runKalmanFilter edits castedDetected in place, so the stored detected values
                    // already have their -1 gaps replaced by predictions.
                    this.results.detectedValues.Add(castedDetected);
                    this.results.filteredValues.Add(filtered);
                }

                package.Save();
                package.Dispose();
                kalmanGainsPackage.Dispose();
                return this.results;

            }
            catch (Exception e)
            {
                package?.Dispose();
                // Either package may still be null if its constructor was not reached; both are
                // disposed before the exception propagates.
                kalmanGainsPackage?.Dispose();
                throw e;
            }
        }

        /// <summary>
        /// Alpha-beta tracker with per-step gains that needs at least two samples; those two are
        /// kept as they are and seed the velocity and the first prediction. From index 2 on, gain i
        /// is used, or the last gain once a list runs out.
        /// </summary>
        private List<double> runKalmanFilter(List<double> values, List<double> alphas, List<double> betas)
        {
            var predictedValues = values.Select(v => 0.0).ToList();
            var estimatedValues = values.Select(v => 0.0).ToList();
            var velocity        = values.Select(v => 0.0).ToList();

            double estimateX = 0.0;
            double velX = 0.0;
            float deltaT = 1f;

            estimatedValues[0] = values[0];
            estimatedValues[1] = values[1];
            velX = estimatedValues[1] - estimatedValues[0];
            // Example: samples 10 and 12 give velX 2 and a prediction of 14 for index 2.
            estimateX = estimatedValues[1] + deltaT * velX;

            for (int i = 2; i < values.Count(); i++)
            {
                double alpha = i < alphas.Count ? alphas[i] : alphas.Last();
                double betta = i < betas.Count ? betas[i] : betas.Last();

                // -1 marks a missing detection and is replaced by the prediction, which makes the
                // residual 0, so the estimate coasts: prediction 14 with velocity 2 gives estimate
                // 14 and next prediction 16.
                if (values[i] == -1.0)
                    values[i] = estimateX;
                predictedValues[i] = values[i];
                // Position moves toward the measurement by alpha times the residual, and velocity
                // by beta times the same residual.
                estimatedValues[i] = estimateX + alpha * (predictedValues[i] - estimateX);
                velocity[i] = velX + betta * (predictedValues[i] - estimateX);

                estimateX = estimatedValues[i] + deltaT * velocity[i];
                velX = velocity[i];
            }
            return estimatedValues;
        }
        private List<double> processColumnManual(string header, ExcelRange detectedRange, ExcelRange errorRange)
        {
            var castedErrors = errorRange.Select(cell => cell.GetValue<double>()).ToList();
            var castedDetected = detectedRange.Select(cell => cell.GetValue<double>()).ToList();

            // HERE is placed adjustment of parameters for computing kalman gain constants

            // Alpha stands for sensity of filter to real data (lower - more sensity)
            double alpha = 0.2;
            // Beta stands for sensity of filter to velocity (lower - low rapid adapting to changes)
            double beta = 0.5;

            return ab_filter(castedDetected, alpha, beta);
        }
        private double compute_alpha(double initialValue, List<double> errorValues)
        {
            var variance = CalculateVariance(errorValues);
            return variance;
        }

        /// <summary>
        /// Fixed-gain alpha-beta filter that starts at index 0, with the first sample as prediction
        /// and the first difference as velocity; estimatedValues holds the per-step velocity. Needs
        /// at least two samples. Example: 10, 12 pass through unchanged, since both residuals are
        /// 0.
        /// </summary>
        private List<double> ab_filter(List<double> values, double alpha, double beta)
        {
            var predictedValues = values.Select(v => 0.0).ToList();
            var estimatedValues = values.Select(v => 0.0).ToList();
            var filteredValues = values.Select(v => 0.0).ToList();

            double estimateX = 0.0;
            double velX = 0.0;
            float deltaT = 1f;

            estimateX = values[0];
            velX = values[1] - values[0];

            for (int i = 0; i < values.Count(); i++)
            {
                predictedValues[i] = values[i];
                filteredValues[i] = estimateX + alpha * (predictedValues[i] - estimateX);
                estimatedValues[i] = velX + beta * (predictedValues[i] - estimateX);

                estimateX = filteredValues[i] + deltaT * estimatedValues[i];
                velX = estimatedValues[i];
            }
            return filteredValues;
        }

        /// <summary>
        /// Sample variance, dividing by n - 1, which returns 0 for zero or one value. Example: 1,
        /// 2, 3 has mean 2 and squared deviations summing to 2, giving variance 1.
        /// </summary>
        private double CalculateVariance(IEnumerable<double> values)
        {
            double variance = 0.0;
            if (values.Count() > 1)
            {
                double avg = values.Average();
                double sum = values.Sum(d => (d - avg) * (d - avg));
                variance = sum / (values.Count() - 1);
            }
            return variance;
        }

        /// <summary>
        /// Changes between successive differences. deltas starts at 0, so the first entry is a
        /// plain first difference, and the loop stops before the last sample. Example: 1, 4, 9, 16
        /// gives deltas 0, 3, 5 and uk 3, 2; fewer than three samples give an empty list.
        /// </summary>
        private List<double> calculateUk(List<double> values)
        {
            var uk = new List<double>();
            var deltas = new List<double>();
            deltas.Add(0);
            for (int i = 1; i < values.Count() - 1; i++)
            {
                deltas.Add(values[i] - values[i - 1]);
                uk.Add(deltas[i] - deltas[i - 1]);
            }
            return uk;
        }

        /// <summary>
        /// Iterates E, a 2x2 matrix stored row-major, like the error covariance of a
        /// position-velocity state with time step 1, where sigma_n is the measurement variance and
        /// sigma_v the process variance. Each pass records alpha = E00/(E00 + sigma_n) and beta =
        /// E10/(E00 + sigma_n). It then shrinks E by the measurement update and propagates it one
        /// step, adding sigma_v to E11 only.
        /// </summary>
        private List<double>[] computeKalmanGains(double sigma_n, double sigma_v, int length = 10)
        {
            double[] E = new double[4];
            double[] E1 = new double[4];
            int deltaT = 1;
            var gains = new List<double>[2];
            var Alpha = new List<double>();
            var Betta = new List<double>();

            // Example: sigma_n 1 and sigma_v 0 start E at 5, 3, 3, 2, which gives alpha 5/6 and
            // beta 0.5 on the first pass; with both variances 0 the division yields NaN.
            E[0] = 5.0 * sigma_n + deltaT * deltaT * sigma_v;
            E[1] = 3.0 * sigma_n / deltaT + deltaT * sigma_v;
            E[2] = 3.0 * sigma_n / deltaT + deltaT * sigma_v;
            E[3] = 2.0 * sigma_n / deltaT / deltaT + deltaT * sigma_v;

            for (int n = 0; n < length; n++)
            {
                double alpha = E[0] / (E[0] + sigma_n);
                double betta = E[2] / (E[0] + sigma_n);

                Alpha.Add(alpha);
                Betta.Add(betta);

                E1[0] = (1.0 - alpha) * E[0];
                E1[1] = (1.0 - alpha) * E[1];
                E1[2] = E[2] - betta * E[0];
                E1[3] = E[3] - betta * E[1];

                // Propagation through the transition [[1, dt], [0, 1]]: E00 collects both cross
                // terms and E11.
                E[0] = E1[0] + deltaT * E1[1] + deltaT * E1[2] + deltaT * deltaT * E1[3];
                E[1] = E1[1] + deltaT * E1[3];
                E[2] = E1[2] + deltaT * E1[3];
                E[3] = E1[3] + sigma_v;
            }

            gains[0] = Alpha;
            gains[1] = Betta;
            return gains;
        }
    }
}
