/*
 * A custom Android View that can be declared in layout XML through its attribute-set constructors.
 * Both call Initialize, which is empty, so the view draws only what the base View draws.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content.PM;

namespace ServiceTimesheet.App.Native.Views
{
    public class LoadingOverlay : View
	{
		public LoadingOverlay (Context context, IAttributeSet attrs) : 
			base(context, attrs)
		{
            Initialize();
		}

		public LoadingOverlay (Context context, IAttributeSet attrs, int defStyle) :
			base(context, attrs, defStyle)
		{
            Initialize();
		}

        private void Initialize()
        {
            
        }
    }
}
