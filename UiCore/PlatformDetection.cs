using System;
using System.Runtime.InteropServices;
using System.Text;

namespace symenia.Mobile.EvviDor.UiCore
{
    /// <summary>
    /// Tells the two Windows Mobile platforms apart the way the device itself reports them:
    /// SystemParametersInfo(SPI_GETPLATFORMTYPE) answers "PocketPC" (touch screen) or
    /// "SmartPhone" (keys only). The answer is read once and kept.
    /// </summary>
    public static class PlatformDetection
    {
        #region DllImports
        private const uint SPI_GETPLATFORMTYPE = 257;

        [DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int SystemParametersInfo(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);
        #endregion

        private static string m_PlatformType;

        /// <summary>
        /// The platform type as the device names it; empty if the device does not say.
        /// </summary>
        private static string PlatformType
        {
            get
            {
                if (m_PlatformType == null)
                {
                    StringBuilder sb = new StringBuilder(64);
                    m_PlatformType = SystemParametersInfo(SPI_GETPLATFORMTYPE, (uint)sb.Capacity * 2, sb, 0) != 0 ? sb.ToString() : String.Empty;
                }
                return m_PlatformType;
            }
        }

        public static bool IsPocketPC()
        {
            return String.Compare(PlatformType, "PocketPC", StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool IsSmartphone()
        {
            return String.Compare(PlatformType, "SmartPhone", StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
