using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SmartMovie
{
	/// <summary>
	/// Interaction logic for TagSelectCheckBox.xaml
	/// </summary>
	public partial class TagSelectCheckBox : Control
	{
		#region Fields

		private TextBlock textEdit;
		private TextBox inputTextBox;

		#endregion //Fields

		#region Properties

		/// <summary>
		/// Identifies the RootNodeIcon dependency property.
		/// </summary>
		public static readonly DependencyProperty RootNodeIconProperty = DependencyProperty.Register( "RootNodeIcon", typeof( Geometry ), typeof( TagSelectCheckBox ), new UIPropertyMetadata( null ) );

		/// <summary>
		/// Gets or sets the icon to display on the root node in the tree.
		/// </summary>
		public Geometry RootNodeIcon
		{
			get { return ( Geometry )GetValue( RootNodeIconProperty ); }
			set { SetValue( RootNodeIconProperty, value ); }
		}

		#endregion //Properties

		#region Constructors

		public TagSelectCheckBox()
		{
			InitializeComponent();
		}

		#endregion //Constructors

		#region Event Handlers

		/// <summary>
		/// Unsubscribing before subscribing keeps a single handler attached when Loaded fires more
		/// than once, as it does when the item is reloaded into the tree.
		/// </summary>
		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			Tag item = DataContext as Tag;
			item.PropertyChanged -= new PropertyChangedEventHandler( OnTagPropertyChanged );
			item.PropertyChanged += new PropertyChangedEventHandler( OnTagPropertyChanged );
		}

		/// <summary>
		/// The tag lets go of the item while it is unloaded; Loaded attaches the handler again.
		/// </summary>
		private void OnUnloaded( object sender, RoutedEventArgs e )
		{
			Tag item = DataContext as Tag;
			if( item != null )
				item.PropertyChanged -= new PropertyChangedEventHandler( OnTagPropertyChanged );
		}

		/// <summary>
		/// The handler moves from the old tag to the new one while the item is loaded.
		/// </summary>
		private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			Tag item = e.OldValue as Tag;
			if( item != null )
				item.PropertyChanged -= new PropertyChangedEventHandler( OnTagPropertyChanged );
			item = e.NewValue as Tag;
			if( item != null && IsLoaded )
				OnLoaded( sender, null );
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			textEdit = Template.FindName( "PART_textEdit", this ) as TextBlock;
			inputTextBox = Template.FindName( "inputTextBox", this ) as TextBox;

			if( inputTextBox != null )
			{
				inputTextBox.KeyDown += new KeyEventHandler( OnTextBoxKeyDown );
			}
		}

		private void OnPreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			SetTreeViewItemSelection( true );
		}

		#endregion //Event Handlers

		#region Private Methods

		/// <summary>
		/// Selects both the Tag model and its TreeViewItem container, then saves the tag's ID under
		/// Library/TagID so the last selected tag is restored. Nothing happens when there is no
		/// TreeViewItem ancestor.
		/// </summary>
		private void SetTreeViewItemSelection( bool selected )
		{
			TreeViewItem item = VisualTree.FindAssignableParent<TreeViewItem>( this ); //Get TreeViewItem parent item
			if( item != null )
			{
				Tag tag = DataContext as Tag;
				tag.IsSelected = selected;
				item.IsSelected = selected;

				ISettings settings = PublicInterface.Get<ISettings>();
				if( settings != null )
					settings.WriteSettingUInt( "Library", "TagID", tag.TagID );
			}
		}

		void OnTagPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			Tag tag = DataContext as Tag;
			if( tag == null )
				return;// We are detaching from the DataContext, and forcing the PropertyChanged event without a valid DataContext.
			// Only the switch into edit mode is handled here. The text box starts with the current
			// label.
			if( e.PropertyName == "IsChangingFolderName"
				&& tag.IsChangingFolderName == true )
			{
				inputTextBox.Text = tag.ShortLabel;

				// Focus is deferred to Input priority because the trigger that makes the text box
				// visible has not applied yet. Focusing a collapsed TextBox at this point would
				// fail.
				Dispatcher.BeginInvoke( DispatcherPriority.Input
					, new Action( () =>
					{
						inputTextBox.Focus();
						inputTextBox.SelectAll();
					} ) );
			}
		}

		private void OnTextBoxKeyDown( object sender, KeyEventArgs e )
		{
			if( e.Key == Key.Tab )
				e.Handled = true;
		}

		private void InputTextBox_KeyDown( object sender, KeyEventArgs e )
		{
			if( e.Key == Key.Return )
			{
				Tag tag = DataContext as Tag;
				if( tag == null )
					return;

				// Setting this flag first makes InputTextBox_LostFocus return early, so the rename
				// is not finished a second time when the edit ends and focus leaves.
				tag.TextBoxWillLoseFocus = true;
				InputFinish();
				e.Handled = true;
			}
		}

		private void InputTextBox_LostFocus( object sender, RoutedEventArgs e )
		{
			Tag tag = DataContext as Tag;
			if( tag == null )
				return;
			if( tag.TextBoxWillLoseFocus )
				return;

			// An unchanged name just leaves edit mode, with no validation and no database write.
			if( inputTextBox.Text == tag.ShortLabel )
			{
				tag.IsChangingFolderName = false;
				return;
			}
			// Call InputFinish() only when the user finishes text editing by clicking outside the text box.
			InputFinish();
		}

		private void InputFinish()
		{
			Tag tag = DataContext as Tag;
			if( tag == null )
				return;

			// Only Ok writes to the database. NameAlreadyExists shows a warning, and EmptyName
			// silently drops the edit. In every case edit mode ends below.
			TagValidationResult valResult = CheckName.CheckFolderNameValidate( inputTextBox.Text );

			if( valResult == TagValidationResult.Ok )
			{
				IAssetDb db = PublicInterface.Get<IAssetDb>();
				db.UpdateTagName( inputTextBox.Text, tag.TagID );
				// Reloads the tag so ShortLabel reflects the name just stored.
				tag.Refresh();
			}
			else if( valResult == TagValidationResult.NameAlreadyExists )
			{
				HRMessageBox warningMsg = new HRMessageBox();
				string caption = StringTranslator.GetString( "Library.Tag.Rename" );
				string message = StringTranslator.GetString( "NewFolderWindow.AlreadyExists" );

				warningMsg.Topmost = true;
				warningMsg.Show( caption, message, MessageBoxButton.OK, false );
			}

			tag.IsChangingFolderName = false;
		}

		#endregion
	}
}
