using Android.Content;
using Android.Views;
using SolnoNix.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SolnoNix.Controls.ImageEx), typeof(SolnoNix.Droid.ImageExRenderer))]
namespace SolnoNix.Droid
{
    /// <summary>
    /// Android renderer for ImageEx: a touch down calls OnPressed, and a touch up or cancel calls
    /// OnReleased, so the control raises its Pressed and Released events.
    /// </summary>
    public class ImageExRenderer : ImageRenderer
    {
        public ImageExRenderer(Context context) : base(context)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var image = (ImageEx)Element;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    image.OnPressed();
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    image.OnReleased();
                    break;
            }
            return true;
        }
    }
}
