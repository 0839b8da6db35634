/*
 * Maps hardware keys to the commands of Commands.cs. The map is kept in
 * Configuration.ShortcutKeys as "Key=Command" pairs separated by ';' (for example
 * "D5=Play_Pause;F6=Volume_Up"); a key that is not mapped is left to the view. Escape is the back
 * key in every view and goes back through CommandManager.CmdGoBack.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Objects
{
    internal static class ShortcutKeyManager
    {
        private static readonly Dictionary<Commands, CommandHandler> m_Handlers = new Dictionary<Commands, CommandHandler>();
        private static Dictionary<Keys, Commands> m_KeyMap;
        private static int m_LastBackTime = Environment.TickCount - 1000;

        static ShortcutKeyManager()
        {
            m_Handlers[Commands.Play_Pause] = CommandManager.CmdPlayPause;
            m_Handlers[Commands.Short_Skip_Forward] = CommandManager.CmdShortSkipForward;
            m_Handlers[Commands.Short_Skip_Back] = CommandManager.CmdShortSkipBack;
            m_Handlers[Commands.Long_Skip_Forward] = CommandManager.CmdLongSkipForward;
            m_Handlers[Commands.Long_Skip_Back] = CommandManager.CmdLongSkipBack;
            m_Handlers[Commands.GoTo_End_Of_Track] = CommandManager.CmdGoToTheEndOfTrack;
            m_Handlers[Commands.Next_Track] = CommandManager.CmdPlayNextTrack;
            m_Handlers[Commands.Prev_Track] = CommandManager.CmdPlayPreviousTrack;
            m_Handlers[Commands.Exit] = CommandManager.CmdExitApplication;
            m_Handlers[Commands.Volume_Up] = CommandManager.CmdVolumeUp;
            m_Handlers[Commands.Volume_Down] = CommandManager.CmdVolumeDown;
            m_Handlers[Commands.Stop] = CommandManager.CmdStop;
            m_Handlers[Commands.RefreshFeeds] = CommandManager.CmdRefreshFeeds;
            m_Handlers[Commands.TogglePlaylist] = CommandManager.CmdTogglePlaylist;
        }

        private static Dictionary<Keys, Commands> KeyMap
        {
            get
            {
                if (m_KeyMap == null)
                {
                    m_KeyMap = new Dictionary<Keys, Commands>();
                    foreach (string pair in Configuration.ShortcutKeys.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] parts = pair.Split('=');
                        try
                        {
                            m_KeyMap[(Keys)Enum.Parse(typeof(Keys), parts[0], true)] = (Commands)Enum.Parse(typeof(Commands), parts[1], true);
                        }
                        catch (Exception)
                        {
                            CoreHelper.WriteLogEntry("Ignoring invalid shortcut key mapping: " + pair);
                        }
                    }
                }
                return m_KeyMap;
            }
        }

        /// <summary>
        /// Runs the command mapped to the key; false when the key is not mapped.
        /// </summary>
        public static bool HandleKey(Keys key)
        {
            if (key == Keys.Escape)
            {
                GoBackOnce(CommandManager.CmdGoBack);
                return true;
            }
            Commands command;
            if (!KeyMap.TryGetValue(key, out command))
                return false;
            m_Handlers[command]();
            return true;
        }

        /// <summary>
        /// One press of Escape reaches both the view's key-down (or its back event) and the form's
        /// key-press (after the screen transition): only the first of them goes back.
        /// </summary>
        public static void GoBackOnce(CommandHandler goBack)
        {
            if (Environment.TickCount - m_LastBackTime > 250)
                goBack();
            m_LastBackTime = Environment.TickCount;
        }

        /// <summary>
        /// The key mapped to the command, or Keys.None.
        /// </summary>
        public static Keys GetKey(Commands command)
        {
            foreach (KeyValuePair<Keys, Commands> mapping in KeyMap)
                if (mapping.Value == command)
                    return mapping.Key;
            return Keys.None;
        }

        /// <summary>
        /// Maps the key to the command, in place of the command's and the key's earlier mappings;
        /// Keys.None clears the command's mapping.
        /// </summary>
        public static void SetKey(Commands command, Keys key)
        {
            Keys old = GetKey(command);
            if (old != Keys.None)
                KeyMap.Remove(old);
            if (key != Keys.None && key != Keys.Escape)
                KeyMap[key] = command;
        }

        public static void SaveMappings()
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<Keys, Commands> mapping in KeyMap)
                pairs.Add(mapping.Key + "=" + mapping.Value);
            Configuration.ShortcutKeys = string.Join(";", pairs.ToArray());
        }
    }
}
