using System;
using System.Linq;
using Microsoft.Office.Core;

namespace UILibrary
{
    /// <summary>
    /// http://support.microsoft.com/kb/291205
    /// </summary>
    public class CommandBar
    {
        private object missing = System.Type.Missing;

        private string m_topMenuTag = "Office in Cloud#3131";
        private string m_showTag = "Office in Cloud#3132";
        private string m_updateTag = "Office in Cloud#3133";
        private string m_aboutTag = "Office in Cloud#3134";

        private CommandBarButton m_showMenu,
            m_updateMenu,
            m_aboutMenu;

        /// <summary>
        /// adds the menu item
        /// </summary>
        /// <param name="parent">The parent menu object</param>
        /// <param name="title">The caption of the menu</param>
        /// <returns>Command menu item</returns>
        private CommandBarButton addMenuItem(CommandBarPopup parent, string title)
        {
            // The last argument makes the button temporary, so it vanishes when the application
            // closes and must be rebuilt on each load.
            var menuItem = (CommandBarButton)parent.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);

            // The leading ampersand makes the first letter of the caption its keyboard access key.
            menuItem.Caption = "&" + title;

            return menuItem;
        }

        /// <summary>
        /// Removes the menu bar
        /// </summary>
        /// <param name="activeMenuBar">The active menu bar</param>
        public void removeBar(Microsoft.Office.Core.CommandBar activeMenuBar)
        {

            try
            {
                // Searching recursively by tag finds the menu wherever it sits in the bar, so a
                // copy left by an earlier load is still found.
                CommandBarPopup topMenuItem = (CommandBarPopup)activeMenuBar.FindControl(Microsoft.Office.Core.MsoControlType.msoControlPopup,
                     System.Type.Missing, m_topMenuTag, true, true);

                if (topMenuItem != null)
                {
                    // Passing true deletes the menu only for this session, so it is not saved into
                    // the user's customisation.
                    topMenuItem.Delete(true);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the menu bar
        /// </summary>
        /// <param name="activeMenuBar">The active menu bar</param>
        /// <param name="showActionPane">Show action pane event handler</param>
        /// <param name="checkForUpdates">Check for updates event handler</param>
        /// <param name="showAbout">Show about event handler</param>
        public void buildMenuBar(Microsoft.Office.Core.CommandBar activeMenuBar, _CommandBarButtonEvents_ClickEventHandler showActionPane,
            _CommandBarButtonEvents_ClickEventHandler checkForUpdates,
            _CommandBarButtonEvents_ClickEventHandler showAbout)
        {
            try
            {
                // Remove any existing menu first
                removeBar(activeMenuBar);

                // Add a new top-level menu
                var topMenuItem = (CommandBarPopup)activeMenuBar.Controls.Add(MsoControlType.msoControlPopup,
                    missing, missing, activeMenuBar.Controls.Count, true);

                // Any exception, including from the removal step, is shown to the user instead of
                // being thrown to the host.
                if (topMenuItem != null)
                {
                    topMenuItem.Caption = "&" + Properties.Resources.AppName;
                    // This tag must match the one removeBar searches for, or every load would add
                    // another menu.
                    topMenuItem.Tag = m_topMenuTag;

                    m_showMenu = addMenuItem(topMenuItem, Properties.Resources.ShowMenuName);
                    m_updateMenu = addMenuItem(topMenuItem, Properties.Resources.UpdateMenuName);
                    m_aboutMenu = addMenuItem(topMenuItem, Properties.Resources.AboutMenuName);

                    m_showMenu.Tag = m_showTag;
                    m_updateMenu.Tag = m_updateTag;
                    m_aboutMenu.Tag = m_aboutTag;

                    // The buttons are kept in fields because a COM event sink on a local wrapper
                    // can be collected, after which Click no longer fires.
                    m_showMenu.Click += showActionPane;
                    m_updateMenu.Click += checkForUpdates;
                    m_aboutMenu.Click += showAbout;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

    }
}
