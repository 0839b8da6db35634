/*
 * Contract for a settings page: loading its values, checking and saving them, and flagging a
 * repository reload.
 */
using System;
using System.Windows.Forms;

namespace symenia.Mobile.EvviDor.Forms.Settings
{
    public interface ISettingsPage
    {
        Boolean CheckAndSaveSettings();
        void LoadPageSettings();
        Boolean ShouldReloadRepositoryOnDone { get; }
	}
}
