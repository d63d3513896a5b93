/*
 * Maps the device's three denoise parameters onto one of three presets shown as radio buttons.
 * initialize must hand over the label and buttons before IsEnabled or updateDenoiseFromDev is
 * used, since both touch them. updateDenoiseFromDev reads the device and checks the button of the
 * nearest preset. denoiseOff, denoiseStd and denoiseHigh record a preset and pass it to
 * updateDenoiseFromCtrl, which writes that preset's row back to the device. Both directions share
 * the current choice in m_denoise.
 */
using System;
using IxvaNor.Communication;

namespace IxvaNor
{
    public class DenoiseSetter
    {
        bool m_enabled = false;
        System.Windows.Controls.Label m_labelSDenoise;
        System.Windows.Controls.RadioButton m_radioDenoiseOff;
        System.Windows.Controls.RadioButton m_radioDenoiseStd;
        System.Windows.Controls.RadioButton m_radioDenoiseHigh;

        /// <summary>
        /// One row per preset, indexed by the Denoise value: low threshold, high threshold, then
        /// the value written to the enable parameter (0 for Off, 1 otherwise).
        /// </summary>
        float[,] m_denoiseValues = { { 0f, 0f, 0f }, { 5f, 30f, 1f }, { 25f, 45f, 1f } };
        
        private enum Denoise { Off = 0, Standard = 1, High = 2 };
        /// <summary>
        /// Starts at Standard and falls back to it whenever no device is given.
        /// </summary>
        Denoise m_denoise = Denoise.Standard;

        public bool IsEnabled
        {
            get { return m_enabled; }
            // Enables or greys out all four controls together, and the field keeps the value for
            // the getter.
            set
            {
                m_radioDenoiseHigh.IsEnabled = value;
                m_radioDenoiseOff.IsEnabled = value;
                m_radioDenoiseStd.IsEnabled = value;
                m_labelSDenoise.IsEnabled = value;

                m_enabled = value;
            }
        }

        public void initialize(System.Windows.Controls.Label _labelSDenoise, System.Windows.Controls.RadioButton _radioDenoiseOff, System.Windows.Controls.RadioButton _radioDenoiseStd, System.Windows.Controls.RadioButton _radioDenoiseHigh)
        {
            m_labelSDenoise = _labelSDenoise;
            m_radioDenoiseOff = _radioDenoiseOff;
            m_radioDenoiseStd = _radioDenoiseStd;
            m_radioDenoiseHigh = _radioDenoiseHigh;
        }

        public void updateDenoiseFromDev(Device _dev)
        {            
            if (_dev != null)
            {
                // Any nonzero enable value counts as on, and the thresholds are read only in that
                // case.
                bool denoise = (_dev.getParameter(KeyParameter.KEY_DENOISE_ENABLE_ID) != 0.0f);

                if (!denoise)
                {
                    m_denoise = Denoise.Off;
                }
                else
                {
                    float lowThreshold = _dev.getParameter(KeyParameter.KEY_DENOISE_LOW_THRESHOLD_ID);
                    float highThreshold = _dev.getParameter(KeyParameter.KEY_DENOISE_HIGH_THRESHOLD_ID);

                    // Sums the absolute differences to each preset row. For example, low 20 and
                    // high 40 give Off 60, Standard 25 and High 10, so High is chosen.
                    float dOff = Math.Abs(m_denoiseValues[0, 0] - lowThreshold) + Math.Abs(m_denoiseValues[0, 1] - highThreshold);
                    float dStd = Math.Abs(m_denoiseValues[1, 0] - lowThreshold) + Math.Abs(m_denoiseValues[1, 1] - highThreshold);
                    float dHigh = Math.Abs(m_denoiseValues[2, 0] - lowThreshold) + Math.Abs(m_denoiseValues[2, 1] - highThreshold);

                    // A preset is chosen only when its distance is strictly smaller than both
                    // others. The enable column plays no part in the comparison.
                    if (dHigh < dOff && dHigh < dStd)
                    {
                        m_denoise = Denoise.High;
                    }
                    else if (dStd < dOff && dStd < dHigh)
                    {
                        m_denoise = Denoise.Standard;
                    }
                    else
                    {
                        m_denoise = Denoise.Off;
                    }
                }
            }
            else
            {
                // Without a device the selection resets to Standard and returns before the switch,
                // so the radio buttons keep whatever state they had.
                m_denoise = Denoise.Standard;
                return;
            }

            // Only the chosen preset's button is written here.
            switch (m_denoise)
            {
                case Denoise.Off:
                    m_radioDenoiseOff.IsChecked = true;
                    break;
                case Denoise.Standard:
                    m_radioDenoiseStd.IsChecked = true;
                    break;
                case Denoise.High:
                    m_radioDenoiseHigh.IsChecked = true;
                    break;
            }
        }

        public void updateDenoiseFromCtrl(Device _dev)
        {
            if (_dev != null)
            {
                // The enum value doubles as the row index, so the Denoise numbering must stay 0 to
                // 2 in table order. A null device leaves the device untouched.
                _dev.setParameter(KeyParameter.KEY_DENOISE_LOW_THRESHOLD_ID, m_denoiseValues[(int)m_denoise, 0]);
                _dev.setParameter(KeyParameter.KEY_DENOISE_HIGH_THRESHOLD_ID, m_denoiseValues[(int)m_denoise, 1]);
                _dev.setParameter(KeyParameter.KEY_DENOISE_ENABLE_ID, m_denoiseValues[(int)m_denoise, 2]);
            }
        }

        public void denoiseOff(Device _dev)
        {
            m_denoise = Denoise.Off;
            // The selection is kept even when _dev is null, so a later updateDenoiseFromCtrl call
            // with a device sends it.
            updateDenoiseFromCtrl(_dev);
        }

        public void denoiseStd(Device _dev)
        {
            m_denoise = Denoise.Standard;
            updateDenoiseFromCtrl(_dev);
        }

        public void denoiseHigh(Device _dev)
        {
            m_denoise = Denoise.High;
            updateDenoiseFromCtrl(_dev);
        }
       
    }
}
