using WelnoRio.Analysis.Analytes;
using WelnoRio.Serialization.Application;
using WelnoRio.UI.Analytes;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WelnoRio.UI
{
    /// <summary>
    /// class to handle the construction and the selection of the Analytes menu items
    /// </summary>
    public class ContaminantMenu : ToolStripMenuItem
    {
        //declare private vars
        private bool m_bRebuildContaminantMenu = false;

        //declare public properties
        #region "proeprties"

        /// <summary>
        /// define a handler for the analyte refresh button on the analyte menu
        /// </summary>
        private EventHandler RefreshEventHandler { get; set; }
        /// <summary>
        /// define a handler for the analyte selection using the analytes menu
        /// </summary>
        private EventHandler AnalyteSelectEventHandler { get; set; }

        /// <summary>
        /// Define the top level Analyte Menu item
        /// </summary>
        protected ToolStripMenuItem TopLevelMenu { get; set; }
        /// <summary>
        /// Retrieve the sub-menus for the Analytes
        /// </summary>
        protected AnalyteList CurrentAnalyteList { get; set; }

        /// <summary>
        /// Get the Flag to rebuild the list of Analytes in the analyte menu.  Set in the Analyte Directory Watcher.
        /// </summary>
        public bool RebuildContaminantMenu
        {
            // Nothing here clears this flag; once a change is seen it stays true until a caller
            // sets it to false.
            get { return m_bRebuildContaminantMenu; }
            set { m_bRebuildContaminantMenu = value;}
        }
        #endregion

        /// <summary>
        /// Constructor for the classes the take care of analyte menus and their selection
        /// </summary>
        /// <param name="menu">Top level main menu item to attach the analytes too</param>
        /// <param name="analyteToolStripMenuItem_Click">Event Handler for user selection of an Analyte</param>
        /// <param name="refreshToolStripMenuItem_Click">Event Handler for a user selection of a "refresh" item</param>
        public ContaminantMenu(ToolStripMenuItem menu, EventHandler analyteToolStripMenuItem_Click, EventHandler refreshToolStripMenuItem_Click)
        {
            // Assign handlers for the clicked event of the analyte menu items
            AnalyteSelectEventHandler = analyteToolStripMenuItem_Click;
            RefreshEventHandler = refreshToolStripMenuItem_Click;
            TopLevelMenu = menu;

            // Started from the constructor, so every instance starts its own watcher on
            // AnalytesPath, whatever the spectrometer type.
            SetupAnalyteDirectoryWatcher();
        }


        /// <summary>
        /// Builds the Analytes menu as well as going ahead and building and return an analyte.
        /// The analyte returned is the first analyte which the user has selected from the Analyte Menu.
        /// </summary>
        /// <param name="strLastAnalyte">Name of the last analyte that was selected previously. If its an empty string or not an analyte name then the first analyte in the analyte menu will be used.</param>
        /// <param name="al">Pointer to the <see cref="AnalyteList" /> if known. If null then it will be selected from AnalytesPath in WelnoRio.Serialization.</param>
        /// <returns>Pointer to the <see cref="Analyte"/> that represents the last selected Analyte from the Analyte Menu</returns>
        public Analyte BuildAnalyteMenuItems(string strLastAnalyte, string spectrometerTypeName, AnalyteList al = null)
        {
            // Check if the menu control is valid. It so not, then early exit.
            if (TopLevelMenu == null)
            {
                // Returns before CurrentAnalyteList is set, so SelectAnalyte will also return null
                // until a build succeeds with a menu.
                return null;
            }

            // Get the list of Analytes available
            CurrentAnalyteList = al == null ? new AnalyteList(BaseApplicationSettings.AnalytesPath, spectrometerTypeName) : al;

            //Clear out the analyte menu
            TopLevelMenu.DropDownItems.Clear();

            // Get the menu tree to populate the Analytes menu
            TopLevelMenu.DropDownItems.AddRange(CurrentAnalyteList.Items.GetToolStripMenu(AnalyteSelectEventHandler, spectrometerTypeName));

            // Add the Refresh & Edit buttons to the Analytes menu
            AddAnalyteRefreshMenuItems();

            // Check to see if LAST_ANALYTE is a valid analyte and stor that in the toolstrip menu
            // First, due basic validity checks, if it's null then use
            // the first analyte in the Analyte list

            if (string.IsNullOrEmpty(strLastAnalyte)
                || (CurrentAnalyteList.Items.GetAliFromDisplayName(strLastAnalyte) == null))
                strLastAnalyte = CurrentAnalyteList.Items.First().DisplayName;

            // Check the last analyte used in the Analytes Menu
            CheckSelectedAnalyte(strLastAnalyte);

            // Load and return the last selected analyte
            return Analyte.Load(CurrentAnalyteList.Items.GetAliFromDisplayName(strLastAnalyte).FileName);
        }



        /// <summary>
        /// Marks the specified analyte as checked (true)
        /// </summary>
        /// <param name="strLastAnalyte">display name of the analyte assumed unique in the list.</param>
        /// <param name="items">first toplevel item</param>
        private void CheckSelectedAnalyte(string strLastAnalyte, ToolStripMenuItem items = null)
        {
            // A null argument marks the first call; recursive calls pass the submenu being
            // searched.
            if (items == null)
            {
                items = TopLevelMenu;
            }

            // Depth-first search that stops at the first match in the current level. A match in a
            // submenu returns only from that recursive call, so the loop above keeps searching
            // siblings, which is harmless while display names are unique.
            foreach (var tsmi in items.DropDownItems.OfType<ToolStripMenuItem>())
            {
                var ali = CurrentAnalyteList.Items.GetAliFromDisplayName(tsmi.Text);
                // Lookup by item text means separators are skipped and the Refresh and Manage
                // entries match no analyte, so group and command items are only recursed into.
                if (ali?.DisplayName == strLastAnalyte)
                {
                    // Only sets a check; clearing older checks is left to
                    // UncheckAllToolStripMenuItems.
                    tsmi.Checked = true;
                    return;
                }
                else
                {
                    CheckSelectedAnalyte(strLastAnalyte, tsmi);
                }
            }
        }

        /// <summary>
        /// Adds the Analyte Menu selection items
        /// </summary>
        public void AddAnalyteRefreshMenuItems()
        {
            //Add in the refresh button at the end of the analyte list
            TopLevelMenu.DropDownItems.Add(new ToolStripSeparator());
            //Add in the database refresh item to the toolstrip menu
            TopLevelMenu.DropDownItems.Add("&Refresh", null, RefreshEventHandler);
            // Add in the open folder button
            TopLevelMenu.DropDownItems.Add(new ToolStripMenuItem("&Manage Analytes", null, openFolderContaminantToolStripMenuItem_Click));
        }

        /// <summary>
        /// Event handler to open the Analyte folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void openFolderContaminantToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the folder in the shell's default handler; this is the same path the watcher
            // monitors.
            Process.Start(BaseApplicationSettings.AnalytesPath);
        }


        /// <summary>
        /// Set all other Analytes unselected in the Analytes Menu
        /// </summary>
        /// <param name="clicked_item">Not Checked if null</param>
        /// <param name="items">top level menu with Analyte subitems</param>
        public void UncheckAllToolStripMenuItems(ToolStripMenuItem clicked_item, ToolStripMenuItem items = null)
        {
            // Check for early exit
            if (clicked_item == null) return;

            // As in CheckSelectedAnalyte, null means start at the top-level menu.
            if (items == null)
            {
                items = TopLevelMenu;
            }
            // Uncheck Menu Items
            foreach (var obj in items.DropDownItems)
            {
                var tsmi = obj as ToolStripMenuItem;
                if (tsmi != null)
                {
                    // The clicked item is neither unchecked nor descended into, so any checks
                    // under it are left alone.
                    if (tsmi != clicked_item)
                    {
                        tsmi.Checked = false;
                        // Recurses into every other item so checks nested in analyte groups are
                        // cleared too.
                        UncheckAllToolStripMenuItems(clicked_item, tsmi);
                    }
                }
            }
        }

        /// <summary>
        /// Select an Analyte from the Analyte List
        /// </summary>
        /// <param name="tsmi">Toolstrip item that represents the Analyte to select from the list.</param>
        /// <returns>pointer to the selected analyte</returns>
        public Analyte SelectAnalyte(ToolStripMenuItem tsmi)
        {
            // Stays null when there is no item or no list has been built yet; the caller must
            // handle a null analyte.
            Analyte analyte = null;
            // Check for valid items tsmi, surprisingly it has been seen to be null and we should handle this gracefully and just do nothing.
            if (tsmi != null)
            {
                if (CurrentAnalyteList != null)
                {
                    // The item is checked before loading, so it stays checked even if the load
                    // fails.
                    tsmi.Checked = true;
                    // The conditional access passes a null file name when the text names no
                    // analyte, e.g. the Refresh entry; what Load does with that is up to Analyte.
                    analyte = Analyte.Load(CurrentAnalyteList.Items.GetAliFromDisplayName(tsmi.Text)?.FileName);
                }
            }
            return analyte;
        }


        /// <summary>
        ///     Method gets name of currently selected analyte from analyte menu.
        /// </summary>
        /// <param name="sender">
        ///     Menu item holding the analyte items
        /// </param>
        public static string GetCurrentSelectedAnalyteDisplayName(object sender)
        {
            // Any sender that is not a menu item, including null, yields an empty string rather
            // than an exception.
            var tsmi = sender as ToolStripMenuItem;
            if (tsmi == null)
            {
                return string.Empty;
            }

            // Like the check and uncheck methods, the search goes into the group submenus.
            foreach (var obj in tsmi.DropDownItems)
            {
                var item = obj as ToolStripMenuItem;
                if (item != null)
                {
                    if (item.Checked)
                    {
                        // Returns the first checked item in menu order; if several are checked,
                        // the later ones are ignored.
                        return item.Text;
                    }
                    var strInGroup = GetCurrentSelectedAnalyteDisplayName(item);
                    if (strInGroup != string.Empty)
                    {
                        return strInGroup;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The watcher lives only in this local; its subscriptions to the instance handler are what
        /// tie it to this menu. Only the top level of AnalytesPath is watched, and the path must
        /// exist when the constructor runs.
        /// </summary>
        private void SetupAnalyteDirectoryWatcher()
        {
            // A watched file system with filters for Analyte all files in the Analyte directory.
            var watcher = new FileSystemWatcher
            {
                Path = BaseApplicationSettings.AnalytesPath,
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.LastWrite
                     | NotifyFilters.FileName | NotifyFilters.DirectoryName
            };

            // Bind the specific changes (Change, Create, Delete, Rename)
            watcher.Changed += new FileSystemEventHandler(OnAnalyteChanged);
            watcher.Created += new FileSystemEventHandler(OnAnalyteChanged);
            watcher.Deleted += new FileSystemEventHandler(OnAnalyteChanged);
            watcher.Renamed += new RenamedEventHandler(OnAnalyteChanged);

            // Begin watching.
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Event handler to receive update from Analyte File Watcher for any file monitored in the Analyte Directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnAnalyteChanged(Object source, FileSystemEventArgs e)
        {
            // Set the flag to rebuild the menu
            m_bRebuildContaminantMenu = true;
        }
    }
}
