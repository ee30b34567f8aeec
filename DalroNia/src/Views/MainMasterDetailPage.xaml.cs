/*
 * Code-behind for a Prism master-detail shell that, while visible, lets CloseMasterEvent show or
 * hide the menu pane and routes back presses to its view model.
 */
using Prism;
using Prism.Events;
using Prism.Ioc;
using DalroNia.Events;
using DalroNia.ViewModels;

namespace DalroNia.Views
{
    public partial class MainMasterDetailPage : global::Xamarin.Forms.MasterDetailPage
    {
	private readonly IEventAggregator _eventAggregator;

        public MainMasterDetailPage()
        {
            InitializeComponent();
	      _eventAggregator = PrismApplicationBase.Current.Container.Resolve<IEventAggregator>();
        }

	protected override bool OnBackButtonPressed()
	{
	    (BindingContext as MainMasterDetailPageViewModel)?.OnBackButtonPressed();
	    // Returning true suppresses default back handling, even when no view model is bound.
	    return true;
	}

	protected override void OnAppearing()
	{
	    _eventAggregator.GetEvent<CloseMasterEvent>().Subscribe(CloseMaster);
	}

	protected override void OnDisappearing()
	{
	    _eventAggregator.GetEvent<CloseMasterEvent>().Unsubscribe(CloseMaster);
	}


	private void CloseMaster(bool close)
	{
	    // A true payload hides the master pane; false shows it.
	    IsPresented = !close;
	}
    }
}
