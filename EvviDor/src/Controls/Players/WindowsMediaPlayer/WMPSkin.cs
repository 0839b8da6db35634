/*
 * Describes one player skin file by name and path, and reads its size and orientation lazily by
 * scanning the file for Dimensions and Orientation lines. Equality and hashing use the path alone,
 * so lists find a skin by location whatever its name or IsCurrent flag.
 */
namespace symenia.Mobile.EvviDor.Controls.Players.WindowsMediaPlayer
{
    using symenia.Mobile.EvviDor.Objects;
    using System.IO;
    using System.Text.RegularExpressions;

    public class WMPSkin : ISkin
    {
        string m_Name;
        string m_Path;
        bool m_IsCurrent;

        System.Drawing.Size m_CurrentSkinSize = new System.Drawing.Size(0, 0);
        /// <summary>
        /// Unknown means the file has not been read yet; ReadSkin always replaces it, so each
        /// instance scans its file at most once for its orientation.
        /// </summary>
        private Helpers.PlayerSkinOrientation m_Orientation = Helpers.PlayerSkinOrientation.Unknown;

        /// <summary>
        /// A null name is taken from the file name, for example Blue from a path ending in
        /// Blue.skn.
        /// </summary>
        public WMPSkin(string i_Name, string i_Path, bool i_IsCurrent)
        {
            if (i_Name != null)
            {
                m_Name = i_Name;
            }
            else
            {
                m_Name = Path.GetFileNameWithoutExtension(i_Path);
            }

            m_Path = i_Path;

            m_IsCurrent = i_IsCurrent;
        }

        public WMPSkin(FileInfo i_skinFile, bool i_IsCurrent)
        {
            m_Name = Path.GetFileNameWithoutExtension(i_skinFile.FullName);
            m_Path = i_skinFile.FullName;
            m_IsCurrent = i_IsCurrent;
        }
		#region ISkin Members

		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		public string SkinPath
		{
			get
			{
				return m_Path;
			}
			set
			{
				m_Path = value;
			}
		}

		public bool IsCurrent
		{
			get
			{
				return m_IsCurrent;
			}
			set
			{
				m_IsCurrent = value;
			}
		}

        public System.Drawing.Size SkinSize
        {
            get
            {
                // Scans only while the height is still 0, which is before this skin has read its
                // file.
                if (m_CurrentSkinSize.Height == 0)
                {
                    this.ReadSkin();
                }

                return m_CurrentSkinSize;
            }
        }

        public Helpers.PlayerSkinOrientation SkinOrientation
        {
            get
            {
                if (m_Orientation == Helpers.PlayerSkinOrientation.Unknown)
                {
                    this.ReadSkin();
                }
                return m_Orientation;
            }
        }

		#endregion

        public override string ToString()
        {
            // Reading SkinOrientation here can open the skin file; the result looks like Blue
            // (Landscape).
            return string.Format("{0} ({1})", Name, SkinOrientation);
        }

        public override int GetHashCode()
        {
            return m_Path.GetHashCode();
        }

        /// <summary>
        /// Paths are compared with object.Equals, so two skins whose paths are both null also count
        /// as equal.
        /// </summary>
        public override bool Equals(object obj)
        {

            if (this == obj) return true;

            WMPSkin otherInstance = obj as WMPSkin;
            if (otherInstance == null) return false;
			if (!object.Equals(m_Path, otherInstance.m_Path)) return false;

            return true;
        }

        /// <summary>
        /// Starts from defaults of 240 by 43 and Portrait, which are kept when the file is absent,
        /// lacks the lines or cannot be read. Lines are read until both values are found or the
        /// stream ends; any exception, such as on an empty file where ReadLine returns null, ends
        /// the scan silently, and the reader is still closed.
        /// </summary>
        private void ReadSkin()
        {
            StreamReader sr = null;

            m_CurrentSkinSize.Width  = 240;
            m_CurrentSkinSize.Height = 43;

            m_Orientation = Helpers.PlayerSkinOrientation.Portrait;

            bool isSizeFound = false;
            bool isOrientationFound = false;
            try
            {
                if (File.Exists(this.SkinPath))
                {
                    sr = File.OpenText(SkinPath);

                    do
                    {
                        string skinLine = sr.ReadLine().Trim();
                        // Matches a line like Dimensions 320, 60, giving width 320 and height 60;
                        // each number has one to three digits, and case is ignored.
                        Match sizeMatch = Regex.Match(skinLine, @"Dimensions\s*(?<X>\d{1,3}),\s*(?<Y>\d{1,3})", RegexOptions.IgnoreCase);

                        if (sizeMatch.Success)
                        {
                            string x = sizeMatch.Groups["X"].Value;
                            string y = sizeMatch.Groups["Y"].Value;

                            m_CurrentSkinSize.Width = int.Parse(x);
                            m_CurrentSkinSize.Height = int.Parse(y);
                            isSizeFound = true;
                        }

                        // Only the words Portrait or Landscape match, in any case; Landscape
                        // selects Landscape and the other word selects Portrait.
                        Match orientationMatch = Regex.Match(skinLine, @"Orientation\s*(?<Orientation>Portrait|Landscape)", RegexOptions.IgnoreCase);
                        if (orientationMatch.Success)
                        {
                            if (string.Compare(orientationMatch.Groups["Orientation"].Value, "Landscape", true) == 0)
                                m_Orientation = Helpers.PlayerSkinOrientation.Landscape;
                            else
                                m_Orientation = Helpers.PlayerSkinOrientation.Portrait;
                            isOrientationFound = true;
                        }

                    } while (!sr.EndOfStream && (!isSizeFound || !isOrientationFound));
                }
            }
            catch
            {
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }
    }
}
