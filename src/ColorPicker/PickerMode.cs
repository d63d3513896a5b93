namespace IxvaNor.ColorPicker
{
    /// <summary>
    /// The values are explicit, so int casts give 0, 1 and 2 in any declaration order.
    /// </summary>
    public enum PickerMode : int
    {
        /// <summary>
        /// RGB-Farbraum
        /// </summary>
        Full = 0,

        /// <summary>
        /// Nur Grün-Anteil
        /// </summary>
        GOnly = 1,

        /// <summary>
        /// Nur Blau-Anteil
        /// </summary>
        BOnly = 2,
    }
}
