/*
 * Toolbar code-behind that turns button clicks into calls and property changes on the LibraryModel
 * of the LibraryView held in DataContext. Import buttons call the view's import methods, filter
 * buttons flip boolean states on the model, and grouping and sorting buttons are told apart by
 * their Name and mapped to enum values. Each handler first casts DataContext and does nothing when
 * it is not a LibraryView, so clicks before the view is bound are ignored.
 */
namespace SmartMovie {
    using System.Windows;
    using System.Windows.Controls;

    public partial class LibraryBar : UserControl {

        public LibraryBar() {
            InitializeComponent();
        }

        private void Import_Click(object sender, RoutedEventArgs e) {
            var libraryView = DataContext as LibraryView;
            if (libraryView != null) {
                libraryView.Import();
            }
        }

        private void ImportFolders_Click(object sender, RoutedEventArgs e) {
            var libraryView = DataContext as LibraryView;
            if (libraryView != null) {
                libraryView.ImportFolders();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            
        }

        private void ShowVideo(object sender, RoutedEventArgs e) {
            var libraryView = DataContext as LibraryView;
            if (libraryView != null) {
                // Each show-button flips the current model flag, so a second click undoes the
                // first; the button's own checked state is never read here.
                libraryView.LibraryModel.VideoButtonState = !libraryView.LibraryModel.VideoButtonState;
            }
        }

        private void ShowPhoto(object sender, RoutedEventArgs e) {
            var libraryView = DataContext as LibraryView;
            if (libraryView != null) {
                libraryView.LibraryModel.PhotoButtonState = !libraryView.LibraryModel.PhotoButtonState;
            }
        }

        private void GroupByButton_Click(object sender, RoutedEventArgs e) {
            // The sender must be a StateButton, and its XAML Name picks the grouping: a button
            // named groupByMonth, for example, sets GroupType to Month.
            var btn = sender as StateButton;
            var libraryView = DataContext as LibraryView;
            if(btn == null || libraryView == null) {
                return;
            }
            switch (btn.Name) {
                case "groupByYear":
                    libraryView.LibraryModel.GroupType = GroupByEnum.Year;
                    break;
                case "groupByMonth":
                    libraryView.LibraryModel.GroupType = GroupByEnum.Month;
                    break;
                case "groupByDay":
                    libraryView.LibraryModel.GroupType = GroupByEnum.Day;
                    break;
                case "groupByFace":
                    libraryView.LibraryModel.GroupType = GroupByEnum.Face;
                    break;
                case "groupByNone":
                    libraryView.LibraryModel.GroupType = GroupByEnum.None;
                    break;
                case "groupByType":
                    libraryView.LibraryModel.GroupType = GroupByEnum.FileType;
                    break;
                // Names not listed leave GroupType unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Choosing the sort already in use turns its direction around.
        /// </summary>
        private void SortByButton_Click(object sender, RoutedEventArgs e) {
            var btn = sender as StateButton;
            var libraryView = DataContext as LibraryView;
            if (btn == null || libraryView == null) {
                return;
            }
            // Only the exact name sortByName selects Name; any other StateButton wired to this
            // handler selects Duration.
            libraryView.LibraryModel.SortType = btn.Name == "sortByName" ? SortByEnum.Name : SortByEnum.Duration;
        }

        private void ShowIsSelected(object sender, RoutedEventArgs e) {
            var libraryView = DataContext as LibraryView;
            if (libraryView != null) {
                // IsRetainSelectState is set before the toggle, so it is already true when the
                // IsSelectedButtonState setter runs.
                libraryView.LibraryModel.IsRetainSelectState = true;
                libraryView.LibraryModel.IsSelectedButtonState = !libraryView.LibraryModel.IsSelectedButtonState;
            }
        }

        private void ShowIsUsed(object sender, RoutedEventArgs e) {
            var libraryView = DataContext as LibraryView;
            if (libraryView != null) {
                // Same order as ShowIsSelected: the retain flag goes first, then the used filter
                // flips.
                libraryView.LibraryModel.IsRetainSelectState = true;
                libraryView.LibraryModel.IsUsedButtonState = !libraryView.LibraryModel.IsUsedButtonState;
            }
        }

        private void ShowFavorite(object sender, RoutedEventArgs e) {
            var libraryView = DataContext as LibraryView;
            if (libraryView != null) {
                libraryView.LibraryModel.FavoriteButtonState = !libraryView.LibraryModel.FavoriteButtonState;
            }
        }
    }
}
