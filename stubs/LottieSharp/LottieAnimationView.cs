// Stand-in, not the real library: LottieSharp (the Lottie animation player) is not
// served by any registry here. This is a plain control with the one member the pages
// call; it plays nothing. See README, "Stand-ins".
using System.Windows.Controls;

namespace LottieSharp.WPF
{
    public class LottieAnimationView : Control
    {
        public void StopAnimation()
        {
            Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
