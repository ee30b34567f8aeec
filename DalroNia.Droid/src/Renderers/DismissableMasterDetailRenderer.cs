/*
 * Android renderer for the app's master-detail page. It closes its drawers in two cases: when a
 * CloseMasterEvent is published through Prism's event aggregator, and when a touch on the renderer
 * ends.
 */
using Android.Content;
using Android.Views;
using Prism.Events;
using Prism.Ioc;
using DalroNia.Events;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalroNia.Views.MainMasterDetailPage), typeof(DalroNia.Droid.Renderers.DismissableMasterDetailRenderer))]

namespace DalroNia.Droid.Renderers
{
    internal class DismissableMasterDetailRenderer : MasterDetailPageRenderer
    {
        public DismissableMasterDetailRenderer(Context context): base(context)
        {
            ((App)Xamarin.Forms.Application.Current).Container.Resolve<IEventAggregator>()
                .GetEvent<CloseMasterEvent>()
                .Subscribe((close) => 
                {
                    // The event payload is ignored, so every publish closes the drawers.
                    CloseDrawers();
                });
            
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                CloseDrawers();
            }

            return base.OnTouchEvent(e);
        }
    }
}
