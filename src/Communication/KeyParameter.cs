/*
 * Defines KeyParameter, a value type that pairs an integer parameter id with a float value,
 * together with the constant ids and value ranges for the keying and post-processing parameters.
 * Most keying settings come in three ids with the suffixes BL, GA and WH, which sit next to each
 * other and share one MIN/MAX pair. Some ids have no range constants, and some numbers between 12
 * and 79 are not assigned to any constant. KEY_PARAM_COUNT is 80, one more than the highest id
 * defined here, 79.
 */
namespace IxvaNor.Communication
{
    /// <summary>
    /// A mutable struct with public fields, so assigning it copies both id and value.
    /// </summary>
    public struct KeyParameter
    {
        /// <summary>
        /// Creates a parameter with the given id and a value of 0.0f, for when only the id matters.
        /// </summary>
        public KeyParameter(int _id)
        {
            this.id = _id;
            this.value = 0.0f;
        }

        /// <summary>
        /// Creates a parameter carrying both the id and the value to set or report.
        /// </summary>
        public KeyParameter(int _id, float _value)
        {
            this.id = _id;
            this.value = _value;
        }

        /// <summary>
        /// One of the KEY_*_ID constants below.
        /// </summary>
        public int id;
        /// <summary>
        /// Holds numbers, switches and mode codes alike; for mode ids the value is one of the
        /// matching float constants.
        /// </summary>
        public float value;

        /// <summary>
        /// The three ids of a group are consecutive and end in BL, GA and WH, here 12, 13 and 14.
        /// </summary>
        public const int KEY_LOW_CHROMA_MAINTAIN_BL_ID = 12;
        public const int KEY_LOW_CHROMA_MAINTAIN_GA_ID = 13;
        public const int KEY_LOW_CHROMA_MAINTAIN_WH_ID = 14;
        /// <summary>
        /// MIN and MAX give the range for all three ids of the group above them.
        /// </summary>
        public const float KEY_LOW_CHROMA_MAINTAIN_MIN = 0.0f;
        public const float KEY_LOW_CHROMA_MAINTAIN_MAX = 5.0f;
                
        public const int KEY_DESPILL_PWR_BL_ID = 15;
        public const int KEY_DESPILL_PWR_GA_ID = 16;
        public const int KEY_DESPILL_PWR_WH_ID = 17;
        /// <summary>
        /// Taken as they stand, MIN is 2f and MAX is 0f for this group.
        /// </summary>
        public const float KEY_DESPILL_PWR_MIN = 2f;
        public const float KEY_DESPILL_PWR_MAX = 0f;
        
        public const int KEY_DESPILL_COL_BL_ID = 18;
        public const int KEY_DESPILL_COL_GA_ID = 19;
        public const int KEY_DESPILL_COL_WH_ID = 20;
        public const float KEY_DESPILL_COL_MIN = -1f;
        public const float KEY_DESPILL_COL_MAX = 1f;

        public const int KEY_EDGE_DESPILL_PWR_BL_ID = 21;
        public const int KEY_EDGE_DESPILL_PWR_GA_ID = 22;
        public const int KEY_EDGE_DESPILL_PWR_WH_ID = 23;
        public const float KEY_EDGE_DESPILL_PWR_MIN = 0.0f;
        public const float KEY_EDGE_DESPILL_PWR_MAX = 2.0f;
 
        public const int KEY_EDGE_BRIGHTNESS_BL_ID = 24;
        public const int KEY_EDGE_BRIGHTNESS_GA_ID = 25;
        public const int KEY_EDGE_BRIGHTNESS_WH_ID = 26;
        public const float KEY_EDGE_BRIGHTNESS_MIN = -1f;
        public const float KEY_EDGE_BRIGHTNESS_MAX = 1f;
        
        public const int KEY_MATTE_BLACK_BL_ID = 27;
        public const int KEY_MATTE_BLACK_GA_ID = 28;
        public const int KEY_MATTE_BLACK_WH_ID = 29;
        public const float KEY_MATTE_BLACK_MIN = 0f;
        public const float KEY_MATTE_BLACK_MAX = 1f;
        
        public const int KEY_MATTE_WHITE_BL_ID = 30;
        public const int KEY_MATTE_WHITE_GA_ID = 31;
        public const int KEY_MATTE_WHITE_WH_ID = 32;
        public const float KEY_MATTE_WHITE_MIN = 0f;
        public const float KEY_MATTE_WHITE_MAX = 1f;
        
        public const int KEY_ALPHA_CURVE_BL_ID = 33;
        public const int KEY_ALPHA_CURVE_GA_ID = 34;
        public const int KEY_ALPHA_CURVE_WH_ID = 35;
        public const float KEY_ALPHA_CURVE_MIN = 0f;
        public const float KEY_ALPHA_CURVE_MAX = 10f;
        
        /// <summary>
        /// The R, G and B colour groups, ids 36 to 44, declare no range of their own and share
        /// KEY_COLOR_MIN and KEY_COLOR_MAX.
        /// </summary>
        public const int KEY_R_COLOR_BL_ID = 36;
        public const int KEY_R_COLOR_GA_ID = 37;
        public const int KEY_R_COLOR_WH_ID = 38;
        
        public const int KEY_G_COLOR_BL_ID = 39;
        public const int KEY_G_COLOR_GA_ID = 40;
        public const int KEY_G_COLOR_WH_ID = 41;
        
        public const int KEY_B_COLOR_BL_ID = 42;
        public const int KEY_B_COLOR_GA_ID = 43;
        public const int KEY_B_COLOR_WH_ID = 44;
        
        public const float KEY_COLOR_MIN = 0f;
        public const float KEY_COLOR_MAX = 1f;

        /// <summary>
        /// A single id with no BL/GA/WH variants.
        /// </summary>
        public const int KEY_EDGE_SOFTNESS_ID = 45;
        public const float KEY_EDGE_SOFTNESS_MIN = 0f;
        public const float KEY_EDGE_SOFTNESS_MAX = 1f;

        /// <summary>
        /// The mode goes through the float value field, so a mode check compares value with 0f, 1f
        /// or 2f.
        /// </summary>
        public const int KEY_KEYING_MODE_ID = 46;
        public const float KEY_KEYING_MODE_DISABLED = 0f;
        public const float KEY_KEYING_MODE_CHROMA = 1f;
        public const float KEY_KEYING_MODE_LUMA = 2f;

        /// <summary>
        /// Has no range constants; its valid values are not set here.
        /// </summary>
        public const int KEY_GREEN_BACK_ID = 48;

        /// <summary>
        /// Has no range constants, like the other enable ids here (60 for denoise).
        /// </summary>
        public const int KEY_POST_ENABLE_ID = 49;
        
        /// <summary>
        /// One id per colour channel, each in the range 0 to 1.
        /// </summary>
        public const int KEY_POST_AMBIENT_COLOR_R_ID = 50;
        public const int KEY_POST_AMBIENT_COLOR_G_ID = 51;
        public const int KEY_POST_AMBIENT_COLOR_B_ID = 52;
        public const float KEY_POST_AMBIENT_COLOR_MIN = 0f;
        public const float KEY_POST_AMBIENT_COLOR_MAX = 1f;

        public const int KEY_POST_BRIGHTNESS_ID = 53;
        public const float KEY_POST_BRIGHTNESS_MIN = 0f;
        public const float KEY_POST_BRIGHTNESS_MAX = 2f;

        public const int KEY_POST_CONTRAST_ID = 54;
        public const float KEY_POST_CONTRAST_MIN = 0f;
        public const float KEY_POST_CONTRAST_MAX = 2f;

        public const int KEY_POST_SATURATION_ID = 55;
        public const float KEY_POST_SATURATION_MIN = 0f;
        public const float KEY_POST_SATURATION_MAX = 2f;

        public const int KEY_POST_AMBIENT_INTENSITY_ID = 56;
        public const float KEY_POST_AMBIENT_INTENSITY_MIN = 0f;
        /// <summary>
        /// The upper bound is 2.5f, unlike the 2f of brightness, contrast and saturation.
        /// </summary>
        public const float KEY_POST_AMBIENT_INTENSITY_MAX = 2.5f;

        /// <summary>
        /// Id 59 has no range constants.
        /// </summary>
        public const int KEY_AUX_OUT_SELECTOR_ID = 59;
        
        public const int KEY_DENOISE_ENABLE_ID = 60;        

        /// <summary>
        /// Both denoise thresholds run from 0 to 255.
        /// </summary>
        public const int KEY_DENOISE_LOW_THRESHOLD_ID = 61;
        public const float KEY_DENOISE_LOW_THRESHOLD_MIN = 0f;
        public const float KEY_DENOISE_LOW_THRESHOLD_MAX = 255f;

        public const int KEY_DENOISE_HIGH_THRESHOLD_ID = 62;
        public const float KEY_DENOISE_HIGH_THRESHOLD_MIN = 0f;
        public const float KEY_DENOISE_HIGH_THRESHOLD_MAX = 255f;

        public const int KEY_DESPILL_FINE_ID = 63;
        public const float KEY_DESPILL_FINE_MIN = 0f;
        public const float KEY_DESPILL_FINE_MAX = 2f;

        /// <summary>
        /// The four garbage edges are ids 64 to 67 and share the range 0 to 100.
        /// </summary>
        public const int KEY_GARBAGE_LEFT_ID = 64;
        public const int KEY_GARBAGE_RIGHT_ID = 65;
        public const int KEY_GARBAGE_TOP_ID = 66;
        public const int KEY_GARBAGE_BOTTOM_ID = 67;
        public const float KEY_GARBAGE_MIN = 0f;
        public const float KEY_GARBAGE_MAX = 100f;

        /// <summary>
        /// Has no range constants.
        /// </summary>
        public const int KEY_LUMA_BLACK_COLOR_ID = 68;
        
        public const int KEY_LUMA_CUTOFF_ID = 69;
        public const float KEY_LUMA_CUTOFF_MIN = 0f;
        public const float KEY_LUMA_CUTOFF_MAX = 1f;

        public const int KEY_LUMA_SOFTNESS_ID = 70;
        public const float KEY_LUMA_SOFTNESS_MIN = 0f;
        public const float KEY_LUMA_SOFTNESS_MAX = 1f;

        /// <summary>
        /// The Y and UV tolerance groups both run from 0 to 1.
        /// </summary>
        public const int KEY_YTOLERANCE_BL_ID = 71;
        public const int KEY_YTOLERANCE_GA_ID = 72;
        public const int KEY_YTOLERANCE_WH_ID = 73;
        public const float KEY_YTOLERANCE_MIN = 0f;
        public const float KEY_YTOLERANCE_MAX = 1f;

        public const int KEY_UVTOLERANCE_BL_ID = 74;
        public const int KEY_UVTOLERANCE_GA_ID = 75;
        public const int KEY_UVTOLERANCE_WH_ID = 76;
        public const float KEY_UVTOLERANCE_MIN = 0f;
        public const float KEY_UVTOLERANCE_MAX = 1f;

        public const int KEY_COLORTOLERANCE_BL_ID = 77;
        public const int KEY_COLORTOLERANCE_GA_ID = 78;
        public const int KEY_COLORTOLERANCE_WH_ID = 79;
        /// <summary>
        /// The colour tolerance range is 1 to 2, not starting at 0 like the two tolerance groups
        /// above.
        /// </summary>
        public const float KEY_COLORTOLERANCE_MIN = 1f;
        public const float KEY_COLORTOLERANCE_MAX = 2f;

        /// <summary>
        /// Equals the highest id (79) plus one.
        /// </summary>
        public const int KEY_PARAM_COUNT = 80;
    }
}
