namespace VAP_GUI.Process
{
    /// <summary>
    /// Describes Different types of rounding strategies.
    /// </summary>
    public enum RoundingType { None = -1, NearestDigit, Hysteresis }

    /// <summary>
    /// Describes different types of filtering strategies.
    /// </summary>
    public enum FilteringType { None = -1, ZeroPhaseIIR, MedianFilter, MovingAverage, FirstorderIIR }

    /// <summary>
    /// Describes different types of displacement.
    /// </summary>
    public enum DisplacementType { Normal, LengthFilter }

    /// <summary>
    /// Describes the result of the image zooming
    /// </summary>
    public enum ZoomImageResult { Invalid = -1, OK }

    public enum StopBindiDetectionResult { Success = 0, Error = -1, MissingData = 1, Ignore = 2 }
}
