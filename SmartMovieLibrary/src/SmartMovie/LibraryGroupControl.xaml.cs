/*
 * Code-behind that links a control to the LibraryGroup in its DataContext, and every handler does
 * nothing when the DataContext is anything else. Loading and unloading keep the shared
 * PreviewRecordIDList on LibraryFunctions in step with the group's selected items. The buttons
 * flip the group's own select and expand flags, or set the expand state held on LibraryFunctions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SmartMovie
{
    public partial class LibraryGroupControl : System.Windows.Controls.UserControl
    {
        public LibraryGroupControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is LibraryGroup libraryGroup)
            {
                foreach (var libraryItem in libraryGroup.DBItems)
                {
                    // The Contains check stops a record ID from being added twice, for example
                    // when the control loads again or the ID is already in the list.
                    if (libraryItem.IsSelected && !libraryGroup.LibraryFunctions.PreviewRecordIDList.Contains(libraryItem.RecordID))
                        libraryGroup.LibraryFunctions.PreviewRecordIDList.Add(libraryItem.RecordID);
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is LibraryGroup libraryGroup)
            {
                foreach (var libraryItem in libraryGroup.DBItems)
                {
                    // This undoes the load step, but only for items that are selected when the
                    // control unloads.
                    if (libraryItem.IsSelected && libraryGroup.LibraryFunctions.PreviewRecordIDList.Contains(libraryItem.RecordID))
                        libraryGroup.LibraryFunctions.PreviewRecordIDList.Remove(libraryItem.RecordID);
                }
            }
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is LibraryGroup libraryGroup)
            {
                libraryGroup.IsSelectAll = !libraryGroup.IsSelectAll;
            }
        }

        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is LibraryGroup libraryGroup)
            {
                // Both expand buttons open a closed group and close an open one.
                libraryGroup.ExpandState = libraryGroup.ExpandState == 0 ? 1 : 0;
            }
        }

        private void ExpandAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is LibraryGroup libraryGroup)
            {
                // This is set on the shared LibraryFunctions, not on this group, and uses the same
                // values as the toggle above: 1 for open and 0 for closed.
                libraryGroup.LibraryFunctions.GroupsExpandState = 1;
            }
        }

        private void CollapseAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is LibraryGroup libraryGroup)
            {
                libraryGroup.LibraryFunctions.GroupsExpandState = 0;
            }
        }
    }
}
