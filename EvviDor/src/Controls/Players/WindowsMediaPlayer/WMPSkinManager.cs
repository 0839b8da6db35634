/*
 * Manages the player skins for the control. The active skin is kept in a registry value, and the
 * skin that was active when first asked for is remembered in Configuration as the original.
 * InstalledSkins collects both, plus every .skn file in the Skins subfolders next to the
 * application whose orientation fits the screen. The skin list and the current skin are static
 * fields, so all instances share one cache that is filled on first use.
 */
namespace symenia.Mobile.EvviDor.Controls.Players.WindowsMediaPlayer
{
    using System;
    using symenia.Mobile.EvviDor.Objects;
    using symenia.Mobile.EvviDor.FeedCore;
    using System.IO;
    using System.Reflection;
    using Microsoft.Win32;

    class WMPSkinManager : SkinManagerBase, ISkinManager
    {
        private const string MEDIAPLAYER_SKIN_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MediaPlayer\Skins";
        private const string MEDIAPLAYER_SKIN_KEY = "OCXSkin";

        /// <summary>
        /// Scans one folder's .skn files; each is flagged IsCurrent when its full path equals the
        /// registry skin path, and the orientation check opens and parses every file.
        /// </summary>
        private SkinList GetDirectorySkins(DirectoryInfo i_directory)
        {
            SkinList skins = new SkinList();
            FileInfo[] files = i_directory.GetFiles("*.skn");
            WMPSkin availableSkin;
            foreach (FileInfo file in files)
            {
                availableSkin = new WMPSkin(file, (file.FullName == this.CurrentPlayerSkin.SkinPath));
                if (this.MatchesDeviceScreenOrientation(availableSkin))
                    skins.Add(availableSkin);
            }

            return skins;
        }

        public ISkin CurrentPlayerSkin
        {
            get
            {
                // Loaded from the registry only once; a missing value falls back to an empty
                // string, and the skin's name is derived from the path.
                if (m_CurrentSkin == null)
                {
                    string value = Registry.GetValue(MEDIAPLAYER_SKIN_PATH, MEDIAPLAYER_SKIN_KEY, "") as string;
                    m_CurrentSkin = new WMPSkin(null, value, true);
                }
                return m_CurrentSkin;
            }

            set
            {
                // Skins compare by path, so assigning an equal skin writes nothing and raises no
                // event; SkinChanged fires after the registry write but before m_CurrentSkin is
                // updated, so a handler that reads CurrentPlayerSkin still gets the old skin.
                if (!m_CurrentSkin.Equals(value))
                {
                    Registry.SetValue(MEDIAPLAYER_SKIN_PATH, MEDIAPLAYER_SKIN_KEY, value.SkinPath);
                    if (SkinChanged != null)
                    {
                        SkinChanged(value);
                    }
                    m_CurrentSkin = value;
                    foreach (ISkin skin in m_Skins)
                    {
                        skin.IsCurrent = skin.Equals(value);
                    }
                }
            }
        }

        public ISkin OriginalPlayerSkin
        {
            get
            {
                string skinPath = Configuration.OriginalPlayerSkinPath;

                // When nothing is stored yet, the current skin is saved as the original, so the
                // first call captures the skin active at that moment; later calls return a skin
                // named Default built from the stored path.
                if (skinPath == null || skinPath.Length == 0)
                {
                    this.OriginalPlayerSkin = this.CurrentPlayerSkin;
                    return this.CurrentPlayerSkin;
                }
                else
                {
                    return new WMPSkin("Default", skinPath, false);
                }
            }
            set
            {
                Configuration.OriginalPlayerSkinPath = value.SkinPath;
                Configuration.SaveSettings();
            }
        }

        public event SkinChangedEvent SkinChanged;

        static SkinList m_Skins = new SkinList();
        static ISkin m_CurrentSkin = null;

        public SkinList InstalledSkins
        {
            get
            {
                // Built only while empty: the original skin goes first and is not filtered by
                // orientation, then each Skins subfolder is scanned, and the current skin is added
                // if no listed skin has its path; skin files added or removed later are not picked
                // up.
                if (m_Skins.Count == 0)
                {
                    m_Skins.Add(this.OriginalPlayerSkin);

                    // CodeBase gives the executing assembly's location, so the Skins folder is
                    // looked up beside the application file.
                    string skinsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                    skinsPath += "\\Skins";
                    DirectoryInfo skinsDirectoryInfo = new DirectoryInfo(skinsPath);
                    if (skinsDirectoryInfo.Exists)
                    {
                        DirectoryInfo[] subDires = skinsDirectoryInfo.GetDirectories();
                        foreach (DirectoryInfo subDire in subDires)
                        {
                            m_Skins.AddRange(GetDirectorySkins(subDire));
                        }
                    }

                    if (!m_Skins.Contains(this.CurrentPlayerSkin))
                    {
                        m_Skins.Add(this.CurrentPlayerSkin);
                    }
                }

                return m_Skins;
            }
        }
    }
}
