namespace VAP_GUI.Process
{
    /// <summary>
    /// Represents trimm option that can be applied to the displacement.
    /// </summary>
    public class TrimmOption
    {
        private int end;
        private int start;
        public int Start
        {
            get => start;
            set
            {
                // Start stays at least 1 and below End; out-of-range values are silently ignored.
                if (value > 0 && value < end)
                {
                    start = value;
                }
            }
        }
        public int End
        {
            get => end; set
            {
                // End must stay above Start and at most MaxSize; since start begins at 1, a size
                // of 1 leaves End fixed.
                if ((value > start) && !(value > MaxSize)) { end = value; }
            }
        }
        public int MaxSize { get; set; }

        /// <summary>
        /// Build new Trimm option given the maximum size expected.
        /// </summary>
        /// <param name="_size"></param>
        public TrimmOption(int _size)
        {
            // The range starts as the full span, 1 to size.
            MaxSize = _size;
            start = 1;
            end = _size;
        }
    }
}
