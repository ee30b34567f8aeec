/*
 * Makes the element named blinker pulse its opacity between 0.1 and 1 for as long as the bindable
 * IsAnimationRunning flag is true. Setting the property fires OnIsAnimationRunningChanged, which
 * starts or stops one prebuilt looping animation. Stopping only clears _running, so the cycle
 * already in progress plays to its end before the repeat callback returns false.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Blinker : ContentView
	{
        private Animation _blinkAnimation;
        /// <summary>
        /// Read by the repeat callback after each cycle; clearing it ends the looping without
        /// cutting off the current cycle.
        /// </summary>
        private bool _running;

        public static readonly BindableProperty IsAnimationRunningProperty = BindableProperty.Create(nameof(IsAnimationRunning),
            typeof(bool),
            typeof(Blinker),
            false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnIsAnimationRunningChanged);

        public bool IsAnimationRunning
        {
            get => (bool)GetValue(IsAnimationRunningProperty);
            set
            {
                SetValue(IsAnimationRunningProperty, value);
            }
        }

        static void OnIsAnimationRunningChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var blinker = (Blinker)bindable;

            if ((bool)newValue)
                blinker.StartAnimation();
            else
                blinker.StopAnimation();
        }

        public Blinker()
        {
            InitializeComponent();

            // Each child animation moves Opacity across its own range: fadeIn goes from 0.1 up to
            // 1, and fadeOut goes back down.
            Animation fadeIn = new Animation((e) => blinker.Opacity = e, 0.1, 1, Easing.CubicInOut);
            Animation fadeOut = new Animation((e) => blinker.Opacity = e, 1, 0.1, Easing.CubicInOut);

            _blinkAnimation = new Animation();
            // Children take fractions of the parent's length, so with the 2000 ms length below,
            // each fade lasts 1000 ms.
            _blinkAnimation.Add(0, 0.5, fadeIn);
            _blinkAnimation.Add(0.5, 1, fadeOut);
        }

        private void StartAnimation()
        {
            _running = true;
            // The repeat callback is checked at the end of every 2000 ms cycle and restarts the
            // cycle while _running is still true.
            _blinkAnimation.Commit(blinker, "Blink", rate: 16, length: 2000, finished: null, repeat: () => _running);
        }

        void StopAnimation()
        {
            _running = false;
        }
    }
}
