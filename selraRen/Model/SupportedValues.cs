namespace selraRen.Model
{
    /// <summary>
    /// Supported java value classes
    /// </summary>
    public enum SupportedValues
    {
        /// <summary>
        /// Member order fixes the numeric values; append new kinds only.
        /// </summary>
        Marker,
        Boolean,
        Double,
        Integer,
        String,
        IdReference,
        Enum
    }
}
