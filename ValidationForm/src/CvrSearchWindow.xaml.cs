/*
 * Shows a modal dialog for choosing an organisation from search results. CreateInstance builds the
 * view model, binds it, places the window relative to the live view when that information exists,
 * and starts a search before the dialog opens. Callers then call ShowForResult and read
 * GetSelectedItem.
 */
using Model;
using Model.NgDP;
using System.Windows;
using System.Windows.Input;

namespace ValidationForm
{
	public partial class CvrSearchWindow : Window
	{
		private IUiStringProvider _uiStringProvider;
		private CvrSearchViewModel _viewModel;

		public bool? ShowForResult()
		{
			return ShowDialog();
		}

		public static CvrSearchWindow CreateInstance(INgDpLookup ngDpLookup, string searchString, string orgCvr, ILiveViewInfo liveViewInfo)
		{
			var cvrWindow = new CvrSearchWindow();
			cvrWindow._viewModel = new CvrSearchViewModel(ngDpLookup, searchString, orgCvr);
			cvrWindow.DataContext = cvrWindow._viewModel;
			var info = liveViewInfo?.GetLiveViewInfo();
			if (info != null)
			{
				// The window opens 100 down and 135 right of the live view's top-left corner.
				// Without that information it keeps its default position.
				cvrWindow.Top = info.Top + 100;
				cvrWindow.Left = info.Left + 135;
			}
			cvrWindow._viewModel.CheckCommand.Execute(cvrWindow); // Auto search
			return cvrWindow;
		}

		public CvrSearchWindow()
		{
			InitializeComponent();
			tbSearch.Focus();
		}

		public CvrSearchItem GetSelectedItem()
		{
			return _viewModel.SelectedCvrSearchItem;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (_viewModel.SelectedCvrSearchItem != null)
			{
				// Setting DialogResult closes the dialog. With no selection, the click leaves it
				// open.
				DialogResult = true;
			}
		}

		private void Button_Click_Cancel(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return || e.Key == Key.Enter)
			{
				// Each Enter press starts a new search, which cancels the one still running.
				_viewModel.CheckCommand.Execute(this);
			}
		}
	}
}
